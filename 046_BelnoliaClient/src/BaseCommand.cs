namespace Belnolia.Client
{
    /// <summary>
    /// A command of the agent client: the action of its command code, sent on the link.
    /// </summary>
    public class BaseCommand
    {
        private readonly HttpLink m_Link;
        private readonly CommandCodes m_Code;

        public BaseCommand(HttpLink link, CommandCodes code)
        {
            m_Link = link;
            m_Code = code;
        }

        public CommandCodes Code
        {
            get { return m_Code; }
        }

        /// <summary>
        /// True when the server carried the command out.
        /// </summary>
        public bool Execute(params string[] parameters)
        {
            return m_Link.Send(m_Code.ToString(), parameters) != null;
        }
    }
}
