/*
 * Writes named, typed tags to a seekable stream and patches each tag's end offset once its data is
 * written. A tag is laid out as the length-prefixed name, a 4-byte kind, an 8-byte data start
 * offset, an 8-byte data stop offset, then the data. WriteTag and CloseWriteTag must be paired on
 * the same instance, since the close step finds the stop field through DataStopPosition set by
 * WriteTag. The Save*Tag methods do both around one TagContentSaver call.
 */
using System;
using System.IO;
using ElvoTra.Base.Persistence.WipFileReader;

namespace ElvoTra.Base.Persistence.WipFileWriter
{
	internal class TagControl
	{
		public Int64 DataStartPosition;
		public Int64 DataStopPosition;
		public TagKind TagKind;

		public TagControl()
		{
			TagKind = TagKind.TagList;
		}

		public void SaveIntTag(Stream aStream, string aTagName, Int32 Value)
		{
			// Wraps the value in a one-element array, so the bytes match an Int tag written from
			// an array of length 1.
			SaveIntTag(aStream, aTagName, [Value]);
		}

		public void SaveIntTag(Stream aStream, string aTagName, Int32[] Values)
		{
			WriteTag(aStream, aTagName, TagKind.Int);
			TagContentSaver.SaveIntToFile(aStream, Values);
			CloseWriteTag(aStream);
		}

		public void SaveDoubleTag(Stream aStream, string aTagName, double Value)
		{
			WriteTag(aStream, aTagName, TagKind.Double);
			TagContentSaver.SaveDoubleToFile(aStream, Value);
			CloseWriteTag(aStream);
		}

		public void SaveDoubleTag(Stream aStream, string aTagName, double[] Value)
		{
			WriteTag(aStream, aTagName, TagKind.Double);
			TagContentSaver.SaveDoubleToFile(aStream, Value);
			CloseWriteTag(aStream);
		}

		public void SaveFloatTag(Stream aStream, string aTagName, float[] Values)
		{
			WriteTag(aStream, aTagName, TagKind.Float);
			TagContentSaver.SaveFloatToFile(aStream, Values);
			CloseWriteTag(aStream);
		}

		public void SaveFloatTag(Stream aStream, string aTagName, float Value)
		{
			WriteTag(aStream, aTagName, TagKind.Float);
			TagContentSaver.SaveFloatToFile(aStream, Value);
			CloseWriteTag(aStream);
		}

		public void SaveByteTag(Stream aStream, string aTagName, byte[] Value)
		{
			WriteTag(aStream, aTagName, TagKind.Byte);
			TagContentSaver.SaveByteToFile(aStream, Value, Value.Length);
			CloseWriteTag(aStream);
		}

		public void SaveBoolTag(Stream aStream, string aTagName, bool Value)
		{
			WriteTag(aStream, aTagName, TagKind.Bool);
			TagContentSaver.SaveBoolToFile(aStream, Value);
			CloseWriteTag(aStream);
		}

		public void SaveBoolTag(Stream aStream, string aTagName, bool[] Value)
		{
			WriteTag(aStream, aTagName, TagKind.Bool);
			TagContentSaver.SaveBoolToFile(aStream, Value);
			CloseWriteTag(aStream);
		}

		public void SaveAnsiStringTag(Stream aStream, string aTagName, string Value)
		{
			WriteTag(aStream, aTagName, TagKind.String);
			TagContentSaver.SaveAnsiStringWithLengthToFile(aStream, Value);
			CloseWriteTag(aStream);
		}

		public void WriteTag(Stream aStream, string aTagName, TagKind aTagKind)
		{
			TagContentSaver.SaveAnsiStringWithLengthToFile(aStream, aTagName);

			// Skips the kind (4 bytes) and both offsets (8 bytes each). For example, the name
			// "Width" written at 0 ends at 9, so data starts at 29, the start field sits at 13 and
			// the stop field at 21.
			DataStartPosition = aStream.Position + 2 * sizeof(Int64) + sizeof(Int32);
			DataStopPosition = DataStartPosition;
			TagKind = aTagKind;
			TagContentSaver.SaveTagKindToFile(aStream, TagKind);
			TagContentSaver.SaveLargeIntegerToFile(aStream, DataStartPosition); // temporary value that is later overwritten in CloseWriteTag
			// Jumps past the still unwritten stop field so the data lands directly after the
			// header.
			aStream.Position = DataStartPosition;
		}

		public void CloseWriteTag(Stream aStream)
		{
			// DataStopPosition still equals the data start here, so minus 8 addresses the stop
			// field. Afterwards it holds the data end, so this must run once per WriteTag.
			Int64 tagStopPosition = DataStopPosition - sizeof(Int64);
			DataStopPosition = aStream.Position;
			aStream.Position = tagStopPosition;
			TagContentSaver.SaveLargeIntegerToFile(aStream, DataStopPosition);
			// Returns to the end so later writes append after the tag instead of overwriting it.
			aStream.Position = aStream.Length;
		}
	}
}
