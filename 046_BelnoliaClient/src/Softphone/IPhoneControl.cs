namespace Belnolia.Client.Softphone
{
    public enum RegisterState
    {
        NotRegistered,
        Registering,
        Registered,
        Unregistering,
        UnRegistered,
        Failure
    }

    /// <summary>
    /// The softphone's line: down until registered, then up, ringing, on a call, held or disrupted.
    /// </summary>
    public enum State
    {
        Down,
        Up,
        Ringing,
        OnCall,
        Held,
        Disrupted
    }

    public enum NetworkQualityLevel
    {
        Unknown,
        None,
        Worst,
        VeryPoor,
        Average,
        VeryGood
    }

    /// <summary>
    /// The network quality of a call: averages and peaks of its samples, and its level;
    /// Intermediate while the call goes on.
    /// </summary>
    public interface INetworkQualityFeedback
    {
        NetworkQualityLevel QualityLevel { get; }
        int AvgInputBitRate { get; }
        int AvgOutputBitRate { get; }
        int AvgJitter { get; }
        int AvgLoss { get; }
        int MaxJitter { get; }
        int MaxLoss { get; }
        bool Intermediate { get; }
        string SessionId { get; }
    }

    public delegate void NetworkQualityFeedbackChangedDelegate(INetworkQualityFeedback feedback);

    public delegate void RegisterStateChangedDelegate(RegisterState state);

    public delegate void CallOfferedDelegate();

    /// <summary>
    /// The agent client's integrated softphone, created from the type of the "softphone" client
    /// setting and set up from the softphone.* settings (activation account, registration domain,
    /// minimum levels) before Init.
    /// </summary>
    public interface IPhoneControl
    {
        string ActivationUser { get; set; }
        string ActivationPassword { get; set; }
        string RegistrationUser { get; set; }
        string RegistrationPassword { get; set; }
        string RegistrationDomain { get; set; }
        double MinInputLevel { get; set; }
        double MinOutputLevel { get; set; }

        RegisterState RegisterState { get; }
        State State { get; }
        string HealthDetails { get; }
        bool Muted { get; set; }

        event RegisterStateChangedDelegate RegisterStateChanged;
        event CallOfferedDelegate CallOffered;
        event NetworkQualityFeedbackChangedDelegate NetworkQualityFeedbackChanged;

        void Init();
        bool Answer();
        bool Hangup();
        void ShowConfigurationDialog();
    }
}
