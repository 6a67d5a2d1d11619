/*
 * Turns a tree of saved-object descriptions into a byte stream and rebuilds the same tree from it.
 * Save writes a header and then walks the tree depth first. Each object description is written
 * once; later references to it become a link holding its number in first-visit order. Load reads
 * the header and walks the bytes in the same order, numbering descriptions the same way so that
 * links resolve. Every write helper has a read twin that must consume exactly the same bytes in
 * the same order, because nothing is length-prefixed and one wrong read shifts everything after
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ElvoTra.Base.Persistence.PersistenceBinary
{
    /// <summary>
    /// Saves a persistence tree (see PersistenceObjectToTree / PersistenceTreeToObject) as binary
    /// data and loads it back. A description reached twice is written once and linked, so shared
    /// objects stay shared. Simple values of a type that a custom saver handles (e.g. images) are
    /// written by that saver, all others as basic values or lists of them.
    /// </summary>
    public class BinaryLoadSaver
    {
        /// <summary>
        /// Tag byte in front of each object slot: no object, a new description, or a link to an
        /// earlier one.
        /// </summary>
        private const byte nullEntry = 0, newEntry = 1, linkEntry = 2;
        /// <summary>
        /// Property kind byte that precedes each property's header; the three tag groups are read
        /// at different points, so their values may overlap, but changing any value makes existing
        /// streams unreadable.
        /// </summary>
        private const byte saveClassProperty = 0, saveClassListProperty = 1, simpleProperty = 2;
        /// <summary>
        /// Value kind byte in front of each simple property's payload; it selects which branch of
        /// readSimpleValue decodes the rest.
        /// </summary>
        private const byte basicValue = 0, enumValue = 1, enumListValue = 2, customValue = 3, customListValue = 4;

        /// <summary>
        /// Savers are matched by object type when writing and by their unique identifier when
        /// reading, so a stream with custom values loads only if a saver with the same identifier
        /// is passed in here.
        /// </summary>
        private readonly List<IBinaryCustomTypeSaver> customTypeSavers;

        public BinaryLoadSaver(IEnumerable<IBinaryCustomTypeSaver> aCustomTypeSavers = null)
        {
            // A null argument means no custom savers, so only enums and basic values can be
            // written; ToList takes a snapshot of the sequence.
            customTypeSavers = aCustomTypeSavers?.ToList() ?? new List<IBinaryCustomTypeSaver>();
        }

        /// <summary>
        /// Writes from the stream's current position; the stream stays open.
        /// </summary>
        public void Save(SaveClassDescription aTree, Stream aStream)
        {
            using (var writer = new BinaryWriter(aStream, Encoding.UTF8, true))
            {
                // The identification string and version form the header that Load checks before
                // reading any object.
                writer.Write(BinaryLoadSaverVersion.Identification);
                writer.Write(BinaryLoadSaverVersion.CurrentVersion);
                // A fresh dictionary per call, so link numbers start at 0 in every saved stream.
                writeClass(writer, aTree, new Dictionary<SaveClassDescription, int>());
            }
        }

        /// <summary>
        /// Reads from the stream's current position; a foreign or truncated stream gives a
        /// PersistenceLoadException.
        /// </summary>
        public SaveClassDescription Load(Stream aStream)
        {
            using (var reader = new BinaryReader(aStream, Encoding.UTF8, true))
            {
                try
                {
                    // A stream from another source usually fails here or at the version check,
                    // before any object is read.
                    if (reader.ReadString() != BinaryLoadSaverVersion.Identification)
                    {
                        throw new PersistenceLoadException("Not a binary persistence file: wrong identification");
                    }
                    var version = reader.ReadInt32();
                    if (version != BinaryLoadSaverVersion.CurrentVersion)
                    {
                        throw new PersistenceLoadException("Unsupported binary persistence version: " + version);
                    }
                    // The list collects descriptions in the order they are read, and that order
                    // matches the numbers the saver handed out.
                    return readClass(reader, new List<SaveClassDescription>());
                }
                catch (EndOfStreamException ex)
                {
                    // Only running out of bytes is translated; every other exception thrown while
                    // reading passes through unchanged.
                    throw new PersistenceLoadException("Binary persistence file is truncated", ex);
                }
            }
        }

        private void writeClass(BinaryWriter aWriter, SaveClassDescription aDesc, Dictionary<SaveClassDescription, int> aWritten)
        {
            if (aDesc == null)
            {
                aWriter.Write(nullEntry);
                return;
            }
            // A description met again is written as a link holding its number, so on load both
            // places get the same instance, including references back to an ancestor.
            if (aWritten.TryGetValue(aDesc, out var index))
            {
                aWriter.Write(linkEntry);
                aWriter.Write(index);
                return;
            }
            // The number is assigned before the properties are written, so a property that refers
            // back to this description, directly or through a child, becomes a link to it. The
            // first description is 0, the next new one 1, and so on.
            aWritten.Add(aDesc, aWritten.Count);

            aWriter.Write(newEntry);
            // Layout of a new entry: tag, 16 GUID bytes, version, display name, base class count
            // with GUID and version pairs, property count, then each property.
            aWriter.Write(aDesc.SaveClassTypeGuid.ToByteArray());
            aWriter.Write(aDesc.Version);
            writeString(aWriter, aDesc.DisplayNameForXML);
            // ToList fixes the sequence once, so the count written and the items written come from
            // the same enumeration.
            var baseClasses = aDesc.BaseClassesGuidAndVersionList.ToList();
            aWriter.Write(baseClasses.Count);
            foreach (var baseClass in baseClasses)
            {
                aWriter.Write(baseClass.Guid.ToByteArray());
                aWriter.Write(baseClass.Version);
            }
            var properties = aDesc.Properties.ToList();
            aWriter.Write(properties.Count);
            foreach (var property in properties)
            {
                writeProperty(aWriter, property, aWritten);
            }
        }

        private SaveClassDescription readClass(BinaryReader aReader, List<SaveClassDescription> aRead)
        {
            var entry = aReader.ReadByte();
            if (entry == nullEntry)
            {
                return null;
            }
            if (entry == linkEntry)
            {
                // A link may only point to a description already read; any other number means a
                // corrupt stream.
                var index = aReader.ReadInt32();
                if (index < 0 || index >= aRead.Count)
                {
                    throw new PersistenceLoadException("Invalid object link " + index);
                }
                return aRead[index];
            }
            if (entry != newEntry)
            {
                throw new PersistenceLoadException("Invalid object entry " + entry);
            }

            var typeGuid = readGuid(aReader);
            var version = aReader.ReadUInt32();
            var displayName = readString(aReader);
            // readCount rejects negative counts. Enumerable.Range and Select run in order, so each
            // base class's GUID and version are read one after the other.
            var baseClasses = Enumerable.Range(0, readCount(aReader)).Select(_ => new GuidAndVersion(readGuid(aReader), aReader.ReadUInt32())).ToList();
            var count = readCount(aReader);
            var desc = new SaveClassDescription(typeGuid, version, baseClasses, new List<PropertyDescriptionBase>(), displayName);
            // Registered before its properties are read, in the order the saver numbered them,
            // since links inside the properties may point back here. The description holds its
            // properties in a list of its own, which is filled in place.
            aRead.Add(desc);
            var properties = (List<PropertyDescriptionBase>)desc.Properties;
            for (int i = 0; i < count; i++)
            {
                properties.Add(readProperty(aReader, aRead));
            }
            return desc;
        }

        private void writeProperty(BinaryWriter aWriter, PropertyDescriptionBase aProperty, Dictionary<SaveClassDescription, int> aWritten)
        {
            // Each branch writes the kind byte, then the GUID and display name, then the payload;
            // readProperty reads the header before it switches on the kind.
            if (aProperty is PropertyDescriptionElvoTraSaveClass saveClass)
            {
                aWriter.Write(saveClassProperty);
                writePropertyHeader(aWriter, aProperty);
                writeClass(aWriter, saveClass.SaveClassDescriptionOrNull, aWritten);
            }
            else if (aProperty is PropertyDescriptionElvoTraSaveClassList saveClassList)
            {
                aWriter.Write(saveClassListProperty);
                writePropertyHeader(aWriter, aProperty);
                var list = saveClassList.SaveClassDescriptionListOrNull?.ToList();
                // -1 marks a null list, which is different from an empty list (0). Items may
                // themselves be null entries or links.
                aWriter.Write(list?.Count ?? -1);
                list?.ForEach(x => writeClass(aWriter, x, aWritten));
            }
            else if (aProperty is PropertyDescriptionSimpleTypeBase simple)
            {
                aWriter.Write(simpleProperty);
                writePropertyHeader(aWriter, aProperty);
                writeSimpleValue(aWriter, simple.SimpleType, simple.Value);
            }
            else
            {
                // Any other property description type stops the save with an exception.
                throw new PersistenceSaveException("Property description type not supported: " + aProperty.GetType());
            }
        }

        private PropertyDescriptionBase readProperty(BinaryReader aReader, List<SaveClassDescription> aRead)
        {
            var kind = aReader.ReadByte();
            var propertyGuid = readGuid(aReader);
            var displayName = readString(aReader);
            switch (kind)
            {
                case saveClassProperty:
                    return new PropertyDescriptionElvoTraSaveClass(propertyGuid, readClass(aReader, aRead), displayName);
                case saveClassListProperty:
                    // A plain ReadInt32 is used here rather than readCount, because -1 stands for
                    // a null list; any negative count gives null.
                    var count = aReader.ReadInt32();
                    var list = count < 0 ? null : Enumerable.Range(0, count).Select(_ => readClass(aReader, aRead)).ToList();
                    return new PropertyDescriptionElvoTraSaveClassList(propertyGuid, list, displayName);
                case simpleProperty:
                    return readSimpleValue(aReader, propertyGuid, displayName);
                default:
                    throw new PersistenceLoadException("Invalid property kind " + kind);
            }
        }

        private static void writePropertyHeader(BinaryWriter aWriter, PropertyDescriptionBase aProperty)
        {
            aWriter.Write(aProperty.PropertyGuid.ToByteArray());
            writeString(aWriter, aProperty.DisplayNameForXML);
        }

        private void writeSimpleValue(BinaryWriter aWriter, Type aType, object aValue)
        {
            // Both lookups take the first saver whose object type matches exactly. The element
            // lookup applies only to arrays, so a List of a custom type falls through to the basic
            // branch.
            var customSaver = customTypeSavers.FirstOrDefault(x => x.GetObjectType() == aType);
            var customElementSaver = aType.IsArray ? customTypeSavers.FirstOrDefault(x => x.GetObjectType() == aType.GetElementType()) : null;
            // The order of the checks sets priority: enum wrappers first, then a saver for the
            // exact type, then a saver for the array's element type, then basic values.
            if (aType == typeof(EnumWithElvoTraSaveInformation))
            {
                aWriter.Write(enumValue);
                var e = (EnumWithElvoTraSaveInformation)aValue;
                aWriter.Write(e.EnumGuid.ToByteArray());
                aWriter.Write(e.EnumValueGuid.ToByteArray());
                aWriter.Write(e.Version);
                writeString(aWriter, e.DisplayName);
            }
            else if (aType == typeof(EnumListWithElvoTraSaveInformation))
            {
                aWriter.Write(enumListValue);
                var e = (EnumListWithElvoTraSaveInformation)aValue;
                aWriter.Write(e.EnumGuid.ToByteArray());
                aWriter.Write(e.Version);
                writeString(aWriter, e.DisplayName);
                var guids = e.EnumValueGuidListOrNull?.ToList();
                aWriter.Write(guids?.Count ?? -1);
                guids?.ForEach(x => aWriter.Write(x.ToByteArray()));
            }
            else if (customSaver != null)
            {
                aWriter.Write(customValue);
                // Only the saver's identifier is stored, not the type name, so loading looks the
                // saver up by that identifier.
                aWriter.Write(customSaver.GetUniqueTypeSaverIdentifier().ToByteArray());
                aWriter.Write(aValue != null);
                if (aValue != null)
                {
                    // The custom saver writes straight into the underlying stream with no length
                    // in front, so its Load must read back exactly the bytes its Save wrote.
                    customSaver.Save(new StreamFileAccess(aWriter.BaseStream), aValue);
                }
            }
            else if (customElementSaver != null)
            {
                // Arrays of a custom type (e.g. images): count, then each item by the custom saver.
                aWriter.Write(customListValue);
                aWriter.Write(customElementSaver.GetUniqueTypeSaverIdentifier().ToByteArray());
                var items = (IList)aValue;
                // Layout: saver identifier, item count or -1 for a null array, then a presence
                // flag and the saver's bytes for each item.
                aWriter.Write(items?.Count ?? -1);
                foreach (var item in items ?? new object[0])
                {
                    aWriter.Write(item != null);
                    if (item != null)
                    {
                        customElementSaver.Save(new StreamFileAccess(aWriter.BaseStream), item);
                    }
                }
            }
            else
            {
                aWriter.Write(basicValue);
                // The type is stored by its assembly-qualified name and written directly without a
                // null flag; on load it is resolved back to a Type.
                aWriter.Write(aType.AssemblyQualifiedName);
                aWriter.Write(aValue != null);
                if (aValue != null)
                {
                    writeBasicValueOrList(aWriter, aType, aValue);
                }
            }
        }

        /// <summary>
        /// Lists and arrays are written as count and items; their items may be lists again (jagged arrays).
        /// </summary>
        private static void writeBasicValueOrList(BinaryWriter aWriter, Type aType, object aValue)
        {
            // Anything that is not an IList is written as a single value; lists and arrays become
            // a count followed by a presence flag and the value for each item.
            if (!(aValue is IList list) || aValue is string)
            {
                writeBasicValue(aWriter, aType, aValue);
                return;
            }
            // For a jagged int[][], the element type is int[], and each inner array recurses with
            // element type int.
            var elementType = getElementType(aType);
            aWriter.Write(list.Count);
            foreach (var item in list)
            {
                aWriter.Write(item != null);
                if (item != null)
                {
                    writeBasicValueOrList(aWriter, elementType, item);
                }
            }
        }

        private PropertyDescriptionSimpleTypeBase readSimpleValue(BinaryReader aReader, Guid aPropertyGuid, string aDisplayName)
        {
            var valueKind = aReader.ReadByte();
            switch (valueKind)
            {
                case enumValue:
                    // C# evaluates arguments left to right, so the two GUIDs, the version and the
                    // name are read in the order writeSimpleValue wrote them.
                    var e = new EnumWithElvoTraSaveInformation(readGuid(aReader), readGuid(aReader), aReader.ReadUInt32(), readString(aReader));
                    return PropertyDescriptionSimpleTypeBase.Create(typeof(EnumWithElvoTraSaveInformation), e, aPropertyGuid, aDisplayName);
                case enumListValue:
                    // Read into locals first because the constructor takes the GUID list first,
                    // while the stream holds it last.
                    var enumGuid = readGuid(aReader);
                    var enumVersion = aReader.ReadUInt32();
                    var enumName = readString(aReader);
                    var count = aReader.ReadInt32();
                    var guids = count < 0 ? null : Enumerable.Range(0, count).Select(_ => readGuid(aReader)).ToList();
                    var list = new EnumListWithElvoTraSaveInformation(guids, enumGuid, enumVersion, enumName);
                    return PropertyDescriptionSimpleTypeBase.Create(typeof(EnumListWithElvoTraSaveInformation), list, aPropertyGuid, aDisplayName);
                case customValue:
                    var saverGuid = readGuid(aReader);
                    var customSaver = customTypeSavers.FirstOrDefault(x => x.GetUniqueTypeSaverIdentifier() == saverGuid)
                        ?? throw new PersistenceLoadException("No binary type saver registered for " + saverGuid);
                    var customObject = aReader.ReadBoolean() ? customSaver.Load(new StreamFileAccess(aReader.BaseStream)) : null;
                    return PropertyDescriptionSimpleTypeBase.Create(customSaver.GetObjectType(), customObject, aPropertyGuid, aDisplayName);
                case customListValue:
                    var listSaverGuid = readGuid(aReader);
                    var listSaver = customTypeSavers.FirstOrDefault(x => x.GetUniqueTypeSaverIdentifier() == listSaverGuid)
                        ?? throw new PersistenceLoadException("No binary type saver registered for " + listSaverGuid);
                    var itemCount = aReader.ReadInt32();
                    // A negative count gives a null array, and the loop below then does nothing.
                    // The array's element type is the saver's object type, and the property's type
                    // is the matching array type.
                    var array = itemCount < 0 ? null : Array.CreateInstance(listSaver.GetObjectType(), itemCount);
                    for (int i = 0; i < itemCount; i++)
                    {
                        array.SetValue(aReader.ReadBoolean() ? listSaver.Load(new StreamFileAccess(aReader.BaseStream)) : null, i);
                    }
                    return PropertyDescriptionSimpleTypeBase.Create(listSaver.GetObjectType().MakeArrayType(), array, aPropertyGuid, aDisplayName);
                case basicValue:
                    var type = PersistenceXMLConverter.GetTypeFromStringOrThrow(aReader.ReadString());
                    // The presence flag follows the type name; false leaves the value null without
                    // reading anything more.
                    return PropertyDescriptionSimpleTypeBase.Create(type, aReader.ReadBoolean() ? readBasicValueOrList(aReader, type) : null, aPropertyGuid, aDisplayName);
                default:
                    throw new PersistenceLoadException("Invalid simple value kind " + valueKind);
            }
        }

        private static object readBasicValueOrList(BinaryReader aReader, Type aType)
        {
            // The choice is made from the stored type, not from a value, so a list type is always
            // decoded as a count followed by items.
            if (!typeof(IList).IsAssignableFrom(aType))
            {
                return readBasicValue(aReader, aType);
            }

            var elementType = getElementType(aType);
            // readCount rejects a negative count, and null items keep their positions.
            var items = Enumerable.Range(0, readCount(aReader)).Select(_ => aReader.ReadBoolean() ? readBasicValueOrList(aReader, elementType) : null).ToList();
            if (aType.IsArray)
            {
                // Arrays are rebuilt with the exact element type; a loosely typed list of items
                // could not be stored as, say, int[].
                var array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            // Other list types are created through their parameterless constructor and filled in
            // order.
            var list = (IList)Activator.CreateInstance(aType);
            items.ForEach(x => list.Add(x));
            return list;
        }

        /// <summary>
        /// For a list type that does not have exactly one generic argument, Single throws.
        /// </summary>
        private static Type getElementType(Type aListType) => aListType.IsArray ? aListType.GetElementType() : aListType.GetGenericArguments().Single();

        private static void writeBasicValue(BinaryWriter aWriter, Type aType, object aValue)
        {
            // A nullable type is written as its underlying type; null itself never reaches this
            // point, because the presence flag handles it.
            var type = Nullable.GetUnderlyingType(aType) ?? aType;
            if (type == typeof(Guid))
            {
                aWriter.Write(((Guid)aValue).ToByteArray());
                return;
            }
            if (type == typeof(TimeSpan))
            {
                // A TimeSpan is stored as its tick count; DateTime below goes through ToBinary,
                // which also keeps its Kind.
                aWriter.Write(((TimeSpan)aValue).Ticks);
                return;
            }
            // For an enum, GetTypeCode returns the code of its underlying integer type, so enums
            // land in the integer cases.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: aWriter.Write((bool)aValue); break;
                case TypeCode.Char: aWriter.Write((char)aValue); break;
                case TypeCode.String: aWriter.Write((string)aValue); break;
                case TypeCode.Single: aWriter.Write((float)aValue); break;
                case TypeCode.Double: aWriter.Write((double)aValue); break;
                case TypeCode.Decimal: aWriter.Write((decimal)aValue); break;
                case TypeCode.DateTime: aWriter.Write(((DateTime)aValue).ToBinary()); break;
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                    // Enums and all integers up to 64 bits go through Int64.
                    aWriter.Write(Convert.ToInt64(aValue));
                    break;
                // UInt64 has its own case because values above Int64.MaxValue would overflow
                // Convert.ToInt64.
                case TypeCode.UInt64: aWriter.Write((ulong)aValue); break;
                default:
                    throw new PersistenceSaveException("Binary persistence can not save values of type " + aType);
            }
        }

        private static object readBasicValue(BinaryReader aReader, Type aType)
        {
            var type = Nullable.GetUnderlyingType(aType) ?? aType;
            if (type == typeof(Guid))
            {
                return readGuid(aReader);
            }
            if (type == typeof(TimeSpan))
            {
                return new TimeSpan(aReader.ReadInt64());
            }
            var typeCode = Type.GetTypeCode(type);
            switch (typeCode)
            {
                case TypeCode.Boolean: return aReader.ReadBoolean();
                case TypeCode.Char: return aReader.ReadChar();
                case TypeCode.String: return aReader.ReadString();
                case TypeCode.Single: return aReader.ReadSingle();
                case TypeCode.Double: return aReader.ReadDouble();
                case TypeCode.Decimal: return aReader.ReadDecimal();
                case TypeCode.DateTime: return DateTime.FromBinary(aReader.ReadInt64());
                case TypeCode.UInt64: return aReader.ReadUInt64();
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                    var value = aReader.ReadInt64();
                    // The 64-bit value is narrowed back to the stored type: 200 read for a Byte
                    // property becomes (byte)200, and for an enum type it becomes the enum member
                    // with that number.
                    return type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, typeCode);
                default:
                    throw new PersistenceLoadException("Binary persistence can not load values of type " + aType);
            }
        }

        private static Guid readGuid(BinaryReader aReader)
        {
            // ReadBytes returns fewer bytes at the end of the stream instead of throwing, so a
            // short read is turned into EndOfStreamException, which Load reports as a truncated
            // file.
            var bytes = aReader.ReadBytes(16);
            if (bytes.Length != 16)
            {
                throw new EndOfStreamException();
            }
            return new Guid(bytes);
        }

        private static int readCount(BinaryReader aReader)
        {
            // Used wherever a count may not be negative; the null-capable lists read their count
            // directly instead.
            var count = aReader.ReadInt32();
            if (count < 0)
            {
                throw new PersistenceLoadException("Invalid count " + count);
            }
            return count;
        }

        private static void writeString(BinaryWriter aWriter, string aStringOrNull)
        {
            // A flag before the text keeps null apart from an empty string.
            aWriter.Write(aStringOrNull != null);
            if (aStringOrNull != null)
            {
                aWriter.Write(aStringOrNull);
            }
        }

        private static string readString(BinaryReader aReader) => aReader.ReadBoolean() ? aReader.ReadString() : null;

        /// <summary>
        /// Lets a custom type saver copy raw memory (e.g. image pixels) to and from the stream.
        /// </summary>
        private class StreamFileAccess : IFileAccessViaDataPointer
        {
            /// <summary>
            /// Memory is copied through a buffer of at most 1 MiB. For example, 2.5 MiB moves in
            /// three rounds: 1 MiB, 1 MiB, then 0.5 MiB.
            /// </summary>
            private const int chunkSize = 1 << 20;
            private readonly Stream stream;

            public StreamFileAccess(Stream aStream)
            {
                stream = aStream;
            }

            public void WriteToFileFromDataPointer(IntPtr sourceDataPointer, long numberOfBytesToWrite)
            {
                // The buffer is never larger than the request, and a request of 0 bytes skips the
                // loop.
                var buffer = new byte[(int)Math.Min(chunkSize, numberOfBytesToWrite)];
                for (long done = 0; done < numberOfBytesToWrite; done += buffer.Length)
                {
                    var count = (int)Math.Min(buffer.Length, numberOfBytesToWrite - done);
                    // The source address is advanced by the bytes already copied in earlier
                    // rounds.
                    Marshal.Copy(new IntPtr(sourceDataPointer.ToInt64() + done), buffer, 0, count);
                    stream.Write(buffer, 0, count);
                }
            }

            public void ReadFromFileWriteToDataPointer(IntPtr destinationDataPointer, long numberOfBytesToRead)
            {
                var buffer = new byte[(int)Math.Min(chunkSize, numberOfBytesToRead)];
                for (long done = 0; done < numberOfBytesToRead; done += buffer.Length)
                {
                    var count = (int)Math.Min(buffer.Length, numberOfBytesToRead - done);
                    // Stream.Read may return fewer bytes than asked for, so the whole chunk is
                    // collected before it is copied to memory.
                    readExactly(buffer, count);
                    Marshal.Copy(buffer, 0, new IntPtr(destinationDataPointer.ToInt64() + done), count);
                }
            }

            /// <summary>
            /// Uses BitConverter, so the bytes are in the machine's byte order; ReadInt decodes
            /// them the same way.
            /// </summary>
            public void WriteInt(int aInt) => stream.Write(BitConverter.GetBytes(aInt), 0, sizeof(int));

            public int ReadInt()
            {
                var buffer = new byte[sizeof(int)];
                readExactly(buffer, buffer.Length);
                return BitConverter.ToInt32(buffer, 0);
            }

            private void readExactly(byte[] aBuffer, int aCount)
            {
                for (int read = 0; read < aCount;)
                {
                    var n = stream.Read(aBuffer, read, aCount - read);
                    // A read of 0 bytes means the stream has ended before the expected count
                    // arrived.
                    if (n == 0)
                    {
                        throw new EndOfStreamException();
                    }
                    read += n;
                }
            }
        }
    }
}
