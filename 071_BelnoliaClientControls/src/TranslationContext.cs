namespace Belnolia
{
    /// <summary>
    /// The texts of one window or component (its context, the EntryContext of the agent
    /// translations), looked up by their English text. No translation table reaches the clients in
    /// this tree, so a text is its own translation.
    /// </summary>
    public class TranslationContext
    {
        public TranslationContext(string context)
        {
            Context = context;
        }

        public string Context { get; private set; }

        public string Translate(string text)
        {
            return text;
        }
    }
}
