using ZalriRex.ApplicationServer;
using Xunit;

namespace SipServer.Tests
{
    /// <summary>Header and URI parsing of the SIP message model (014), in this process.</summary>
    public class SipModelTests
    {
        [Fact]
        public void UriPartsParametersHeadersAndCanonicalForm()
        {
            SipURI uri = new SipURI("sip:alice@example.org:5070;transport=tcp;lr?subject=call%20me");
            Assert.True(uri.IsValid);
            Assert.Equal("alice", uri.User);
            Assert.Equal("example.org", uri.Host);
            Assert.Equal(5070, uri.Port);
            Assert.Equal("tcp", uri.Parameters.Transport);
            Assert.True(uri.Parameters.Lr);
            Assert.Equal("call me", uri.Headers["subject"].Value);
            // The default port is left out of the canonical form, and parameters and headers with it.
            Assert.Equal("sip:bob@example.org", new SipURI("sip:bob@example.org:5060;user=phone").CanonicalForm);
            Assert.False(new SipURI("http://example.org").IsValid);
            // URI headers compare as sets, whatever their order.
            Assert.Equal(0, new SipURI("sip:a@h?x=1&y=2").CompareTo(new SipURI("sip:a@h?y=2&x=1")));
        }

        [Fact]
        public void UriWithoutSchemeKeepsItsUserHostAndPort()
        {
            SipURI uri = new SipURI("alice@example.org:5070");
            Assert.True(uri.IsValid);
            Assert.Equal("alice", uri.User);
            Assert.Equal("example.org", uri.Host);
            Assert.Equal(5070, uri.Port);
        }

        [Fact]
        public void NameAddrAndAddrSpecHeadersKeepTheirParameters()
        {
            FromHeader from = new FromHeader("\"Alice Smith\" <sip:alice@example.org;transport=udp>;tag=1234;x=\"a;b\"");
            Assert.Equal("Alice Smith", from.DisplayName);
            Assert.Equal("udp", from.Uri.Parameters.Transport);
            Assert.Equal("1234", from.Parameters.Tag);
            Assert.Equal("\"Alice Smith\" <sip:alice@example.org;transport=udp>;tag=1234;x=\"a;b\"", from.ToString());

            // Without angle brackets the parameters belong to the header, not to the URI.
            ToHeader to = new ToHeader("sip:bob@example.org;tag=99");
            Assert.Equal("99", to.Parameters.Tag);
            Assert.Null(to.Uri.Parameters.Transport);
            Assert.Equal("sip:bob@example.org", to.Uri.CanonicalForm);

            ContactHeader contact = new ContactHeader("<sip:bob@10.0.0.1:5062>;expires=60;q=0.5");
            Assert.Equal("60", contact.Parameters.Expires);
            Assert.Equal("0.5", contact.Parameters.Q);
            Assert.False(contact.IsStar);
            Assert.True(new ContactHeader("*").IsStar);
        }

        [Fact]
        public void ViaTransportSentByAndNatParameters()
        {
            ViaHeader via = new ViaHeader("SIP/2.0/TCP host.example.org:5070;branch=z9hG4bKabc-node1;rport;received=192.0.2.1");
            Assert.Equal(Protocol.TCP, via.Protocol);
            Assert.Equal("host.example.org", via.Host);
            Assert.Equal(5070, via.Port);
            Assert.Equal("z9hG4bKabc-node1", via.Parameters.Branch);
            Assert.Equal("node1", via.Parameters.Host);
            // A valueless rport is present but empty; an absent one is null.
            Assert.Equal(string.Empty, via.Parameters.Rport);
            Assert.Null(new ViaHeader("SIP/2.0/UDP h;branch=z9hG4bKx").Parameters.Rport);
            via.Parameters.Rport = "40000";
            Assert.Equal("SIP/2.0/TCP host.example.org:5070;branch=z9hG4bKabc-node1;rport=40000;received=192.0.2.1", via.ToString());
        }
    }
}
