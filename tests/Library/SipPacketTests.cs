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
			spb.Dialogue.NextSequence();
			spb.From = new SipUri("101", "127.0.0.1", 5070);
			spb.To = new SipUri("server", "127.0.0.1", 5060);
			spb.Contact = new SipUri("101", "127.0.0.1", 5070);
			spb.Headers[MIMEHeaderName.Content_Type].Value = "bin/x-BRIVOLIA-ito";
			spb.Body = Encoding.UTF8.GetBytes("body\r\n\r\nwith a blank line");

			SipPacketParser spp = new SipPacketParser(spb.EncodePacket());

			Assert.False(spp.IsResponse);
			Assert.Equal(SipRequestTypes.OPERATION, spp.RequestType);
			Assert.Equal(spb.Dialogue.CallID, spp.Dialogue.CallID);
			Assert.Equal(spb.Dialogue.CSeq, spp.Dialogue.CSeq);
			Assert.Equal("101", spp.From.User);
			Assert.Equal(5070, spp.Contact.Port);
			Assert.Equal("server", spp.To.User);
			Assert.Equal("bin/x-BRIVOLIA-ito", spp.Headers[MIMEHeaderName.Content_Type].Value);
			Assert.Equal("body\r\n\r\nwith a blank line", Encoding.UTF8.GetString(spp.Body));
		}

		[Fact]
		public void ProvisionalTryingResponseIsParsed()
		{
			SipPacketBuilder spb = new SipPacketBuilder();
			spb.IsResponse = true;
			spb.ResponseCode = SipResponseCodes.Trying;
			spb.RequestType = SipRequestTypes.SUBSCRIBE;
			spb.Dialogue = new SipDialogue();
			spb.From = spb.To = spb.Contact = new SipUri("101", "127.0.0.1", 5070);

			SipPacketParser spp = new SipPacketParser(spb.EncodePacket());

			Assert.True(spp.IsResponse);
			Assert.Equal(SipResponseCodes.Trying, spp.ResponseCode);
			Assert.Equal(SipRequestTypes.SUBSCRIBE, spp.Dialogue.RequestType);
		}
	}
}
