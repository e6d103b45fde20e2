using System;
namespace sollavex.sip {
	/// <summary>
	/// Represents the packet content type.
	/// </summary>
	public static class SOLLAVEXContentType {
		/// <summary>
		/// Represents the prefix of the packet content type.
		/// </summary>
		public const string PREFIX = "bin/x-BRIVOLIA";
		
		/// <summary>
		/// Sub Type of Binary.
		/// </summary>
		public const string SUBBIN = "-bin";
		
		/// <summary>
		/// Sub Type of Object.
		/// </summary>
		public const string SUBOBJ = "-obj";		
				
		/// <summary>
		/// Sub Type of ITO compression.
		/// </summary>
		public const string SUBITO = "-ito";
		
		/// <summary>
		/// Sub Type of LZO compression.
		/// </summary>
		public const string SUBLZO = "-lzo";
		
		/// <summary>
		/// Sub Type of RC2 encryption.
		/// </summary>
		public const string SUBRC2 = "-rc2";

		/// <summary>
		/// Standard SOLLAVEX Binary.
		/// </summary>
		public const string BINARY = "bin/x-BRIVOLIA-bin";
								
		/// <summary>
		/// Standard SOLLAVEX Object
		/// </summary>
		public const string OBJECT = "bin/x-BRIVOLIA-obj";		
		
		/// <summary>
		/// Standard SOLLAVEX ITO.
		/// </summary>
		public const string TCXOBJ = "bin/x-BRIVOLIA-ito";
	}
}
