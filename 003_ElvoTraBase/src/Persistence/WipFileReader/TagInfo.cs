/*
 * Describes one tag of a binary tag file and reads its values on demand. The constructor reads the
 * header at tagStartPosition: an int32 name length, the name bytes, an int32 kind, an int64 first
 * data position and an int64 end position, which is stored minus one as an inclusive last
 * position. A TagList tag holds its children back to back in its data range. These children are
 * parsed on the first SubTagInfos access and cached. Value tags are read by ReadString, ReadValue
 * and ReadValueArray, which find a child by name, check its kind and copy its raw bytes. All tags
 * share one stream and set its Position for each read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ElvoTra.Base.Persistence.WipFileReader
{
    public class TagInfo
    {
        private readonly Stream tagStream;
        private readonly TagInfo parentTagOrNull;
        private readonly long tagStartPosition;

        /// <summary>
        /// Absolute stream offset of the first data byte.
        /// </summary>
        private readonly long dataFirstPosition;
        /// <summary>
        /// Absolute offset of the last data byte (inclusive); equals dataFirstPosition - 1 for
        /// empty data.
        /// </summary>
        private readonly long dataLastPosition;

        private readonly TagKind tagKind;
        private string fullTagName;
        /// <summary>
        /// Null until SubTagInfos is first read, then cached for the lifetime of the tag.
        /// </summary>
        private List<TagInfo> subTagInfosOrNull;

        /// <summary>
        /// Lets a caller read a tag's bytes later from the shared stream without loading them now.
        /// </summary>
        public record StreamAndRange(Stream Stream, long Offset, long Length);
        
        public TagInfo(Stream aTagStream, long aTagStartPosition, TagInfo aParentTagOrNull = null)
        {
            parentTagOrNull = aParentTagOrNull;
            
            tagStream = aTagStream;
            tagStartPosition = aTagStartPosition;
            
            byte[] buffer = StreamHelper.ReadStreamPart(aTagStream, aTagStartPosition, 4,
                aParentTagOrNull?.FullTagName + " / Sub Tag Name Length");
            // BitConverter decodes in the machine's byte order.
            int tagNameLength = BitConverter.ToInt32(buffer, 0);

            if (tagNameLength < 0)
            {
                throw new TagFileReadException("Tag \"" + aParentTagOrNull?.FullTagName + "\": invalid sub tag name length " + tagNameLength);
            }

            if (tagNameLength > 0)
            {
                buffer = StreamHelper.ReadStreamPart(aTagStream, aTagStartPosition + 4, tagNameLength,
                    aParentTagOrNull?.FullTagName + " / Sub Tag Name");
                // Decoded with Encoding.Default, whose code page depends on the runtime.
                TagName = Encoding.Default.GetString(buffer);
            }
            else
            {
                TagName = "";
            }

            // Header offsets follow from the name length N: kind at start+4+N, first position at
            // +8+N, end position at +16+N. With N = 3 and start 8, they fall at 15, 19 and 27.
            int offset = tagNameLength;

            buffer = StreamHelper.ReadStreamPart(aTagStream, aTagStartPosition + 4 + offset, 4,
                FullTagName + " / Tag Kind");
            tagKind = (TagKind) BitConverter.ToInt32(buffer, 0);

            buffer = StreamHelper.ReadStreamPart(aTagStream, aTagStartPosition + 4 + offset + 4, 8,
                FullTagName + " / Data First Position");
            dataFirstPosition = BitConverter.ToInt64(buffer, 0);

            buffer = StreamHelper.ReadStreamPart(aTagStream, aTagStartPosition + 4 + offset + 4 + 8, 8,
                FullTagName + " / Data Last Position");
            // The stored value is one past the data end; e.g. a stored 120 gives last position
            // 119.
            dataLastPosition = BitConverter.ToInt64(buffer, 0) - 1;

            // Checked after the subtraction, so a stored end of 1 is rejected here.
            if (dataFirstPosition == 0)
            {
                throwException("Empty DataFirstPosition");
            }

            if (dataLastPosition == 0)
            {
                throwException("Empty DataLastPosition");
            }

            // Data must start after the header's start and end inside the stream; last == first -
            // 1 is allowed as an empty range.
            if (dataFirstPosition <= aTagStartPosition || dataLastPosition < dataFirstPosition - 1 ||
                dataLastPosition >= aTagStream.Length)
            {
                throwException("Invalid data range, DataFirstPos: " + dataFirstPosition + ", DataLastPos: " + dataLastPosition);
            }
        }

        public string TagName { get; }


        public string FullTagName
        {
            get
            {
                // Cached after the first call, since names and parents never change.
                if (fullTagName != null)
                {
                    return fullTagName;
                }
                fullTagName = TagName;
                TagInfo parent = parentTagOrNull;
                while (parent != null)
                {
                    // Prepends ancestors up to the root, e.g. "Root | Data | X".
                    fullTagName = parent.TagName + " | " + fullTagName;
                    parent = parent.parentTagOrNull;
                }
                return fullTagName;
            }
        }
        public TagInfo this[string aTagName]
        {
            get
            {
                // throwException always throws, so the indexer never returns null.
                var foundTagOrNull = TryGetSubtag(aTagName);
                if (foundTagOrNull == null)
                {
                    throwException("Could not find Tag \"" + aTagName + "\"");
                }
                return foundTagOrNull;
            }
        }

        public List<TagInfo> SubTagInfos
        {
            get
            {
                if (subTagInfosOrNull != null)
                {
                    return subTagInfosOrNull;
                }

                subTagInfosOrNull = loadSubTags();
                return subTagInfosOrNull;
            }
        }

        public TagInfo TryGetSubtag(string aTagName)
        {
            return SubTagInfos.FirstOrNull(aChild => aChild.TagName == aTagName);
        }

        private List<TagInfo> loadSubTags()
        {
            // Only TagList tags contain child tags; any other kind ends here.
            if (tagKind != TagKind.TagList)
            {
                throwException("trying to get subitems of non-tag-list, Kind = \"" + tagKind + "\"");
            }
            var result = new List<TagInfo>();
            long currentTagStart = dataFirstPosition;
            // Children are contiguous: each one starts the byte after the previous ends. E.g. with
            // list data 100..199, a child ending at 149 leads to 150 < 198 and the loop continues,
            // while a child ending at 199 gives 200 and stops it.
            do
            {
                var newTag = new TagInfo(tagStream, currentTagStart, this);
                result.Add(newTag);
                currentTagStart = newTag.dataLastPosition + 1;
            } while (currentTagStart < dataLastPosition - 1);

            return result;
        }

        public string ReadString(string aTagName, string aDefaultValueOrNull = null)
        {
            // Returns null only when no child has this name; a child of another kind throws
            // instead.
            var subTag = getChildTagDataOrNull(aTagName, TagKind.String);
            if (subTag == null)
            {
                // A null default marks the tag as required.
                if (aDefaultValueOrNull == null)
                {
                    throw new TagFileReadException("Tag \"" + aTagName + "\" not found");
                }
                return aDefaultValueOrNull;
            }
            return Encoding.Default.GetString(subTag);
        }

        public T ReadValue<T>(string aTagName, T? aDefaultValue = null)
            where T : struct, IConvertible
        {
            // A default value comes back as a one-element array, so it passes the size check
            // below.
            var result = ReadValueArray(aTagName, aDefaultValue);
            if (result.Length != 1)
            {
                throwException("ReadValue: array size must be 1, but is " + result.Length);
            }
            return result[0];
        }
        
        public StreamAndRange GetStreamAndRangeOfTag<T>(string aTagName)
        {
            // Unsupported types of T throw inside getTagKindFromType.
            var tagKind = getTagKindFromType(typeof(T));
            var childTagInfoOrNull = getTagInfoByName(aTagName, tagKind);
            if (childTagInfoOrNull == null)
            {
                throwException("DelayReadValueArray: Tag not found \"" + aTagName + "\"");
                return null;
            }

            // The length is inclusive; e.g. data at 200..215 gives 16 bytes.
            return new StreamAndRange(tagStream, childTagInfoOrNull.dataFirstPosition,
                childTagInfoOrNull.dataLastPosition - childTagInfoOrNull.dataFirstPosition + 1);
        }

        public T[] ReadValueArray<T>(string aTagName, T? aDefaultValue = null)
            where T : struct, IConvertible
        {
            var tagKind = getTagKindFromType(typeof(T));

            var readValues = getChildTagDataOrNull(aTagName, tagKind);
            if (readValues == null)
            {
                if (!aDefaultValue.HasValue)
                {
                    throw new TagFileReadException("Tag \"" + aTagName + "\" not found");
                }
                else
                {
                    return new[] {aDefaultValue.Value};
                }
            }

            // Integer division drops trailing bytes that do not fill a whole element; e.g. 20
            // bytes read as double give 2 values and 4 bytes ignored. The bytes are copied raw, in
            // machine byte order.
            int size = GetSizeOfType(typeof(T));
            var count = readValues.Length / size;
            var result = new T[count];

            System.Buffer.BlockCopy(readValues, 0, result, 0, count * size);
            return result;
        }

        private byte[] getChildTagDataOrNull(string aTagName, TagKind aTagKind)
        {
            var childTagInfoOrNull = getTagInfoByName(aTagName, aTagKind);

            return childTagInfoOrNull?.loadTagData();
        }

        private TagInfo getTagInfoByName(string aTagName, TagKind aTagKind)
        {
            var resultChild = SubTagInfos.SingleOrNull(aInfo => aInfo.TagName == aTagName);

            if (resultChild == null)
            {
                return null;
            }

            // A name match with the wrong kind is an error, not a missing tag.
            if (resultChild.tagKind != aTagKind)
            {
                throwException("Subtag \"" + aTagName + "\" has Tagkind " + resultChild.tagKind + ", but tried to read as \"" +
                                aTagKind + "\"");
            }

            return resultChild;
        }


        private byte[] loadTagData()
        {
            if (tagKind == TagKind.TagList)
            {
                throwException("Can not read data values from TagLists");
            }

            // Inclusive range, hence the +1.
            long dataLength = dataLastPosition - dataFirstPosition + 1;

            if (tagKind == TagKind.String)
            {
                // String data begins with 4 bytes that are skipped, not checked against the text
                // length; the remainder is the text, and the int.MaxValue bound guards the cast
                // below.
                if (dataLength < 4 || dataLength - 4 > int.MaxValue)
                {
                    throwException("Invalid string data length " + dataLength);
                }
                return StreamHelper.ReadStreamPart(tagStream, dataFirstPosition + 4,
                    (int) (dataLength - 4),
                    FullTagName + " / Load data");
            }

            // The bound keeps the cast to int for ReadStreamPart exact.
            if (dataLength < 0 || dataLength > int.MaxValue)
            {
                throwException("Invalid data length " + dataLength);
            }

            return StreamHelper.ReadStreamPart(tagStream, dataFirstPosition,
                (int) dataLength, FullTagName + " / Load data");
        }


        private static TagKind getTagKindFromType(System.Type t)
        {
            // Supported types here must match those in GetSizeOfType, since ReadValueArray uses
            // both.
            if (t == typeof(bool))
            {
                return TagKind.Bool;
            }
            else if (t == typeof(byte))
            {
                return TagKind.Byte;
            }
            else if (t == typeof(double))
            {
                return TagKind.Double;
            }
            else if (t == typeof(float))
            {
                return TagKind.Float;
            }
            else if (t == typeof(int))
            {
                return TagKind.Int;
            }
            else
            {
                throw new TagFileReadException("Type \"" + t + "\" can not be converted to TagKind");
            }
        }


        public static int GetSizeOfType(System.Type t)
        {
            // Sizes are the stored element widths used to divide the tag data into values.
            if (t == typeof(bool))
            {
                return 1;
            }
            else if (t == typeof(byte))
            {
                return 1;
            }
            else if (t == typeof(double))
            {
                return sizeof(double);
            }
            else if (t == typeof(float))
            {
                return sizeof(float);
            }
            else if (t == typeof(int))
            {
                return sizeof(int);
            }
            else
            {
                throw new TagFileReadException("getSizeOfType: don't know size of \"" + t + "\"");
            }
        }

        private void throwException(string aString)
        {
            // Every error message is prefixed with the full tag path for context.
            throw new TagFileReadException("Tag \"" + this.FullTagName + "\": " + aString);
        }

        public override string ToString()
        {
            return "Name: " + TagName + ", Kind: " + tagKind + ", StartPosition: " + tagStartPosition +
                   ", DataFirstPos: " + dataFirstPosition + ", DataLastPos: " + dataLastPosition;
        }
    }
}
