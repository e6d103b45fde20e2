/*
 * Sends a gzipped file from the server session to the client as NOTIFY blocks, in reverse order.
 * The test then hands the received blocks to the client's file-request root and compares the
 * rebuilt file with the original uncompressed bytes. The outcome shows both that blocks are put
 * back together by index and that the result is decompressed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using PhoneSystem;
using sollavex.assistant;
using sollavex.assistant.client;
using sollavex.sip;
using sollavex.tests.Library;
using Xunit;

namespace sollavex.tests.Assistant
{
	public class ServerFileTests
	{
		// The test plays the server's part: the stand-in has no file store to answer the request.
		[Fact]
		public void GzippedFileSentInBlocksIsRebuiltWhole()
		{
			using (SipSessionTests net = new SipSessionTests())
			{
				PhoneSystem.PhoneSystem ps = net.StartServer(0);
				net.Login(ps.ListenerPort, "1234", null);
				Assert.True(SipSessionTests.WaitFor(() => net.m_client.IsClientConnected("p")));
				// A random file name keeps each run's request distinct.
				OPFileRequest req = ServerFileRequest.Root.CreateRequest("tests", Encoding.UTF8.GetBytes(Guid.NewGuid().ToString("N") + ".bin"), null);
				byte[] content = new byte[3000];
				// Seeded random bytes hardly compress, so the gzip output stays near 3000 bytes
				// and spans several blocks.
				new Random(7).NextBytes(content);
				MemoryStream gz = new MemoryStream();
				using (GZipStream zip = new GZipStream(gz, CompressionMode.Compress))
					zip.Write(content, 0, content.Length);
				byte[] data = gz.ToArray();
				// This is ceiling division; for example, 3020 bytes with 1024-byte blocks gives
				// (3020 + 1023) / 1024 = 3.
				int iblocks = (data.Length + req.FileBlockSize - 1) / req.FileBlockSize;
				Assert.True(iblocks > 1);
				PhoneSession srv = ps.Sessions.Cast<PhoneSession>().Single();
				// Sending the last block first shows that reassembly goes by block index and not
				// by arrival order.
				for (int i = iblocks - 1; i >= 0; i--)
					srv.SendSerializableObject(SipRequestTypes.NOTIFY, new OPFileBlock(req.FileID, i, iblocks, req.Options, data.Skip(i * req.FileBlockSize).Take(req.FileBlockSize).ToArray()), true);

				TestClientSession sess = net.m_client.FindClientSession("p");
				// Received is filled on the session's thread, so it is read under its own lock.
				Assert.True(SipSessionTests.WaitFor(() => { lock (sess.Received) return sess.Received.OfType<OPFileBlock>().Count() >= iblocks; }));
				lock (sess.Received)
					foreach (OPFileBlock fb in sess.Received.OfType<OPFileBlock>())
						ServerFileRequest.Root.OnFileBlock(fb);
				// WaitOnRequest returns the path of the rebuilt file, waiting up to 5000 ms.
				string spath = ServerFileRequest.Root.WaitOnRequest(req.FileID, 5000);
				try
				{
					Assert.Equal(content, File.ReadAllBytes(spath));
				}
				finally
				{
					// CloseRequest runs even on failure, so the request never outlives the test.
					ServerFileRequest.Root.CloseRequest(req.FileID);
				}
			}
		}
	}
}
