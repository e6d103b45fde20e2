namespace sollavex.sip
{
	using System;

	/// <summary>
	/// This exeption is thrown when the UDP, or SIP protocol, is broken.
	/// </summary>
	public class UdpException : Exception
	{
		/// <summary>
		/// Literal braces in smessage must be doubled, since String.Format parses them.
		/// </summary>
		public UdpException(string smessage, params object[] prms) : base(String.Format(smessage, prms))
		{
		}

		/// <summary>
		/// The cause is kept as InnerException.
		/// </summary>
		public UdpException(Exception innerexception, string smessage, params object[] prms) : base(String.Format(smessage, prms), innerexception)
		{
		}
	}
}
