namespace sollavex.sip {
	/// <summary>
	/// Represents that this class can be serialized by the SerializationWriter class.
	/// </summary>
	public interface ITCXSerializable {
		/// <summary>
		/// Called when serializing this class.
		/// </summary>
		/// <param name="sw">SerializationWriter object.</param>
		void Serialize(SerializationWriter sw);
		
		/// <summary>
		/// Called when deserializing this class.
		/// </summary>
		/// <param name="sr">SerializationReader object.</param>
		void Deserialize(SerializationReader sr);
	}
}
