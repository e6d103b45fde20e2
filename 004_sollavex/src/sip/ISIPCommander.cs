using System;
using System.Net;
namespace sollavex.sip {
	/// <summary>
	/// Represents an interface between the SIPDriver and SIPCommander.
	/// </summary>
	public interface ISIPCommander {
		/// <summary>
		/// Gets The IP that the SIPStack will listen on.
		/// </summary>
		IPAddress ListenerIP {get;}
		
		/// <summary>
		/// Gets The Port that the SIPStack will listen on.
		/// </summary>
		int ListenerPort {get;}
		
		/// <summary>
		/// Gets whether the SIPStack should log packets.
		/// </summary>
		bool LogPackets {get;}

		/// <summary>
		/// Gets whether the SIPStack should compress messages.
		/// </summary>
		bool EnableCompression {get;}
		
		/// <summary>
		/// Gets whether the SIPStack should encrypt messages.
		/// </summary>
		bool EnableEncryption {get;}
		
		/// <summary>
		/// Gets whether the SIP Stack thread is alive.
		/// </summary>
		bool IsStackThreadAlive {get;}
		
		/// <summary>
		/// Gets the maximum number of consecutive packets the SIPStack can process. Must be greater than zero.
		/// </summary>
		int MaxConsecutivePackets {get;}
		
		/// <summary>
		/// Gets or sets the length of time in seconds of no activities before begining checks for keep alive.
		/// </summary>
		int SessionTimeout {get; set;}
		
		/// <summary>
		/// Gets or sets the length of time in seconds between each keep alive message once the SessionTimeout has been exceeded.
		/// </summary>
		int KeepAliveInterval {get; set;}
		
		/// <summary>
		/// Sends a packet to the SIPStack.
		/// </summary>
		/// <param name="contacturi">Contact URI of the user.</param>
		/// <param name="spb">SipPacketBuilder Object with request details.</param>
		/// <param name="state">Arbitary data to send with the packet.</param>
		/// <param name="destEP">Destination end point to send the packet to.</param>
		void SendPacket(SipUri contacturi, SipPacketBuilder spb, object state, IPEndPoint destEP);
		
		/// <summary>
		/// Terminates a SIPSession.
		/// </summary>
		/// <param name="sipsess">SIPSession object to terminate.</param>
		void TerminateSession(SIPSession sipsess);
		
		/// <summary>
		/// Called once per cycle of the SIPStack.
		/// </summary>
		void OnIteration();
	}
}
