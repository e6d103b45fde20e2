namespace sollavex.sip {
	/// <summary>
	/// Represents the packets accepted by the stack.
	/// </summary>
	public enum UDPPacketAccept {
		/// <summary>
		/// Stack will accept all packets regardless of source.
		/// </summary>
		AcceptAll,
		
		/// <summary>
		/// Stack will accept remote packets only.
		/// </summary>
		AcceptRemoteOnly,
		
		/// <summary>
		/// Stack will accept packets from local host only.
		/// </summary>
		AcceptLocalOnly,
		
		/// <summary>
		/// Stack will only accept packetes from the loopback interface.
		/// </summary>
		AcceptLoopbackOnly,
	};
}
