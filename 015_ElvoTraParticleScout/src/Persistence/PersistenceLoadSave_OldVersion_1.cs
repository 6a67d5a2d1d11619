/*
 * Loads projects written in the first binary format. The old-format BinaryLoadSaver gets a
 * serialization surrogate for Mat. Its tree is converted through ParticleProjectTable into project
 * data as in the current format, and images come back from encoded image bytes instead of raw
 * pixels.
 */
using ElvoTra.ParticleScout.Data;
using Mat = OpenCvSharp.Mat;
using ElvoTra.Base.Persistence.PersistenceBinary;
using System.IO;
using OpenCvSharp;
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.Persistence
{    public class PersistenceLoadSave_OldVersion_1
    {
        public static readonly string ParticleScoutFileExtensionWithoutPoint = "witscout";

        private readonly BinaryLoadSaver_OldVersion1_UsedByParticleScout_V52 saveLoadStragegy;

        public PersistenceLoadSave_OldVersion_1()
        {
            saveLoadStragegy = new BinaryLoadSaver_OldVersion1_UsedByParticleScout_V52();
            // The ".bmp" string is passed to Mat.ToBytes as the encoding extension when writing.
            // It is not used when reading.
            saveLoadStragegy.AddSerializationSurrogate(new SerializerMat_OldVersion1(".bmp"), typeof(Mat));
        }

        public IProjectData LoadProject(FileStream aStream)
        {
            var savedPartcileProject = saveLoadStragegy.Load(aStream);
            var particleProject = (Classes.ParticleProjectTable) PersistenceTreeToObject.TreeToObject(savedPartcileProject, TypeFactory.Instance);
            return particleProject.GetProjectData();
        }
    }

    public class SerializerMat_OldVersion1 : System.Runtime.Serialization.ISerializationSurrogate
    {
        private readonly string compression;

        public SerializerMat_OldVersion1(string aCompression)
        {
            this.compression = aCompression;
        }

        public void GetObjectData(object obj, System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // The Mat is encoded as an image file in memory and stored under the key "Mat", which
            // SetObjectData reads back.
            var data = ((Mat)obj).ToBytes(compression);
            info.AddValue("Mat", data);
        }

        public object SetObjectData(object obj, System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context, System.Runtime.Serialization.ISurrogateSelector selector)
        {
            var data = (byte[])info.GetValue("Mat", typeof(byte[]));
            // ImreadModes.Unchanged keeps the channel count and depth stored in the encoded image
            // instead of converting to a default color format.
            return Mat.FromImageData(data, ImreadModes.Unchanged);
        }
    }
}
