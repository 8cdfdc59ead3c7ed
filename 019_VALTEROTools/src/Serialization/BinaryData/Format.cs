/*
 * Shared constants of the binary data format: byte tags 1 to 19 name value types, tags 253 to 255
 * mark label tables and section boundaries, plus a label-index bit mask, magic number and version.
 */
using System;

namespace VALTERO.Tools.Serialization.BinaryData
{
	public static class Format
	{
		public enum DataTypes : byte
		{
			Bool = 1,
			UByte,
			SByte,
			UShort,
			SShort,
			UInt,
			SInt,
			ULong,
			SLong,
			Float32,
			Float64,
			Char,
			String,
			Decimal,
			Guid,
			Vector2,
			Vector3,
			Color,
			Quaternion,

			LabelTableEntry = 253,
			Section,
			EndOfSection,
		}

		public const uint LabelIndexDefinitionMask = 0x80000000;
		public const int BinaryDataMagic = 0x10203040;
		public const int SupportedVersion = 1;
	}
}
