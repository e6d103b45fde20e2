namespace sollavex.sip {
	/// <summary>
	/// Represents the type of SIPSession.
	/// </summary>
	public enum SipSessionTypes {
		/// <summary>
		/// Unknown session type.
		/// </summary>
		Unknown,
		
		/// <summary>
		/// Client initiated a SIP Call.
		/// </summary>
		ClientSession,
		
		/// <summary>
		/// Server recieved a SIP Call.
		/// </summary>
		ServerSession,	
	};
}
