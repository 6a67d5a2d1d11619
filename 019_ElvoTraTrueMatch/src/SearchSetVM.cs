/*
 * Holds a search set caption that is fixed at construction.
 */
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class SearchSetVM
    {
        public SearchSetVM(string aCaption)
        {
            Caption = aCaption;
        }

        public string Caption { get; }
    }
}
