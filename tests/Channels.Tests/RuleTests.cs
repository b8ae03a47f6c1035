using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Belnolia.Api.Models.Messaging;
using Belnolia.Plugins.Messaging;
using Xunit;

namespace Channels.Tests
{
    /// <summary>
    /// The rules the channels rest on, in process: a conversation's members, wait state, message sequences and
    /// history (055's ChatConversation), and the InfluxDB export's line protocol (059).
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ConversationMembershipAndStates()
        {
            ChatConversation conversation = ChatConversation.NewConversation(null, null);
            var seen = new List<string>();
            ChatEventHandler customerHandler = (id, e) => seen.Add(e.EventType + ":" + (e.Content?.Text ?? "") + ":" + e.Flags);
            try
            {
                Assert.True(conversation.AddMember("s1", "Joe", null, null, customerHandler, true));
                Assert.False(conversation.AddMember("s1", "Joe again", null, null, null, true));
                Assert.Same(conversation, ChatConversation.GetConversation(conversation.ConversationId));

                conversation.SetWaitMessage("Please wait");
                Assert.True(conversation.IsWaiting);
                Assert.True(conversation.AddMember("s2", "Ann", "ann", "Hello, I am Ann", null, true));
                Assert.False(conversation.IsWaiting);
                ChatConversation.ConversationMemberInfo joe = conversation.GetMember("s1"), ann = conversation.GetMember("s2");

                // A sequence already seen from the member is not said again; -1 (said for it) always is.
                conversation.Say(joe, 0, new MessagingMessage.MessagingTextContentPayload("one"));
                conversation.Say(joe, 0, new MessagingMessage.MessagingTextContentPayload("one again"));
                conversation.Say(joe, -1, new MessagingMessage.MessagingTextContentPayload("two"));
                Assert.Equal(new[] { "Activate:Please wait:0", "Say:Hello, I am Ann:2", "Say:one:0", "Say:two:0" }, seen);

                // The history as each member reads it: 1 its own, 2 from an agent.
                ChatEvent[] forJoe = conversation.GetMyHistory("s1", 0);
                Assert.Equal("Wait Wait Activate Say Say Say", string.Join(" ", forJoe.Select(e => e.EventType)));
                Assert.Equal(Enumerable.Range(1, 6), forJoe.Select(e => e.EventIndex));
                Assert.Equal(new[] { 2, 1, 1 }, forJoe.Skip(3).Select(e => e.Flags));
                Assert.Equal(new[] { 3, 0, 0 }, conversation.GetMyHistory("s2", 3).Select(e => e.Flags));
                Assert.Equal(new[] { 2, 1, 1 }, forJoe.Skip(3).Select(e => e.Flags));
                Assert.Null(conversation.GetMyHistory("s1", 6));
                Assert.Null(conversation.GetMyHistory("stranger", 0));

                conversation.RemoveMember(ann, "Bye");
                Assert.Equal("Leave:Bye:2", seen.Last());
                Assert.Null(conversation.GetMember("s2"));
                Assert.Equal(1, conversation.Members.Count);
            }
            finally
            {
                conversation.Dispose();
            }
            Assert.Null(ChatConversation.GetConversation(conversation.ConversationId));
        }

        [Fact]
        public void LineProtocolEscaping()
        {
            Type lineProtocol = typeof(Belnolia.Plugins.InfluxDBApplication).Assembly.GetType("Belnolia.Plugins.LineProtocol");
            Func<string, string, object[], string> call = (method, name, args) =>
            {
                var builder = new StringBuilder();
                lineProtocol.GetMethod(method).Invoke(null, new object[] { builder, name }.Concat(args).ToArray());
                return builder.ToString();
            };
            Assert.Equal("a\\,b\\=c\\ d", lineProtocol.GetMethod("EscapeTag").Invoke(null, new object[] { "a,b=c d" }));
            Assert.Equal(string.Empty, lineProtocol.GetMethod("EscapeTag").Invoke(null, new object[] { null }));
            Assert.Equal("note=\"say \\\"hi\\\" \\\\o/ now \"", call("AppendStringField", "note", new object[] { "say \"hi\" \\o/\r\nnow\n" }).Replace("  ", " "));
            Assert.Equal("n=2i", call("AppendTypedField", "n", new object[] { 2.5, Belnolia.Plugins.FieldType.Integer }));
            Assert.Equal("n=4i", call("AppendTypedField", "n", new object[] { 3.5, Belnolia.Plugins.FieldType.Integer }));
            Assert.Equal("f=1.235", call("AppendTypedField", "f", new object[] { 1.23456, Belnolia.Plugins.FieldType.Float }));
            Assert.Equal("b=true", call("AppendTypedField", "b", new object[] { -1.0, Belnolia.Plugins.FieldType.Boolean }));
        }
    }
}
