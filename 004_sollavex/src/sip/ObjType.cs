/*
 * Gives one-byte tags: 0 to 127 form a range bounded by the two StringTypeDirectIndex members, and
 * each other tag is 128 or above.
 */
namespace sollavex.sip {
	internal enum ObjType : byte {
		StringTypeDirectIndexMin = 0,
		/// <summary>
		/// 127 is the largest byte with its top bit clear, so that bit alone separates this range
		/// from every other tag.
		/// </summary>
		StringTypeDirectIndexMax = 127,
		NullType = 128,
		ByteType = 129,
		UInt16Type = 130,
		UInt32Type = 131,
		UInt64Type = 132,
		SByteType = 133,
		Int16Type = 134,
		Int32Type = 135,
		Int64Type = 136,
		CharType = 137,
		SingleType = 138,
		DoubleType = 139,
		DecimalType = 140,
		DateTimeType = 141,
		OtherType = 142,
		BoolTypeTrue = 143,
		BoolTypeFalse = 144,
		ByteArrayType = 145,
		ByteArrayTypeEmpty = 146,
		CharArrayType = 147,
		CharArrayTypeEmpty = 148,
		StringType = 149,
		StringTypeEmpty = 150,
		StringTypeIndex = 151,
		StringTypeIndexSubString = 152,
		GenericsListType = 153,
		GenericsListTypeEmpty = 154,
		GenericsSortedListType = 155,
		GenericsSortedListTypeEmpty = 156,
		TypeType = 157,
		TypeTypeUID = 158,
		SOLLAVEXSerializableType = 159,
	}
}
