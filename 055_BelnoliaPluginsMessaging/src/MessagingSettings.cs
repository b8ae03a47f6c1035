using ZalriRex.ApplicationServer;

namespace Belnolia.Plugins.Messaging
{
    /// <summary>
    /// The settings of a messaging application (factory "MessagingApp"): the messaging service it lists the
    /// providers, endpoints and contexts of (TELBEVEXServiceUri, with ApiKey sent as x-api-key), the agents'
    /// nick name format (AgentNickName: {0} account, {1} first name, {2} last name, {3} description, {4} display
    /// text, {5} activity) and the folder of the transcripts (RecordingPath). PluginId stamps the conversations'
    /// dispatcher items (@@ControllerId) and finds their activities (an inbound activity of that plug-in whose
    /// provider configuration names the conversation's endpoint).
    /// </summary>
    public class MessagingSettings : HttpApplicationCommonSettings
    {
        public override string GetPluginType()
        {
            return "MessagingApp";
        }

        public string TELBEVEXServiceUri { get; set; }
        public string ApiKey { get; set; }
        public string AgentNickName { get; set; }
        public string RecordingPath { get; set; }
    }
}
