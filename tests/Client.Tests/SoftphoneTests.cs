using System;
using Belnolia.Client.Softphone;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The integrated softphone as the client creates it from the client application's settings
    /// ("softphone" and "softphone.*"): the ZDK SDK's activation is refused (the SDK is a stand-in
    /// here), so the phone stays down and says why.
    /// </summary>
    public class SoftphoneTests
    {
        [Fact]
        public void RefusedActivationLeavesThePhoneDown()
        {
            IPhoneControl phone = (IPhoneControl)Activator.CreateInstance(Type.GetType("Belnolia.Client.Softphone.ZdkWrapper, BelnoliaZdk", true));
            phone.ActivationUser = "activation";
            phone.ActivationPassword = "secret";
            phone.RegistrationUser = "201";
            phone.RegistrationDomain = "127.0.0.1";
            phone.Init();

            Assert.Equal(RegisterState.NotRegistered, phone.RegisterState);
            Assert.Equal(State.Down, phone.State);
            Assert.StartsWith("Activation failed: ", phone.HealthDetails);
            Assert.False(phone.Answer());
            Assert.False(phone.Hangup());
            ((IDisposable)phone).Dispose();
        }
    }
}
