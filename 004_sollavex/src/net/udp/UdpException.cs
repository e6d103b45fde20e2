/*
 * Exception whose message is built with string.Format from a format string and arguments,
 * optionally wrapping an inner exception.
 */
using System;

namespace sollavex.net.udp
{
    public class UdpException : Exception
    {
        public UdpException( string smessage, params object[] prms) : base(string.Format(smessage,prms))
        {
        }
        public UdpException(Exception innerexception, string smessage, params object[] prms) : base(string.Format(smessage,prms), innerexception)
        {
        }
    }
}
