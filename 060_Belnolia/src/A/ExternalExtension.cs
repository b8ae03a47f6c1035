/*
 * Agent extension functions that write each call to the trace and keep a shared list that maps
 * agents to the chat conversation they are viewing. ExtensionFunctionBase formats the call's name
 * and arguments into one trace line. ConversationTrackingExtension does that logging first, then
 * reads a conversation ID from its first argument. If the ID resolves to a conversation, the
 * agent's entry in ConversationView.Views is updated or created; otherwise the agent's entry is
 * dropped. Every read and change of that list in this code happens under a lock on the list
 * itself.
 */
using ZalriRex.ApplicationServer;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace A
{
    abstract class ExtensionFunctionBase:
        Belnolia.Applications.AgentExtensions.IExtensionFunction
    {
        string name;
        public abstract Belnolia.Applications.AgentExtensions.ExtensionParameter[] Parameters
        {
            get;
        }
        protected ExtensionFunctionBase(string name)
        {
            this.name = name;
        }
        /// <summary>
        /// This only logs. It builds a line such as "ExternalExtension1(IDConversation=42)" and
        /// returns null. Any exception while formatting is traced instead of thrown, so an override
        /// can call it first without the logging failing its own call.
        /// </summary>
        public virtual object Invoke(
            IHttpSession session, Belnolia.Applications.AgentExtensions.IAgentInfo agentInfo,
            object[] parameters)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                Belnolia.Applications.AgentExtensions.ExtensionParameter[] parameterInfos = Parameters;
                builder.Append("")
                    .Append(Name).Append("(");
                for (int index = 0; index < parameters.Length; ++index)
                {
                    if (index > 0) builder.Append(", ");
                    // Arguments past the declared parameters are labelled by their position, so
                    // with one declared parameter a second argument prints as "1=value".
                    if (index < parameterInfos.Length) builder.Append(parameterInfos[index].Name);
                    else builder.Append(index);
                    // A null argument prints as the word null rather than throwing from ToString.
                    builder.Append("=").Append(parameters[index] == null ? "null" : parameters[index].ToString());
                }
                builder.Append(")");
                Trace.WriteLine(builder.ToString(), "Belnolia.ChatApp.ExternalExtension.XH.Invoke");
            }
            catch (Exception ex) { Trace.WriteLine(ex.ToString(), "Belnolia.ChatApp.ExternalExtension.XH.Invoke"); }
            return null;
        }
        public virtual string Name
        {
            get { return name; }
        }
    }
    class ConversationTrackingExtension :
            ExtensionFunctionBase
    {
            Belnolia.Applications.ChatApp.AgentExtensionLink owner;
            /// <summary>
            /// The private constructor fixes the function name that Name returns and that the trace
            /// line shows.
            /// </summary>
            private ConversationTrackingExtension() : base("ExternalExtension1") { }
            internal ConversationTrackingExtension(Belnolia.Applications.ChatApp.AgentExtensionLink owner)
                : this()
            {
                this.owner = owner;
            }
            public override object Invoke(
                IHttpSession session, Belnolia.Applications.AgentExtensions.IAgentInfo agentInfo,
            object[] parameters)
            {
                string conversationId = null;
                CRAddOnHttpChat.ChatConversation conversation = null;
                base.Invoke(session, agentInfo, parameters);
                if (parameters.Length != 0)
                {
                    // A first argument that is not a string gives null here, which leads to the
                    // removal path below.
                    conversationId = parameters[0] as string;
                }
                if (!string.IsNullOrEmpty(conversationId))
                {
                    conversation = CRAddOnHttpChat.ChatConversation.GetConversation(conversationId);
                }
                if (conversation == null)
                {
                    // For an unknown, empty or missing ID, only the first view for this agent is
                    // removed, and nothing changes if the agent has none.
                    lock (ConversationView.Views)
                    {
                        for (int index = 0; index < ConversationView.Views.Count; ++index)
                        {
                            if (ConversationView.Views[index].AgentId == agentInfo.AgentID)
                            {
                                ConversationView.Views.RemoveAt(index);
                                break;
                            }
                        }
                    }
                    return null;
                }
                bool found = false;
                // The search and the update-or-add run under one lock, so two calls for the same
                // agent cannot both miss the entry and both add one.
                lock (ConversationView.Views)
                {
                    for (int index = 0; index < ConversationView.Views.Count; ++index)
                    {
                        if (ConversationView.Views[index].AgentId == agentInfo.AgentID)
                        {
                            // Switching conversations overwrites the ID on the existing entry, so
                            // repeated calls keep at most one entry per agent added here.
                            ConversationView.Views[index].ConversationId = conversationId;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // SessionID is set only here; later calls for the agent change only ConversationId.
                        ConversationView.Views.Add(new ConversationView() { AgentId = agentInfo.AgentID, SessionId = agentInfo.SessionID, ConversationId = conversationId });
                    }
                }
                return null;
            }
            public override Belnolia.Applications.AgentExtensions.ExtensionParameter[] Parameters
            {
                get
                {
                    // A new array is built on every read. Its single string parameter is the
                    // conversation ID that Invoke reads from its first argument.
                    return new Belnolia.Applications.AgentExtensions.ExtensionParameter[] { new Belnolia.Applications.AgentExtensions.ExtensionParameter(Belnolia.Applications.AgentExtensions.SimpleDataType.String, "IDConversation") };

                }
            }
        }
    }
