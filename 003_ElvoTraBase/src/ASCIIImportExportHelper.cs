using System.Globalization;

namespace ElvoTra.Base
{
    public static class ASCIIImportExportHelper
    {
        /// <summary>
        /// Numbers in exported and imported text files always use "." as decimal separator.
        /// </summary>
        public static readonly CultureInfo ImportExportASCIINumberFormat = CultureInfo.InvariantCulture;
    }
}
