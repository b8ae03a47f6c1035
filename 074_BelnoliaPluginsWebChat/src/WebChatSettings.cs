using ZalriRex.ApplicationServer;

namespace Belnolia.Plugins.WebChat
{
    /// <summary>
    /// The settings of a web chat application (factory "WebChatApp"): its pages (StaticFilesPath with
    /// StaticFilesSettings, the LoginFile shown before a conversation, the DefaultFile, the AgentFile an agent's
    /// content link opens), the agents' nick name format (AgentNickName: {0} account, {1} first name, {2} last
    /// name, {3} description, {4} display text, {5} activity) and the folder of the transcripts (RecordingPath).
    /// PluginId stamps the conversations' dispatcher items (@@ControllerId).
    /// </summary>
    public class WebChatSettings : HttpApplicationCommonSettings
    {
        public override string GetPluginType()
        {
            return "WebChatApp";
        }

        public string StaticFilesPath { get; set; }
        public string StaticFilesSettings { get; set; } = string.Empty;
        public string DefaultFile { get; set; }
        public string LoginFile { get; set; }
        public string AgentFile { get; set; }
        public string AgentNickName { get; set; }
        public string RecordingPath { get; set; }
    }
}
