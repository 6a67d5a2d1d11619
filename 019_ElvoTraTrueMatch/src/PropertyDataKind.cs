/*
 * Lists three choices for showing properties: don't show, show all, or only custom. Each value
 * carries a save identifier and a description. None is marked FirstVersion = 2, under the enum's
 * Version = 2.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    [ElvoTraSave("CBD5DA7B-9979-438F-8C25-D3C9F4EB75DB", Version = 2)]
    public enum PropertyDataKind
    {
        [ElvoTraSave("075E82E0-CB19-4A2F-8FC4-3DC8CAF5CDDE", FirstVersion = 2)]
        [ElvoTraDescription("Don't show")]
        None,
        [ElvoTraSave("CF63948A-0D11-45BE-ACC5-3DA92A4FDDCE")]
        [ElvoTraDescription("Show All")]
        All,
        [ElvoTraSave("8DAA6B39-A6DD-4ABC-81B5-E2067E726458")]
        [ElvoTraDescription("Only Custom")]
        Custom
    }
}
