using System;

namespace ElvoTra.Base.Persistence
{
    /// <summary>
    /// The save GUID and version of a class, used for the base classes of a saved object.
    /// </summary>
    [Serializable]
    public class GuidAndVersion
    {
        public GuidAndVersion(Guid aGuid, uint aVersion)
        {
            Guid = aGuid;
            Version = aVersion;
        }

        public Guid Guid { get; }
        public uint Version { get; }

        public override string ToString() => Guid + " - Version " + Version;
    }
}
