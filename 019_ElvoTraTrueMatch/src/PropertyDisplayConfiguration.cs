using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Which sample properties a property display shows: all, none, or the ones its ConfigString
    /// lists (one line each, columns separated by ';').
    /// </summary>
    [ElvoTraSave("F37ECFD3-9C75-4A22-A51C-58D9783F123F")]
    public class PropertyDisplayConfiguration
    {
        [ElvoTraSave("D6F9EB33-6ACB-4777-9299-DD5286F81694")]
        public string ConfigString = "";

        [ElvoTraSave("71DE6602-670E-4525-A1E2-8183CA93F3C3")]
        public PropertyDataKind DisplayKind = PropertyDataKind.All;
    }
}
