/*
 * Holds one fixed build date, parsed once by the license date parser.
 */
using System;

namespace ElvoTra.Base.Licensing
{
    internal static class ElvoTraLicenseBuildDate
    {
        public static DateTime Date { get; } = LicenseEntryHelper.ElvoTraDateStringToDateTime( "01.11.2023" );
    }
}
