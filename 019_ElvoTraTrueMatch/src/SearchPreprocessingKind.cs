using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// The ElvoTraSave GUIDs identify the persisted values, so existing GUIDs must not change.
    /// </summary>
    [ElvoTraSave("F77F366B-3F32-453B-91BD-AFA07294DF78")]
    public enum SearchPreprocessingKind
    {
        [ElvoTraDescription("No Preprocessing"), ElvoTraSave("6311F034-72D0-45CB-99BA-30581AFD751D")]
        None,
        [ElvoTraDescription("Use Derivative"), ElvoTraSave("2DEAFBB1-FDF9-4B19-A5B2-E6499B8DE6E9")]
        Derivation,
        [ElvoTraDescription("Shape Background Subtraction"), ElvoTraSave("27C1824C-22A3-425F-8F36-7588983D041C")]
        ShapeSubBG
    }
}
