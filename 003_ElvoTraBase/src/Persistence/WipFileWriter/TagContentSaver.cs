/*
 * Writes single values and arrays to a stream in the binary forms that TagControl uses for tag
 * headers and data. Each method either wraps the stream in a fresh BinaryWriter or writes bytes
 * directly, then flushes at once, so the bytes are in the stream before TagControl moves Position.
 * The writers are never disposed, because disposing a BinaryWriter also closes the stream it
 * wraps.
 */
using System;
using System.IO;
using ElvoTra.Base.Persistence.WipFileReader;

namespace ElvoTra.Base.Persistence.WipFileWriter
{
	internal static class TagContentSaver
	{
		/// <summary>
		/// Writes the characters as ASCII with no length prefix or terminator, so a reader must
		/// already know the length.
		/// </summary>
		public static void SaveIdentificationToFile(Stream aStream, string aIdentificationString)
		{
			StreamWriter streamWriter = new StreamWriter(aStream, System.Text.Encoding.ASCII);
			streamWriter.Write(aIdentificationString);
			streamWriter.Flush();
		}

		public static void SaveTagKindToFile(Stream aStream, TagKind Value)
		{
			BinaryWriter binaryWriter = new BinaryWriter(aStream);
			// The kind is stored as a 4-byte Int32, which TagControl counts into its header size.
			binaryWriter.Write((Int32)Value);
			binaryWriter.Flush();
		}

		public static void SaveAnsiStringWithLengthToFile(Stream aStream, string aString)
		{
			// The 4-byte prefix is aString.Length, a character count, in the machine byte order
			// used by BitConverter. The text follows, encoded with Encoding.Default.
			byte[] buffer = BitConverter.GetBytes(aString.Length);
			aStream.Write(buffer, 0, buffer.Length);
			byte[] encodedString = System.Text.Encoding.Default.GetBytes(aString);
			aStream.Write(encodedString, 0, encodedString.Length);
			aStream.Flush();
		}

		public static void SaveBoolToFile(Stream aStream, bool Value)
		{
			var binaryWriter = new BinaryWriter(aStream);
			binaryWriter.Write(Value);
			binaryWriter.Flush();
		}

		public static void SaveBoolToFile(Stream aStream, bool[] Values)
		{
			var binaryWriter = new BinaryWriter(aStream);
			Values.ForEach(x => binaryWriter.Write(x));
			binaryWriter.Flush();
		}

		public static void SaveIntToFile(Stream aStream, Int32[] Values)
		{
			var binaryWriter = new BinaryWriter(aStream);
			Values.ForEach(x => binaryWriter.Write(x));
			binaryWriter.Flush();
		}

		public static void SaveLargeIntegerToFile(Stream aStream, Int64 Value)
		{
			var binaryWriter = new BinaryWriter(aStream);
			binaryWriter.Write(Value);
			binaryWriter.Flush();
		}

		public static void SaveFloatToFile(Stream aStream, float[] aValues)
		{
			var binaryWriter = new BinaryWriter(aStream);
			aValues.ForEach(x => binaryWriter.Write(x));
			binaryWriter.Flush();
		}

		public static void SaveFloatToFile(Stream aStream, float aValue)
		{
			var binaryWriter = new BinaryWriter(aStream);
			binaryWriter.Write(aValue);
			binaryWriter.Flush();
		}

		public static void SaveDoubleToFile(Stream aStream, double[] aValues)
		{
			var binaryWriter = new BinaryWriter(aStream);
			aValues.ForEach(x => binaryWriter.Write(x));
			binaryWriter.Flush();
		}

		public static void SaveDoubleToFile(Stream aStream, double aValue)
		{
			var binaryWriter = new BinaryWriter(aStream);
			binaryWriter.Write(aValue);
			binaryWriter.Flush();
		}

		/// <summary>
		/// Writes only the first Count bytes of Value.
		/// </summary>
		public static void SaveByteToFile(Stream aStream, byte[] Value, int Count)
		{
			aStream.Write(Value, 0, Count);
			aStream.Flush();
		}
	}
}
