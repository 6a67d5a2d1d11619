/*
 * Search set captioned with the fixed text "(Current Selection)", filtering like any
 * SearchSetChangerBase.
 */
namespace ElvoTra.TrueMatch
{    public class SearchSetCurrentSelection : SearchSetChangerBase
    {
        public const string CurrentSelectionCaption = "(Current Selection)";
        public SearchSetCurrentSelection() : base(CurrentSelectionCaption) { }
    }
}
