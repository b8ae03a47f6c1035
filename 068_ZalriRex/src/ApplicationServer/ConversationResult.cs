/*
 * Pairs a Result with the conversation an operation produced. The conversation constructor always
 * reports Success, while the code, description and exception constructors leave Conversation null.
 */
using System;

namespace ZalriRex.ApplicationServer
{
    public class ConversationResult : Result
    {
        private ICtiConversation m_conversation;

        public ICtiConversation Conversation
        {
            get
            {
                return m_conversation;
            }
        }

        public ConversationResult(ICtiConversation conversation)
            : base(ResultCode.Success)
        {
            m_conversation = conversation;
        }

        /// <summary>
        /// Passes an empty description rather than none.
        /// </summary>
        public ConversationResult(ResultCode code)
            : this(code, String.Empty)
        {
        }

        public ConversationResult(ResultCode code, String description)
            : base(code, description)
        {
        }

        public ConversationResult(Exception exception)
            : base(exception)
        {
        }
    }
}
