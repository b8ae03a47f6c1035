using System;
using ZalriRex.Admin;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// A call the controller places through a carrier: queued per carrier (TortaVik.EnqueueDelayedRequest)
    /// so that two calls on one carrier are at least its dialing delay apart, then executed.
    /// </summary>
    internal abstract class DelayedRequest
    {
        protected readonly TortaVik m_Controller;
        protected readonly ICtiConversation m_Conversation;

        protected DelayedRequest(TortaVik controller, ICtiConversation conversation, Carrier carrier)
        {
            m_Controller = controller;
            m_Conversation = conversation;
            Carrier = carrier;
        }

        /// <summary>
        /// The carrier the call leaves through; null when it needs none (no pacing).
        /// </summary>
        public Carrier Carrier { get; private set; }

        public abstract void Execute();
    }

    /// <summary>
    /// A call made by a party of the conversation (a consultation, a call of an agent); a private call
    /// never reuses the agent's conversation.
    /// </summary>
    internal class DelayedConversationMakeCall : DelayedRequest
    {
        private readonly ICtiParty m_Requestor;
        private readonly Destination m_Destination;
        private readonly bool m_PrivateCall;
        private readonly TortaVik.MakeCallPartyDoneDelegate m_Done;

        public DelayedConversationMakeCall(TortaVik controller, ICtiConversation conversation, ICtiParty requestor, Destination destination, bool privateCall, Carrier carrier, TortaVik.MakeCallPartyDoneDelegate done)
            : base(controller, conversation, carrier)
        {
            m_Requestor = requestor;
            m_Destination = destination;
            m_PrivateCall = privateCall;
            m_Done = done;
        }

        public override void Execute()
        {
            PartyResult res = m_Conversation.MakeCall(m_Requestor, m_Destination, !m_PrivateCall);
            if (m_Done != null)
                m_Done(res);
        }
    }

    /// <summary>
    /// The party (the customer) is called out to the destination; when the conversation can't make
    /// the call, the party is reconnected to it instead.
    /// </summary>
    internal class DelayedConversationMakeCallOrReconnect : DelayedRequest
    {
        private readonly ICtiParty m_Party;
        private readonly Destination m_Destination;
        private readonly TortaVik.MakeCallPartyDoneDelegate m_Done;

        public DelayedConversationMakeCallOrReconnect(TortaVik controller, ICtiConversation conversation, ICtiParty party, Destination destination, Carrier carrier, TortaVik.MakeCallPartyDoneDelegate done)
            : base(controller, conversation, carrier)
        {
            m_Party = party;
            m_Destination = destination;
            m_Done = done;
        }

        public override void Execute()
        {
            PartyResult res = m_Conversation.MakeCall(m_Party, m_Destination);
            if (res == null || !res.IsSuccess)
                res = m_Conversation.Reconnect(m_Party, m_Destination);
            if (m_Done != null)
                m_Done(res);
        }
    }

    /// <summary>
    /// A transfer to an outside number, run through TortaVik.InternalEvtTransferRequested.
    /// </summary>
    internal class DelayedInternalEvtTransferRequested : DelayedRequest
    {
        private readonly ICtiParty m_Requestor;
        private readonly Destination m_Destination;
        private readonly TortaVik.InternalEvtTransferRequestedDelegate m_Done;

        public DelayedInternalEvtTransferRequested(TortaVik controller, ICtiConversation conversation, ICtiParty requestor, Destination destination, Carrier carrier, TortaVik.InternalEvtTransferRequestedDelegate done)
            : base(controller, conversation, carrier)
        {
            m_Requestor = requestor;
            m_Destination = destination;
            m_Done = done;
        }

        public override void Execute()
        {
            bool res = m_Controller.InternalEvtTransferRequested(m_Conversation, m_Requestor, m_Destination);
            if (m_Done != null)
                m_Done(res);
        }
    }
}
