using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ElvoTra.Base.Persistence.PersistenceBinary
{
    /// <summary>
    /// Loads persistence trees of the first binary format: the tree serialised with the .NET
    /// BinaryFormatter. Types the formatter can not handle (e.g. images) are read by the
    /// serialisation surrogates added before loading.
    /// </summary>
    public class BinaryLoadSaver_OldVersion1_UsedByParticleScout_V52
    {
        private readonly SurrogateSelector surrogateSelector = new SurrogateSelector();

        public void AddSerializationSurrogate(ISerializationSurrogate aSurrogate, Type aType)
        {
            surrogateSelector.AddSurrogate(aType, new StreamingContext(StreamingContextStates.All), aSurrogate);
        }

        public SaveClassDescription Load(Stream aStream)
        {
            var formatter = new BinaryFormatter(surrogateSelector, new StreamingContext(StreamingContextStates.All));
            try
            {
                return (SaveClassDescription)formatter.Deserialize(aStream);
            }
            catch (Exception ex) when (ex is SerializationException || ex is InvalidCastException)
            {
                throw new PersistenceLoadException("Could not load file of binary format version 1", ex);
            }
        }
    }
}
