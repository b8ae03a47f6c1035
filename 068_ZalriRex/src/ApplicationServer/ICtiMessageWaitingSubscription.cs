/*
 * A message-waiting handler holding a settable waiting flag plus new, old and urgent voice message
 * counts.
 */
namespace ZalriRex.ApplicationServer
{
    public interface ICtiMessageWaitingSubscription : ICtiSubscriptionEventPackageHandler
    {
        bool MessagesWaiting { get; set; }
        int NewVoiceMessages { get; set; }
        int OldVoiceMessages { get; set; }
        int UrgentNewVoiceMessages { get; set; }
        int UrgentOldVoiceMessages { get; set; }
    }
}
