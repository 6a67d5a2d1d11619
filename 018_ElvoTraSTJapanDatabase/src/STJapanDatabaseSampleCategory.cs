/*
 * Adds the ST Japan 64-bit library bitmask to the base SampleCategory; the constructor sets it
 * once, along with the category Guid and description.
 */
using System;
using System.Runtime.InteropServices;

namespace ElvoTra.STJapanDatabase
{
    public class STJapanDatabaseSampleCategory : ElvoTra.TrueMatch.SampleCategory
    {
        public readonly ulong STJapanBitmask;
        public STJapanDatabaseSampleCategory(ulong aSTJapanBitmask, Guid aCategoryId, string aDescription) : base(aCategoryId, aDescription)
        {
            STJapanBitmask = aSTJapanBitmask;
        }
    }
}
