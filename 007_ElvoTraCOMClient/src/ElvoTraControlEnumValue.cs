/*
 * Pairs an enum index with its name as the server reports them; the properties can be set only in
 * the constructor.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.COM.Client
{
    [ExcludeFromCodeCoverage]
    public struct ElvoTraControlEnumValue
    {
        public int Index { get; private set; }
        public string Name { get; private set; }

        public ElvoTraControlEnumValue(int aIndex, string aName)
        {
            Index = aIndex;
            Name = aName;
        }
    }
}
