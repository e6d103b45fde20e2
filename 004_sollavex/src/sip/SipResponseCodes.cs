using System;
namespace sollavex.sip {
	/// <summary>
	/// Represents all the response codes defined by the RFC.
	/// </summary>
	public enum SipResponseCodes {
		/// <summary>
		/// Unknown response code.
		/// </summary>
		Unknown  = 0,

		/// <summary>
		/// Trying.
		/// </summary>
		Trying  = 100,
		
		/// <summary>
		/// Ringing.
		/// </summary>
		Ringing  = 180,
		
		/// <summary>
		/// Call is being forwarded.
		/// </summary>
		Call_Is_Being_Forwarded  = 181,
		
		/// <summary>
		/// Queued.
		/// </summary>
		Queued  = 182,
		
		/// <summary>
		/// Session progress.
		/// </summary>
		Session_Progress  = 183,
		
		/// <summary>
		/// All is OK.
		/// </summary>
		OK  = 200,  
		
		/// <summary>
		/// Multiple choices.
		/// </summary>
		Multiple_Choices  = 300, 
		
		/// <summary>
		/// Moved Permanently.
		/// </summary>
		Moved_Permanently  = 301,  
		
		/// <summary>
		/// Moved Temporarily.
		/// </summary>
		Moved_Temporarily  = 302,  
		
		/// <summary>
		/// Use Proxy.
		/// </summary>
		Use_Proxy  = 305, 
		
		/// <summary>
		/// Alternative Service.
		/// </summary>
		Alternative_Service  = 380, 
		
		/// <summary>
		/// Bad Request.
		/// </summary>
		Bad_Request  = 400, 
		
		/// <summary>
		/// Unauthorized.
		/// </summary>
		Unauthorized  = 401, 
		
		/// <summary>
		/// Payment Required.
		/// </summary>
		Payment_Required  = 402,
		
		/// <summary>
		/// Forbidden.
		/// </summary>
		Forbidden  = 403, 
		
		/// <summary>
		/// Not Found.
		/// </summary>
		Not_Found  = 404,  
		
		/// <summary>
		/// Method Not Allowed.
		/// </summary>
		Method_Not_Allowed  = 405,  
		
		/// <summary>
		/// Not Acceptable.
		/// </summary>
		Not_Acceptable  = 406,  
		
		/// <summary>
		/// Proxy Authentication Required.
		/// </summary>
		Proxy_Authentication_Required  = 407,  
		
		/// <summary>
		/// Request Timeout.
		/// </summary>
		Request_Timeout  = 408,  
		
		/// <summary>
		/// Gone.
		/// </summary>
		Gone  = 410,
		
		/// <summary>
		/// Request Entity Too Large.
		/// </summary>
		Request_Entity_To_Large  = 413, 
		
		/// <summary>
		/// Request URI Too Large.
		/// </summary>
		Request_URI_Too_Large  = 414, 
		
		/// <summary>
		/// Unsupported Media Type.
		/// </summary>
		Unsupported_Media_Type  = 415, 
		
		/// <summary>
		/// Unsupported URI Scheme.
		/// </summary>
		Unsupported_URI_Scheme  = 416,
		
		/// <summary>
		/// Bad Extension.
		/// </summary>
		Bad_Extension  = 420, 
		
		/// <summary>
		/// Extension Required.
		/// </summary>
		Extension_Required  = 421,  
		
		/// <summary>
		/// Interval too brief.
		/// </summary>
		Interval_Too_Brief  = 423,
		
		/// <summary>
		/// Temporarily Not Available.
		/// </summary>
		Temporarily_Not_Available  = 480,  
		
		/// <summary>
		/// Callleg/Transaction Does Not Exist.
		/// </summary>
		Call_Leg_Transaction_Does_Not_Exist  = 481, 
		
		/// <summary>
		/// Loop detected.
		/// </summary>
		Loop_Detected  = 482,
		
		/// <summary>
		/// Too many hops.
		/// </summary>
		Too_Many_Hops  = 483,
		
		/// <summary>
		/// Address incomplete.
		/// </summary>
		Address_Incomplete  = 484,
		
		/// <summary>
		/// Ambigous.
		/// </summary>
		Ambiguous  = 485,  
		
		/// <summary>
		/// Busy Here.
		/// </summary>
		Busy_Here  = 486,

		/// <summary>
		/// Request Terminated.
		/// </summary>
		Request_Terminated  = 487, 
		
		/// <summary>
		/// Not Accecptable Here.
		/// </summary>
		Not_Acceptable_Here  = 488,
		
		/// <summary>
		/// Bad Event.
		/// </summary>
		Bad_Event  = 489,
		
		/// <summary>
		/// Request Pending.
		/// </summary>
		Request_Pending  = 491,
		
		/// <summary>
		/// Undecipherable.
		/// </summary>
		Undecipherable  = 493, 
		
		/// <summary>
		/// Internal Server Error.
		/// </summary>
		Internal_Server_Error  = 500, 
		
		/// <summary>
		/// Not Implemented.
		/// </summary>
		Not_Implemented  = 501,
		
		/// <summary>
		/// Bad Gateway.
		/// </summary>
		Bad_Gateway  = 502,
		
		/// <summary>
		/// Service Unavailable.
		/// </summary>
		Service_Unavailable  = 503, 
		
		/// <summary>
		/// Server Time Out.
		/// </summary>
		Server_Time_Out  = 504,
		
		/// <summary>
		/// SIP Version Not Supported.
		/// </summary>
		SIP_Version_Not_Supported  = 505, 
		
		/// <summary>
		/// Message Too Large.
		/// </summary>
		Message_Too_Large  = 513,

		/// <summary>
		/// Busy Everywhere.
		/// </summary>
		Busy_Everywhere  = 600,

		/// <summary>
		/// Decline.
		/// </summary>
		Decline  = 603,

		/// <summary>
		/// Does Not Exist Anywhere.
		/// </summary>
		Does_Not_Exist_Anywhere  = 604,

		/// <summary>
		/// Not Acceptable Anywhere.
		/// </summary>
		Not_Acceptable_Anywhere  = 606,
	};
}
