/*
 * Defines which databases, categories and names a search covers, through three abstract membership
 * tests. Each set builds its SearchSetVM from its caption at construction. SearchSetAll is the
 * unrestricted variant: all three tests return true for any input.
 */
using System;

namespace ElvoTra.TrueMatch
{
    public abstract class SearchSet
    {
        public SearchSet(string aCaption)
        {
            Caption = aCaption;
            VM = new SearchSetVM(aCaption);
        }

        public SearchSetVM VM { get; }
        public string Caption { get; }

        public override string ToString() => Caption;

        public abstract bool ContainsDatabase(Guid aDatabaseID);
        public abstract bool ContainsCategory(Guid aDatabaseID, Guid aCategoryID);
        public abstract bool ContainsName(Guid aDatabaseID, string aName);
    }

    public class SearchSetAll : SearchSet
    {
        /// <summary>
        /// The caption is also what ToString returns, so this text is what lists of search sets
        /// display.
        /// </summary>
        public const string SearchSetAllCaption = "(All)";
        public SearchSetAll() : base(SearchSetAllCaption)
        {
        }

        public override bool ContainsDatabase(Guid aDatabaseID) => true;
        public override bool ContainsCategory(Guid aDatabaseID, Guid aCategoryID) => true;
        public override bool ContainsName(Guid aDatabaseID, string aName) => true;
    }
}
