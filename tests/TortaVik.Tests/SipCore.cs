using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Moq;
using ZalriRex.ApplicationServer;

namespace TortaVik.Tests
{
    /// <summary>
    /// What the SIP core (014's UACore) is to the controller, kept in memory: it hands TortaVik its
    /// conversations and parties as the core does (ICtiCore, ICtiConversation, ICtiParty) and records
    /// what the controller asks of them (calls made, conversations and parties cleared).
    /// </summary>
    public class SipCore
    {
        public readonly Mock<ICtiCore> Core = new Mock<ICtiCore>();
        public readonly Dictionary<string, string> Phones = new Dictionary<string, string>();         // registration id -> uri
        public readonly Dictionary<string, string> Associations = new Dictionary<string, string>();   // registration id -> agent id
        public readonly List<Call> Calls = new List<Call>();

        public SipCore()
        {
            Core.Setup(c => c.GetConversation(It.IsAny<string>())).Returns((string id) => Calls.Where(k => k.Id == id).Select(k => k.Conversation).FirstOrDefault());
            Core.Setup(c => c.GetConversations(It.IsAny<ConversationExtraData>(), It.IsAny<object>())).Returns((ConversationExtraData key, object value) => Calls.Where(k => Equals(k.UserData.ContainsKey(key) ? k.UserData[key] : null, value)).Select(k => k.Conversation).ToArray());
            Core.Setup(c => c.UriByRegistrationId(It.IsAny<string>())).Returns((string id) => id != null && Phones.ContainsKey(id) ? Phones[id] : null);
            Core.Setup(c => c.GetAssociationId(It.IsAny<string>())).Returns((string id) => id != null && Associations.ContainsKey(id) ? Associations[id] : null);
            Core.Setup(c => c.UriByAssociationId(It.IsAny<string>())).Returns((string agent) => Associations.Where(a => a.Value == agent).Select(a => Phones[a.Key]).FirstOrDefault());
            Core.Setup(c => c.IsInboundAllowed(It.IsAny<ICtiParty>())).Returns(true);
            Core.Setup(c => c.IsGatewayRelated(It.IsAny<string>())).Returns((string ani) => ani != null && ani.Contains("@gateway"));
            Core.Setup(c => c.IsDestinationValid(It.IsAny<string>())).Returns(true);
            Core.Setup(c => c.DefaultOriginator).Returns("0100");
            Core.Setup(c => c.MakeCall(It.IsAny<Destination>(), It.IsAny<ICtiController>(), It.IsAny<NameValueCollection>(), It.IsAny<SortedList<ConversationExtraData, object>>(), It.IsAny<bool>()))
                .Returns((Destination d, ICtiController controller, NameValueCollection properties, SortedList<ConversationExtraData, object> userData, bool reuse) =>
                {
                    var call = NewCall();
                    call.Made.Add(d);
                    foreach (string key in properties.AllKeys)
                        call.Properties.Add(key, properties[key]);
                    foreach (var entry in userData)
                        call.UserData[entry.Key] = entry.Value;
                    return new ConversationResult(call.Conversation);
                });
        }

        public Call NewCall()
        {
            var call = new Call(this);
            lock (Calls)
                Calls.Add(call);
            return call;
        }
    }

    /// <summary>
    /// One conversation of the core with its parties, properties and user data.
    /// </summary>
    public class Call
    {
        static int s_Next;
        public readonly string Id = "conv" + System.Threading.Interlocked.Increment(ref s_Next);
        public readonly Mock<ICtiConversation> Mock = new Mock<ICtiConversation>();
        public readonly ConversationProperties Properties = new ConversationProperties();
        public readonly Dictionary<ConversationExtraData, object> UserData = new Dictionary<ConversationExtraData, object>();
        public readonly List<ICtiParty> Parties = new List<ICtiParty>();
        public readonly List<Destination> Made = new List<Destination>();
        public readonly List<string> Cleared = new List<string>();

        public ICtiConversation Conversation { get { return Mock.Object; } }

        public Call(SipCore core)
        {
            Mock.Setup(c => c.Id).Returns(Id);
            Mock.Setup(c => c.Properties).Returns(Properties);
            Mock.Setup(c => c.CreationTime).Returns(DateTime.UtcNow);
            Mock.Setup(c => c.SetUserData(It.IsAny<ConversationExtraData>(), It.IsAny<object>())).Callback((ConversationExtraData k, object v) => UserData[k] = v);
            Mock.Setup(c => c.GetUserData(It.IsAny<ConversationExtraData>())).Returns((ConversationExtraData k) => UserData.ContainsKey(k) ? UserData[k] : null);
            Mock.Setup(c => c.RemoveUserData(It.IsAny<ConversationExtraData>())).Returns((ConversationExtraData k) => { object v; UserData.TryGetValue(k, out v); UserData.Remove(k); return v; });
            Mock.Setup(c => c.Parties).Returns(() => Parties.ToArray());
            Mock.Setup(c => c.AllParties).Returns(() => Parties.ToArray());
            Mock.Setup(c => c.ActiveParties).Returns(() => Parties.Count(p => p.State != PartyState.Released));
            Mock.Setup(c => c.Customer).Returns(() => Parties.FirstOrDefault(p => p.IsRoleCustomer));
            Mock.Setup(c => c.Agent).Returns(() => Parties.FirstOrDefault(p => p.IsRoleAgent));
            Mock.Setup(c => c.GetPartyByAddress(It.IsAny<string>())).Returns((string a) => Parties.FirstOrDefault(p => p.Address == a));
            Mock.Setup(c => c.MakeCall(It.IsAny<ICtiParty>(), It.IsAny<Destination>())).Returns((ICtiParty r, Destination d) => { Made.Add(d); return new PartyResult(r); });
            Mock.Setup(c => c.MakeCall(It.IsAny<ICtiParty>(), It.IsAny<Destination>(), It.IsAny<bool>())).Returns((ICtiParty r, Destination d, bool reuse) => { Made.Add(d); return new PartyResult(r); });
            Mock.Setup(c => c.SecureReconnect(It.IsAny<ICtiParty>(), It.IsAny<Destination>())).Returns((ICtiParty r, Destination d) => { Made.Add(d); return new PartyResult(r); });
            Mock.Setup(c => c.Clear()).Returns(() => { Cleared.Add("all"); return null; });
            Mock.Setup(c => c.Clear(It.IsAny<int>())).Returns((int reason) => { Cleared.Add("all " + reason); return null; });
            Mock.Setup(c => c.Clear(It.IsAny<ICtiParty>(), It.IsAny<int>())).Returns((ICtiParty p, int reason) => { Cleared.Add(p.Address + " " + reason); return null; });
        }

        /// <summary>
        /// A party of the conversation, as the core presents it.
        /// </summary>
        public ICtiParty AddParty(PartyRole role, string address, string ani, string dnis, string location = "office", PartyState state = PartyState.Ringing)
        {
            var party = new Mock<ICtiParty>();
            int sequence = Parties.Count + 1;
            party.SetupProperty(p => p.Address, address);
            party.SetupProperty(p => p.Location, location);
            party.Setup(p => p.Role).Returns(role);
            party.Setup(p => p.State).Returns(state);
            party.Setup(p => p.ANI).Returns(ani);
            party.Setup(p => p.DNIS).Returns(dnis);
            party.Setup(p => p.ShortANI).Returns(User(ani));
            party.Setup(p => p.ShortDNIS).Returns(User(dnis));
            party.Setup(p => p.RestrictedShortANI).Returns(User(ani));
            party.Setup(p => p.ID).Returns(Id + "-" + sequence);
            party.Setup(p => p.DeviceDescription).Returns(address);
            party.Setup(p => p.SequenceNumber).Returns(sequence);
            party.Setup(p => p.PublicSequenceNumber).Returns(sequence);
            party.Setup(p => p.Conversation).Returns(Conversation);
            party.Setup(p => p.IsRoleCustomer).Returns((role & PartyRole.Customer) != 0);
            party.Setup(p => p.IsRoleAgent).Returns((role & PartyRole.Agent) != 0);
            Parties.Add(party.Object);
            return party.Object;
        }

        static string User(string uri)
        {
            if (uri == null)
                return null;
            if (uri.StartsWith("sip:"))
                uri = uri.Substring(4);
            int at = uri.IndexOf('@');
            return at < 0 ? uri : uri.Substring(0, at);
        }
    }
}
