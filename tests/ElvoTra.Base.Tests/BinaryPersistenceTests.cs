using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.Persistence.PersistenceBinary;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class BinaryPersistenceTests
    {
        /// <summary>
        /// Saves float arrays as raw memory, as the image saver of the particle projects does.
        /// </summary>
        private class FloatArraySaver : IBinaryCustomTypeSaver
        {
            public void Save(IFileAccessViaDataPointer fileAccess, object aObject)
            {
                var data = (float[])aObject;
                fileAccess.WriteInt(data.Length);
                var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                fileAccess.WriteToFileFromDataPointer(handle.AddrOfPinnedObject(), data.Length * 4L);
                handle.Free();
            }

            public object Load(IFileAccessViaDataPointer fileAccess)
            {
                var data = new float[fileAccess.ReadInt()];
                var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                fileAccess.ReadFromFileWriteToDataPointer(handle.AddrOfPinnedObject(), data.Length * 4L);
                handle.Free();
                return data;
            }

            public Type GetObjectType() => typeof(float[]);
            public Guid GetUniqueTypeSaverIdentifier() => new Guid("0C8A8C61-4D0E-4B8E-9A54-2B8C3F1D2E01");
        }

        private static PropertyDescriptionBase simple(Type aType, object aValue) => PropertyDescriptionSimpleTypeBase.Create(aType, aValue, Guid.NewGuid(), aType.Name);

        [Fact]
        public void SavedTreeLoadsBackEqual()
        {
            var shared = new SaveClassDescription(Guid.NewGuid(), 1, new GuidAndVersion[0], new[] { simple(typeof(string), "shared") }, "Shared");
            var root = new SaveClassDescription(Guid.NewGuid(), 3, new[] { new GuidAndVersion(Guid.NewGuid(), 2) }, new PropertyDescriptionBase[]
            {
                simple(typeof(int), 42), simple(typeof(double?), null), simple(typeof(List<double>), new List<double> { 1.5, 2.5 }),
                simple(typeof(DateTime), new DateTime(2020, 1, 2)), simple(typeof(float[]), new float[] { 1, 2, 3 }),
                simple(typeof(EnumWithElvoTraSaveInformation), new EnumWithElvoTraSaveInformation(Guid.NewGuid(), Guid.NewGuid(), 1, "Value")),
                new PropertyDescriptionElvoTraSaveClass(Guid.NewGuid(), shared, "Single"),
                new PropertyDescriptionElvoTraSaveClassList(Guid.NewGuid(), new[] { shared, null }, "List")
            }, "Root");
            var saver = new BinaryLoadSaver(new List<IBinaryCustomTypeSaver> { new FloatArraySaver() });

            var stream = new MemoryStream();
            saver.Save(root, stream);
            var saved = stream.ToArray();
            stream.Position = 0;
            Assert.False(BinaryLoadSaverVersion.IsOldVersion(stream));
            var loaded = saver.Load(stream);

            // Saving the loaded tree again gives the same bytes, so every value came back.
            var again = new MemoryStream();
            saver.Save(loaded, again);
            Assert.Equal(saved, again.ToArray());
            var properties = loaded.Properties.ToList();
            Assert.Equal(new List<double> { 1.5, 2.5 }, ((PropertyDescriptionSimpleTypeBase)properties[2]).Value);
            Assert.Equal(new float[] { 1, 2, 3 }, ((PropertyDescriptionSimpleTypeBase)properties[4]).Value);
            // The shared description stays one object.
            Assert.Same(((PropertyDescriptionElvoTraSaveClass)properties[6]).SaveClassDescriptionOrNull,
                ((PropertyDescriptionElvoTraSaveClassList)properties[7]).SaveClassDescriptionListOrNull.First());

            Assert.Throws<PersistenceLoadException>(() => saver.Load(new MemoryStream(saved.Take(saved.Length - 5).ToArray())));
        }

        [Fact]
        public void OldFormatIsRecognised()
        {
            var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, "old project");
#pragma warning restore SYSLIB0011
            stream.Position = 0;
            Assert.True(BinaryLoadSaverVersion.IsOldVersion(stream));
            Assert.Throws<PersistenceLoadException>(() => new BinaryLoadSaver_OldVersion1_UsedByParticleScout_V52().Load(stream));
        }
    }
}
