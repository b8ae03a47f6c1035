using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace SipServer.Tests
{
    /// <summary>
    /// The rules the SIP jobs rest on, through the running server (T1 = 100 ms, minimum
    /// registration 2 s): transactions and their timers, registration expiry, NAT handling.
    /// </summary>
    [Collection("SIP server")]
    public class SipServerRuleTests
    {
        private readonly SipServerFixture m_Server;

        public SipServerRuleTests(SipServerFixture server)
        {
            m_Server = server;
        }

        [Fact]
        public void RetransmittedRequestIsAnsweredByItsTransactionUntilTimerJEndsIt()
        {
            using (SipClient phone = new SipClient(m_Server.SipPort))
            {
                string callId = Guid.NewGuid().ToString("N");
                phone.Send(phone.Register("alice", callId, 1, "300"));
                SipReply challenge = phone.ReceiveResponse();
                Assert.Equal(401, challenge.Status);
                string register = phone.Register("alice", callId, 2, "300", phone.Authorization(challenge, SipServerFixture.Password));
                phone.Send(register);
                SipReply first = phone.ReceiveResponse();
                Assert.Equal(200, first.Status);

                // The same request again (same branch): the completed transaction sends its answer again.
                phone.Send(register);
                SipReply again = phone.ReceiveResponse();
                Assert.Equal(200, again.Status);
                Assert.Equal(first["To"], again["To"]);

                // After timer J (64*T1) the transaction is gone: the request is handled anew and,
                // with a CSeq that is not higher than the binding's, refused.
                Thread.Sleep(64 * 100 + 1500);
                phone.Send(register);
                Assert.Equal(500, phone.ReceiveResponse().Status);
            }
        }

        [Fact]
        public void UnansweredNotifyIsRetransmittedWithDoublingIntervalsUntilAnswered()
        {
            using (SipClient phone = new SipClient(m_Server.SipPort))
            {
                Subscribe(phone);
                List<SipReply> notifies = new List<SipReply>();
                List<long> times = new List<long>();
                Stopwatch watch = Stopwatch.StartNew();
                bool ok = false;
                while (watch.ElapsedMilliseconds < 60000 && notifies.Count < 4)
                {
                    SipReply message = phone.Receive(30000);
                    if (message == null) break;
                    if (message.Status == 200) { ok = true; Assert.Equal("60", message["Expires"]); continue; }
                    Assert.StartsWith("NOTIFY ", message.FirstLine);
                    notifies.Add(message);
                    times.Add(watch.ElapsedMilliseconds);
                }
                Assert.True(ok);
                Assert.Equal(4, notifies.Count);
                Assert.Contains("Messages-Waiting: no", notifies[0].Body);
                foreach (SipReply notify in notifies)
                {
                    Assert.Equal(notifies[0]["CSeq"], notify["CSeq"]);
                    Assert.Equal(notifies[0]["Via"], notify["Via"]);
                }
                // Timer E: T1, then 2*T1, then 4*T1 between the sends.
                Assert.True(times[2] - times[1] > times[1] - times[0], string.Join(",", times));
                Assert.True(times[3] - times[2] > times[2] - times[1], string.Join(",", times));

                SipReply last = notifies[notifies.Count - 1];
                phone.Send("SIP/2.0 200 OK\r\nVia: " + last["Via"] + "\r\nFrom: " + last["From"] + "\r\nTo: " + last["To"] +
                    "\r\nCall-ID: " + last["Call-ID"] + "\r\nCSeq: " + last["CSeq"] + "\r\nContent-Length: 0\r\n\r\n");
                Thread.Sleep(300);
                while (phone.Receive(100) != null) { }
                Assert.Null(phone.Receive(2000));
            }
        }

        [Fact]
        public void NotifyAnsweredWithProvisionalsIsResentOnceAtT2UntilTimerF()
        {
            using (SipClient phone = new SipClient(m_Server.SipPort))
            {
                Subscribe(phone);
                SipReply notify = null;
                while (notify == null)
                {
                    SipReply message = phone.Receive(30000);
                    Assert.NotNull(message);
                    if (message.FirstLine.StartsWith("NOTIFY ")) notify = message;
                }
                // The phone answers the NOTIFY, and each copy of it, with 100 Trying (RFC 3261 17.2.2).
                string trying = "SIP/2.0 100 Trying\r\nVia: " + notify["Via"] + "\r\nFrom: " + notify["From"] + "\r\nTo: " + notify["To"] +
                    "\r\nCall-ID: " + notify["Call-ID"] + "\r\nCSeq: " + notify["CSeq"] + "\r\nContent-Length: 0\r\n\r\n";
                for (int i = 0; i < 4; i++)
                    phone.Send(trying);
                Thread.Sleep(1000);
                while (phone.Receive(100) != null) { }

                // Proceeding: timer E resends every T2 (4 s) until timer F (64*T1) ends the transaction,
                // so one copy comes, however many provisional answers there were.
                int copies = 0;
                for (SipReply message = phone.Receive(7000); message != null; message = phone.Receive(7000))
                {
                    Assert.StartsWith("NOTIFY ", message.FirstLine);
                    copies++;
                }
                Assert.Equal(1, copies);
            }
        }

        [Fact]
        public void RegistrationBelowTheMinimumIsRefusedAndABindingExpires()
        {
            using (SipClient phone = new SipClient(m_Server.SipPort))
            {
                SipReply brief = phone.RegisterWithDigest("bob", SipServerFixture.Password, "1");
                Assert.Equal(423, brief.Status);
                Assert.Equal("2", brief["Min-Expires"]);

                string callId = Guid.NewGuid().ToString("N");
                SipReply registered = phone.RegisterWithDigest("bob", SipServerFixture.Password, "2", callId);
                Assert.Equal(200, registered.Status);
                Assert.Contains("<sip:bob@127.0.0.1:" + phone.Port + ">;expires=2", registered.Lines.Find(l => l.StartsWith("Contact:")));

                // A REGISTER without Contact lists the bindings; once expired there are none.
                Thread.Sleep(3500);
                SipReply query = phone.RegisterWithDigest("bob", SipServerFixture.Password, null, callId, false);
                Assert.Equal(200, query.Status);
                Assert.DoesNotContain(query.Lines, l => l.Contains("sip:bob@127.0.0.1:" + phone.Port));
            }
        }

        [Fact]
        public void ReceivedAndRportAreAddedWhenViaDoesNotNameTheSender()
        {
            using (SipClient phone = new SipClient(m_Server.SipPort))
            {
                // The Via names another address: the answer still comes here, and says where from.
                phone.Send(phone.Register("alice", Guid.NewGuid().ToString("N"), 1, "300", viaSentBy: "127.0.0.2:5999"));
                SipReply nat = phone.ReceiveResponse();
                Assert.Equal(401, nat.Status);
                Assert.Contains("received=127.0.0.1", nat["Via"]);
                Assert.Contains("rport=" + phone.Port, nat["Via"]);

                // The Via names this socket and asks no rport: nothing is added.
                phone.Send(phone.Register("alice", Guid.NewGuid().ToString("N"), 1, "300", rport: false));
                SipReply direct = phone.ReceiveResponse();
                Assert.Equal(401, direct.Status);
                Assert.DoesNotContain("received=", direct["Via"]);
            }
        }

        /// <summary>A mailbox subscription of bob's, which the server answers with 200 and a NOTIFY.</summary>
        private void Subscribe(SipClient phone)
        {
            string callId = Guid.NewGuid().ToString("N");
            phone.Send("SUBSCRIBE sip:bob@127.0.0.1:" + m_Server.SipPort + " SIP/2.0\r\n" +
                "Via: SIP/2.0/UDP 127.0.0.1:" + phone.Port + ";branch=z9hG4bK" + callId + ";rport\r\n" +
                "From: <sip:bob@127.0.0.1>;tag=" + callId.Substring(0, 6) + "\r\nTo: <sip:bob@127.0.0.1>\r\nCall-ID: " + callId + "\r\n" +
                "CSeq: 1 SUBSCRIBE\r\nContact: <sip:bob@127.0.0.1:" + phone.Port + ">\r\nEvent: message-summary\r\nExpires: 60\r\nContent-Length: 0\r\n\r\n");
        }
    }
}
