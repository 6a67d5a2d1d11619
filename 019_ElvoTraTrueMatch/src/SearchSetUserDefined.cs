/*
 * Search set with a caller-chosen caption and inherited database filtering.
 */
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class SearchSetUserDefined : SearchSetChangerBase
    {
        public SearchSetUserDefined(string aCaption) : base(aCaption) { }
    }
}
