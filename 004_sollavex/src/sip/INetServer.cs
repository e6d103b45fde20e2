using System;
using System.Net.Sockets;
namespace sollavex.sip {
	/// <summary>
	/// Interface for creating a tcp client server.
	/// </summary>
	public interface INetServer {
		/// <summary>
		/// Starts the server.
		/// </summary>
		/// <param name="sIPAddress">IP address or host to listen on.</param>
		/// <param name="iport">Port number.</param>
		/// <returns>True if started successfully otherwise false.</returns>
		bool Start(string sIPAddress, int iport);
		
		/// <summary>
		/// Stops the server.
		/// </summary>
		/// <returns>True if stopped successfully otherwise false.</returns>
		bool Stop();
		
		/// <summary>
		/// Disconnects the supplied client.
		/// </summary>
		/// <param name="guid">Client guid.</param>
		void DisconnectClient(Guid guid);
		
		/// <summary>
		/// Called when the network server accepts a tcp connection.
		/// </summary>
		/// <param name="ar">Parameters object.</param>
		void DoAcceptTcpClientCallback(IAsyncResult ar);
		
		/// <summary>
		/// Gets the IP address or DNS host.
		/// </summary>
		string IPAddressOrHost {get;}
		
		/// <summary>
		/// Gets the Port the server is running on.
		/// </summary>
		int Port {get;}
	}
}
