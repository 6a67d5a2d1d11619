/*
 * Abstract target that passes its description and source infos unchanged to UpdaterTargetBase,
 * adding nothing else.
 */
namespace ElvoTra.Base.Persistence.VersionUpdater
{
    public abstract class UpdaterTargetSingleObject : UpdaterTargetBase
    {
        public UpdaterTargetSingleObject(string aDescription, params UpdaterSourceBase[] aSourceInfos)
            : base(aDescription, aSourceInfos)
        {
        }
    }
}
