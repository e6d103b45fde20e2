namespace sollavex.sip {
	/// <summary>
	/// Represents constants used throughout the SOLLAVEX Protocol.
	/// </summary>
	public static class SOLLAVEXConstants {
		/// <summary>
		/// SOLLAVEX SIP Server Protocol
		/// </summary>
		public const string PROTOCOL = "3CXCA:8.0,PROTO:2.0";
	}
}
