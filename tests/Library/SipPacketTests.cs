/*
 * Builds SIP requests and responses, encodes them and parses the bytes back, checking request
 * types, dialogue, URIs, headers and body. Further tests cover Record-Route parsing, header
 * formatting with braces and header-name comparisons with null.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using sollavex.sip;
using Xunit;

namespace sollavex.tests.Library
{
	public class SipPacketTests
	{
		[Fact]
		public void BuiltRequestParsesBackWithHeadersAndBody()
		{
			SipPacketBuilder spb = new SipPacketBuilder();
			spb.RequestType = SipRequestTypes.OPERATION;
			spb.Dialogue = new SipDialogue();
			// NextSequence gives the dialogue a sequence number, which must match after parsing.
			spb.Dialogue.NextSequence();
			spb.From = new SipUri("101", "127.0.0.1", 5070);
			spb.To = new SipUri("server", "127.0.0.1", 5060);
			spb.Contact = new SipUri("101", "127.0.0.1", 5070);
			spb.Headers[MIMEHeaderName.Content_Type].Value = "bin/x-BRIVOLIA-ito";
			// The body contains a blank line, so the parser must split headers from body at the
			// first blank line only.
			spb.Body = Encoding.UTF8.GetBytes("body\r\n\r\nwith a blank line");

			byte[] bta = spb.EncodePacket();
			SipPacketParser spp = new SipPacketParser(bta);

			Assert.Contains(" SIP/2.0\r\n", Encoding.UTF8.GetString(bta));
			Assert.False(spp.IsResponse);
			Assert.Equal(SipRequestTypes.OPERATION, spp.RequestType);
			Assert.Equal(spb.Dialogue.CallID, spp.Dialogue.CallID);
			Assert.Equal(spb.Dialogue.CSeq, spp.Dialogue.CSeq);
			// HashSet.Contains goes by Equals and GetHashCode, so the parsed dialogue must be
			// equal to the built one as a value.
			Assert.Contains(spp.Dialogue, new HashSet<SipDialogue> { spb.Dialogue });
			Assert.Equal("101", spp.From.User);
			Assert.Equal(5070, spp.Contact.Port);
			Assert.Equal("server", spp.To.User);
			Assert.Equal("bin/x-BRIVOLIA-ito", spp.Headers[MIMEHeaderName.Content_Type].Value);
			Assert.Equal("body\r\n\r\nwith a blank line", Encoding.UTF8.GetString(spp.Body));
		}

		[Theory]
		[InlineData(SipResponseCodes.Trying)]
		[InlineData(SipResponseCodes.Decline)]
		public void ProvisionalAndGlobalFailureResponsesAreParsed(SipResponseCodes code)
		{
			SipPacketBuilder spb = new SipPacketBuilder();
			spb.IsResponse = true;
			spb.ResponseCode = code;
			spb.RequestType = SipRequestTypes.SUBSCRIBE;
			spb.Dialogue = new SipDialogue();
			spb.From = spb.To = spb.Contact = new SipUri("101", "127.0.0.1", 5070);

			SipPacketParser spp = new SipPacketParser(spb.EncodePacket());

			Assert.True(spp.IsResponse);
			Assert.Equal(code, spp.ResponseCode);
			// The request type of a response is read back from its dialogue.
			Assert.Equal(SipRequestTypes.SUBSCRIBE, spp.Dialogue.RequestType);
		}

		[Fact]
		public void RecordRouteGivesEndPointAndContactWithOrWithoutUserAndPort()
		{
			MimeHeaderList mhl = new SipPacketBuilder().Headers;
			mhl[MIMEHeaderName.Record_Route].Value = "<sip:127.0.0.1:5070;transport=udp>;lr";
			// The transport parameter and lr are skipped, and the host and port come from inside
			// the brackets.
			Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5070), SipRouteHelpers.GetEndPoint(mhl));
			// With no user in the route, the contact URI uses "user".
			Assert.Equal("sip:user@127.0.0.1:5070", SipRouteHelpers.GetContactUri(mhl).ToString());

			mhl[MIMEHeaderName.Record_Route].Value = "<sip:100@127.0.0.1>;lr";
			// With no port given, the SIP default 5060 is used.
			Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5060), SipRouteHelpers.GetEndPoint(mhl));
		}

		[Fact]
		public void HeaderValueWithBracesIsWrittenAsGiven()
		{
			// The value "{a1}" is inserted as text and is not treated as a format string itself.
			Assert.Equal("Call-ID: {a1}", SipHelpers.ConstructSipMimeHeader(MIMEHeaderName.Call_ID, "{0}", "{a1}"));
		}

		[Fact]
		public void HeaderNameComparedWithNullGivesAnAnswer()
		{
			MIMEHeaderName none = null;
			// The overloaded operators must handle null on either side without throwing.
			Assert.True(none == null);
			Assert.True(none != MIMEHeaderName.Call_ID);
			Assert.False(MIMEHeaderName.Call_ID == none);
		}
	}
}
