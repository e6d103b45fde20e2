/*
 * SIP response status codes, each member set to its numeric code so an integer status casts
 * straight to the matching member. The hundreds digit gives the class.
 */
namespace sollavex.sip.codec.raw
{
    public enum SipResponseCodes
    {
        /// <summary>
        /// Zero belongs to no SIP status class.
        /// </summary>
        Unknown = 0,

        //1XX Provisional
        Trying = 100,
        /// <summary>
        /// Codes are not contiguous. Casting an unlisted number such as 199 still gives an enum
        /// value, just one with no name, so Enum.IsDefined tells the two apart.
        /// </summary>
        Ringing = 180,
        Call_Is_Being_Forwarded = 181,
        Queued = 182,
        Session_Progress = 183,
        //2XX Success
        OK = 200,
        //3XX Redirect
        Multiple_Choices = 300,
        Moved_Permanently = 301,
        Moved_Temporarily = 302,
        Use_Proxy = 305,
        Alternative_Service = 380,
        //4XX Client Error
        Bad_Request = 400,
        /// <summary>
        /// 401 and 407 both ask for credentials, from the server and from a proxy respectively.
        /// </summary>
        Unauthorized = 401,
        Payment_Required = 402,
        Forbidden = 403,
        Not_Found = 404,
        Method_Not_Allowed = 405,
        Not_Acceptable = 406,
        Proxy_Authentication_Required = 407,
        Request_Timeout = 408,
        Gone = 410,
        Request_Entity_To_Large = 413,
        Request_URI_Too_Large = 414,
        Unsupported_Media_Type = 415,
        Unsupported_URI_Scheme = 416,
        Bad_Extension = 420,
        Extension_Required = 421,
        Interval_Too_Brief = 423,
        Temporarily_Not_Available = 480,
        Call_Leg_Transaction_Does_Not_Exist = 481,
        Loop_Detected = 482,
        Too_Many_Hops = 483,
        Address_Incomplete = 484,
        Ambiguous = 485,
        Busy_Here = 486,
        Request_Terminated = 487,
        Not_Acceptable_Here = 488,
        Bad_Event = 489,
        Request_Pending = 491,
        Undecipherable = 493,
        //5XX Server Error
        Internal_Server_Error = 500,
        Not_Implemented = 501,
        Bad_Gateway = 502,
        Service_Unavailable = 503,
        Server_Time_Out = 504,
        SIP_Version_Not_Supported = 505,
        Message_Too_Large = 513,
    }
}
