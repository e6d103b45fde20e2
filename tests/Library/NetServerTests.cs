/*
 * Checks that a proxy started, stopped and started again on the same port still notices clients. A
 * client that connects shows up in Clients, and it leaves that list once its socket is closed.
 */
using System.Net;
using System.Net.Sockets;
using sollavex.httpproxy;
using Xunit;

namespace sollavex.tests.Library
{
	public class NetServerTests
	{
		[Fact]
		public void ServerStartedAgainRemovesClientsThatDisconnect()
		{
			SipSessionTests.SetUpLibrary();
			// A free loopback port is found by binding to port 0 and releasing it.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int iport = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();

			HttpProxy proxy = new HttpProxy();
			Assert.True(proxy.Start("127.0.0.1", iport));
			Assert.True(proxy.Stop());
			// The second start on the same port is the case under test.
			Assert.True(proxy.Start("127.0.0.1", iport));
			try
			{
				// Disposing the client closes its socket, which the proxy must see as a
				// disconnect.
				using (TcpClient client = new TcpClient("127.0.0.1", iport))
					Assert.True(SipSessionTests.WaitFor(() => proxy.Clients.Count == 1));
				Assert.True(SipSessionTests.WaitFor(() => proxy.Clients.Count == 0));
			}
			finally
			{
				proxy.Stop();
			}
		}
	}
}
