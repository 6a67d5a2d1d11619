/*
 * Tests the binary persistence round trip. An object graph of registered types becomes a
 * persistence tree, which BinaryLoadSaver writes with a custom saver for the pixel array. The
 * stream is then read back and rebuilt into objects, and the test checks the values, a shared
 * reference and a null list entry. It also checks that a truncated stream fails to load. A second
 * test checks that a stream written by BinaryFormatter is recognised as the old format and that
 * the old-version loader throws PersistenceLoadException on it.
 */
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
    [ElvoTraSave("5E2B7C40-1A9D-4F63-8C21-7D3E9B0A4F01")]
    public class BinaryTestProject
    {
        [ElvoTraSave("5E2B7C40-1A9D-4F63-8C21-7D3E9B0A4F02")] public TestSettings Settings;
        [ElvoTraSave("5E2B7C40-1A9D-4F63-8C21-7D3E9B0A4F03")] public Pixels Image;
    }

    /// <summary>
    /// Stands for an image that only a custom type saver can write.
    /// </summary>
    public class Pixels
    {
        public float[] Data;
    }

    public class BinaryPersistenceTests
    {
        /// <summary>
        /// Saves the pixels as raw memory, as the image saver of the particle projects does.
        /// </summary>
        private class PixelsSaver : IBinaryCustomTypeSaver
        {
            /// <summary>
            /// Writes the element count first and then the floats as one block of Length * 4 bytes,
            /// so three floats give an int followed by 12 bytes; Load must read them back in this
            /// same order.
            /// </summary>
            public void Save(IFileAccessViaDataPointer fileAccess, object aObject)
            {
                var data = ((Pixels)aObject).Data;
                fileAccess.WriteInt(data.Length);
                // Pinning stops the garbage collector from moving the array while its raw address
                // is in use by the file access, and the handle has to be freed afterwards.
                var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                fileAccess.WriteToFileFromDataPointer(handle.AddrOfPinnedObject(), data.Length * 4L);
                handle.Free();
            }

            public object Load(IFileAccessViaDataPointer fileAccess)
            {
                // The count read first sizes the array, so exactly Length * 4 bytes are copied
                // into it.
                var data = new float[fileAccess.ReadInt()];
                var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                fileAccess.ReadFromFileWriteToDataPointer(handle.AddrOfPinnedObject(), data.Length * 4L);
                handle.Free();
                return new Pixels { Data = data };
            }

            public Type GetObjectType() => typeof(Pixels);
            public Guid GetUniqueTypeSaverIdentifier() => new Guid("0C8A8C61-4D0E-4B8E-9A54-2B8C3F1D2E01");
        }

        [Fact]
        public void SavedTreeLoadsBackEqual()
        {
            // Every type in the saved graph is registered with the factory except Pixels, which is
            // instead passed to ObjectToTree in the type list and paired with PixelsSaver in the
            // BinaryLoadSaver.
            var factory = new TypeFactory();
            factory.RegisterType<BinaryTestProject>();
            factory.RegisterType<TestSettings>();
            factory.RegisterType<DoubleRangeConfig>();
            factory.RegisterType<HQIKind>();
            // One instance is used both as Range and as Ranges[0], so the test can check with
            // Assert.Same that loading restores a single shared object and not two copies.
            var shared = new DoubleRangeConfig(1.5, 2.5);
            var project = new BinaryTestProject
            {
                Settings = new TestSettings { Name = "Sample", Count = 3, Values = new List<double> { 0.25, -1e10 }, Kind = HQIKind.LeastSquares, Range = shared, Ranges = new List<DoubleRangeConfig> { shared, null } },
                Image = new Pixels { Data = new float[] { 1, 2, 3 } }
            };
            var saver = new BinaryLoadSaver(new List<IBinaryCustomTypeSaver> { new PixelsSaver() });

            var stream = new MemoryStream();
            saver.Save(PersistenceObjectToTree.ObjectToTree(project, factory, new List<Type> { typeof(Pixels) }), stream);
            // Rewinds the stream before reading it. IsOldVersion is called before Load on the same
            // stream, so the test relies on the check leaving the stream readable for Load.
            stream.Position = 0;
            Assert.False(BinaryLoadSaverVersion.IsOldVersion(stream));
            var loaded = (BinaryTestProject)PersistenceTreeToObject.TreeToObject(saver.Load(stream), factory);

            Assert.Equal("Sample", loaded.Settings.Name);
            // The list holds a fraction and a large negative value, and both must come back
            // exactly.
            Assert.Equal(new List<double> { 0.25, -1e10 }, loaded.Settings.Values);
            Assert.Equal(HQIKind.LeastSquares, loaded.Settings.Kind);
            Assert.Equal(2.5, loaded.Settings.Range.Max);
            Assert.Same(loaded.Settings.Range, loaded.Settings.Ranges[0]);
            Assert.Null(loaded.Settings.Ranges[1]);
            Assert.Equal(new float[] { 1, 2, 3 }, loaded.Image.Data);

            // Cutting the last 5 bytes off a valid save must make Load throw
            // PersistenceLoadException.
            var saved = stream.ToArray();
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
            // The old-version loader reads the same stream right after IsOldVersion, and here it
            // must throw PersistenceLoadException.
            Assert.Throws<PersistenceLoadException>(() => new BinaryLoadSaver_OldVersion1_UsedByParticleScout_V52().Load(stream));
        }
    }
}
