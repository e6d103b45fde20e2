namespace sollavex.sip {
	/// <summary>
	/// Represents the various SIP request types defined by the RFC.
	/// </summary>
	public enum SipRequestTypes {
		/// <summary>
		/// Unknown request type. 
		/// </summary>
		UNKNOWN, 

		/// <summary>
		/// INVITE request type.
		/// </summary>
		INVITE, 

		/// <summary>
		/// ACK request type.
		/// </summary>
		ACK, 

		/// <summary>
		/// BYE Request type.
		/// </summary>
		BYE, 

		/// <summary>
		/// CANCEL Request type.
		/// </summary>
		CANCEL, 

		/// <summary>
		/// OPTIONS Request type.
		/// </summary>
		OPTIONS, 

		/// <summary>
		/// REGISTER request type.
		/// </summary>
		REGISTER, 

		/// <summary>
		/// PRACK request type.
		/// </summary>
		PRACK,
		
		/// <summary>
		/// SUBSCRIBE request type.
		/// </summary>
		SUBSCRIBE,
		
		/// <summary>
		/// NOTIFY request type.
		/// </summary>
		NOTIFY,
		
		/// <summary>
		/// PUBLISH request type.
		/// </summary>
		PUBLISH,
		
		/// <summary>
		/// INFO request type.
		/// </summary>
		INFO, 

		/// <summary>
		/// REFER request type.
		/// </summary>
		REFER,

		/// <summary>
		/// MESSAGE request type.
		/// </summary>
		MESSAGE,

		/// <summary>
		/// UPDATE request type.
		/// </summary>
		UPDATE,

		/// <summary>
		/// Operation request type (chat and other custom operations).
		/// </summary>
		OPERATION
	};
}
