namespace sollavex.sip {
	/// <summary>
	/// Represents a SIP Session State Machine state.
	/// </summary>
	public enum SessionState {
		/// <summary>
		/// None.
		/// </summary>
		Undefined,
		
		/// <summary>
		/// State is connecting used by SIPStack
		/// </summary>
		Connecting,
		
		/// <summary>
		/// State is checking for a valid login used by SIPStack
		/// </summary>
		ClientAuthorization,
		
		/// <summary>
		/// State is authenticating server sent by SIPStack
		/// </summary>
		ServerAuthenticating,
		
		/// <summary>
		/// State is connected used by SIPStack
		/// </summary>
		Connected,
		
		/// <summary>
		/// State is disconnecting used by SIPStack
		/// </summary>
		Disconecting,
		
		/// <summary>
		/// State has timedout used by SIPStack
		/// </summary>
		LoginTimeout,

		/// <summary>
		/// State has expired used by SIPStack
		/// </summary>
		SessionTimeout,

		/// <summary>
		/// State has expired used by SIPStack
		/// </summary>
		SessionExpired,

		/// <summary>
		/// State is disconnected used by SIPStack
		/// </summary>
		Disconnected,
	};
}
