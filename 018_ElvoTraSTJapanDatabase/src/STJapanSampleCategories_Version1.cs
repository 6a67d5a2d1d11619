/*
 * Supplies the fixed table of sample categories for this database layout. Each category has a
 * single-bit flag, a constant GUID and a display name. The flags run through every bit from 0x1 up
 * to 0x200000000000000, one bit per category with no gaps, 58 entries in all. This lets a ulong
 * bitmask mark membership in any combination of them. The six highest bits of a ulong belong to no
 * category, so setting them selects nothing more.
 */
namespace ElvoTra.STJapanDatabase
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// The class has no state: its only member builds the same table on every call, and it is
    /// excluded from code-coverage measurement. Because every flag is a distinct power of two,
    /// ORing flags together never loses information. For example, 0x2 | 0x4 = 0x6 selects exactly
    /// "Aldehydes, Ketones, Lactones" and "Alcohols, Phenols", and masking 0x6 with any single flag
    /// recovers whether that category is included. Keep new entries to unused single bits, or two
    /// categories would share a flag and become indistinguishable.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class STJapanSampleCategories_Version1
    {
        /// <summary>
        /// Returns a newly built list on each call, so a caller may add, remove or reorder entries
        /// without affecting any other caller. Entries appear in ascending flag order, starting
        /// with "Raman Demo" at bit 0 and ending at bit 57. A flag's position in this list equals
        /// its bit index, because no bit is skipped. For example, the entry at index 32 has flag
        /// 0x100000000, which is 1 shifted left by 32 and is the first flag beyond 32 bits.
        /// </summary>
        public static ICollection<STJapanDatabaseSampleCategory> AllSTJapanSampleCategories()
        {
            // Every literal carries the L suffix, so each is a long. Flags from 0x100000000 upward
            // are above 32 bits and could not be written as int literals. Even the largest flag,
            // 0x200000000000000, stays far below long.MaxValue, so all of them are positive. Names
            // marked "(unused)" keep their bits reserved in the sequence. Display names may be any
            // text, including catalogue-style codes, because only the flag and the GUID identify a
            // category.
            return new List<STJapanDatabaseSampleCategory>
            {
                // default category is always there (and does not have to be specified in bitmask)
                new STJapanDatabaseSampleCategory(0x1L, new Guid("{81053493-30AC-415D-AE44-6E1027721FF1}"), "Raman Demo"),

                new STJapanDatabaseSampleCategory(0x2L, new Guid("{E0BE3A33-AD45-4E6C-8438-C245F0DEC490}"), "Aldehydes, Ketones, Lactones"),
                new STJapanDatabaseSampleCategory(0x4L, new Guid("{E3B3138B-5AA8-4D33-A999-1E9DA3B8DD1B}"), "Alcohols, Phenols"),
                new STJapanDatabaseSampleCategory(0x8L, new Guid("{CFF53035-A1F7-4895-A688-CA2738BA71B0}"), "Organometallics, Silicon Compounds"),
                new STJapanDatabaseSampleCategory(0x10L, new Guid("{C2B98A85-EF1D-464C-8F80-2653D720420C}"), "Biochemicals"),
                new STJapanDatabaseSampleCategory(0x20L, new Guid("{B19322C6-6F67-4B73-8AE9-B853DCF1C885}"), "Coatings"),
                new STJapanDatabaseSampleCategory(0x40L, new Guid("{22FD5A7B-C2E1-41B0-A110-3CEFCB12EE5C}"), "Flavors, Fragrances, Cosmetic Ingredients"),
                new STJapanDatabaseSampleCategory(0x80L, new Guid("{AF5C865A-FA7B-465F-89B8-5EECF373FF32}"), "Dyes, Pigments, Stains"),
                new STJapanDatabaseSampleCategory(0x100L, new Guid("{B9DBD5E3-87D7-48DC-8AC7-F11A84238A53}"), "Environmental Pollutants"),
                new STJapanDatabaseSampleCategory(0x200L, new Guid("{88C6E1F0-7644-475D-BF9C-959C3A52D73B}"), "Esters, Lactones, Anhydrides, Carboxylic Acids"),
                new STJapanDatabaseSampleCategory(0x400L, new Guid("{93B410F2-867E-45A8-A9A2-EBEFA7B71653}"), "Essential Oils"),
                new STJapanDatabaseSampleCategory(0x800L, new Guid("{424B0A9E-2DA2-405F-A71E-BB826177F9C0}"), "European Pharmacopeia"),
                new STJapanDatabaseSampleCategory(0x1000L, new Guid("{FD560D3E-BB9F-4519-8E02-5C96B1ECBC71}"), "Excipients"),
                new STJapanDatabaseSampleCategory(0x2000L, new Guid("{40D5037F-884C-412E-BDB0-67E5C081A7D0}"), "Explosives (unused)"),
                new STJapanDatabaseSampleCategory(0x4000L, new Guid("{41D7ED17-C632-45BF-8908-7D520E03996B}"), "Food, Additives, Packaging"),
                new STJapanDatabaseSampleCategory(0x8000L, new Guid("{C93A5347-76B5-4F96-80BD-A48D54054154}"), "Forensic"),
                new STJapanDatabaseSampleCategory(0x10000L, new Guid("{0D6D7332-6DE2-4662-9D5A-D086B4D97279}"), "Hazardous Chemicals"),
                new STJapanDatabaseSampleCategory(0x20000L, new Guid("{5D45F65F-66B2-421F-9600-BB740733024D}"), "Gemstones Raman and Luminescence"),
                new STJapanDatabaseSampleCategory(0x40000L, new Guid("{D1BD9463-7990-414A-87FA-023EA837EAA0}"), "High Production Chemicals"),
                new STJapanDatabaseSampleCategory(0x80000L, new Guid("{6DDCEA30-0FEE-46B3-AEEC-8F3FFB8B04EA}"), "Toxic Chemicals"),
                new STJapanDatabaseSampleCategory(0x100000L, new Guid("{E8614B44-C933-4366-B426-87875016FA6C}"), "Hydrocarbons"),
                new STJapanDatabaseSampleCategory(0x200000L, new Guid("{75F5C09C-6250-447A-A15E-88B002177D08}"), "Inorganics Full Range"),
                new STJapanDatabaseSampleCategory(0x400000L, new Guid("{6D084714-DA13-48D7-878F-0999DAC158DD}"), "Inorganics Partial Range"),
                new STJapanDatabaseSampleCategory(0x800000L, new Guid("{0A19417B-D20F-4FC2-9808-1F4C3396648A}"), "Lubricants (unused)"),
                new STJapanDatabaseSampleCategory(0x1000000L, new Guid("{B8309F30-FB61-4A64-A0CF-D6D5A5C6CDCE}"), "Minerals Full Range"),
                new STJapanDatabaseSampleCategory(0x2000000L, new Guid("{519ED3A4-33E6-4011-83BA-EA9573A1AD0C}"), "Minerals Partial Range"),
                new STJapanDatabaseSampleCategory(0x4000000L, new Guid("{112D5069-DEA1-4AFD-A08A-03289F6BA333}"), "Orphan"),
                new STJapanDatabaseSampleCategory(0x8000000L, new Guid("{A37406AD-0FB4-4D10-AB4A-09FF42F56531}"), "Paints"),
                new STJapanDatabaseSampleCategory(0x10000000L, new Guid("{A0E9F893-D840-4A20-AB20-BBD1AC0A50A4}"), "Pesticides"),
                new STJapanDatabaseSampleCategory(0x20000000L, new Guid("{446802DB-5B27-4D13-8A6E-C1FED11FAD51}"), "Petrochemicals"),
                new STJapanDatabaseSampleCategory(0x40000000L, new Guid("{95B0D10E-1B3A-48C7-8D77-CA40E01FC9D0}"), "Contaminants"),
                new STJapanDatabaseSampleCategory(0x80000000L, new Guid("{A9DC68EC-715D-470F-BE9E-A7D2439BDCE9}"), "Pharmaceuticals, Drugs, Antibiotics"),
                new STJapanDatabaseSampleCategory(0x100000000L, new Guid("{36016D8F-4FA8-4546-A256-33E2E9E9AE2A}"), "Illicit Drugs, NPS and Controlled Substances Vol. 2"),
                new STJapanDatabaseSampleCategory(0x200000000L, new Guid("{9901A674-863C-4711-8CD9-B45BA3A348AC}"), "Defined Polymers, Polymer Additive"),
                new STJapanDatabaseSampleCategory(0x400000000L, new Guid("{A00F6C37-CCF7-42C7-9641-940ABB00696C}"), "Commercial Polymers, Polymer Additives"),
                new STJapanDatabaseSampleCategory(0x800000000L, new Guid("{5F33C6B9-723F-443E-AA20-FF2C8A4B5130}"), "Selected Organic"),
                new STJapanDatabaseSampleCategory(0x1000000000L, new Guid("{453D7D38-ECE7-4FDF-B070-93C779D96AB5}"), "Semiconductor Chemicals"),
                new STJapanDatabaseSampleCategory(0x2000000000L, new Guid("{8814797F-224B-4DF5-ABB2-25DD7C23803E}"), "Solvents"),
                new STJapanDatabaseSampleCategory(0x4000000000L, new Guid("{7F52646A-426A-4735-AFE2-D5028BEE9C68}"), "Sulphur, Phosphorous Chemicals"),
                new STJapanDatabaseSampleCategory(0x8000000000L, new Guid("{EA3E7F36-DFEB-4035-9472-4E099146C62A}"), "White Powders"),
                new STJapanDatabaseSampleCategory(0x10000000000L, new Guid("{4AC9A199-E5F9-4F66-B563-7F97EAE85ED9}"), "Microplastics, Related Compounds"),
                new STJapanDatabaseSampleCategory(0x20000000000L, new Guid("{A6AFC342-C2A2-44F3-BBFA-C0379D990580}"), "Pharmaceutical Tablets"),
                new STJapanDatabaseSampleCategory(0x40000000000L, new Guid("{0B151FF2-6CD4-4F90-9DE6-EECC301000C7}"), "Commercial Pharmaceuticals"),
                new STJapanDatabaseSampleCategory(0x80000000000L, new Guid("{B5F0DCA6-EEB9-4FEC-8F63-BDB1EFB6D4C1}"), "10001-1-61, 100002-1-61"),
                new STJapanDatabaseSampleCategory(0x100000000000L, new Guid("{DA61A44B-B6F8-419C-99D5-9FEB888AE777}"), "20001-61_ICHEM-ATR"),
                new STJapanDatabaseSampleCategory(0x200000000000L, new Guid("{A2B51D33-360E-47C0-98B0-EC2BEC78C1D8}"), "30001-1-61, 30001-2-61, 30001-3-61"),
                new STJapanDatabaseSampleCategory(0x400000000000L, new Guid("{64142A7E-5EFE-4313-9644-91283882530C}"), "x0030-2-61 Restricted"),
                new STJapanDatabaseSampleCategory(0x800000000000L, new Guid("{2D2BF480-BEF1-4413-BD32-48740D467B78}"), "Uncategorized"),
                new STJapanDatabaseSampleCategory(0x1000000000000L, new Guid("{380825C2-23C4-4203-8186-BCEEEBCC7F6B}"), "Fibers (unused)"),
                new STJapanDatabaseSampleCategory(0x2000000000000L, new Guid("{D6B1728C-22E6-4E92-A88C-E68DD30FC808}"), "Fuji (unused)"),
                new STJapanDatabaseSampleCategory(0x4000000000000L, new Guid("{1EBFA88A-3247-4E00-9D8D-233E81A4E656}"), "Takayama"),
                new STJapanDatabaseSampleCategory(0x8000000000000L, new Guid("{6EC6C8F5-3C49-4CB3-8F2D-D7F3C5335DD7}"), "50001 -1-61; 50001-12-61"),
                new STJapanDatabaseSampleCategory(0x10000000000000L, new Guid("{EBED75CF-7B28-401E-884F-3E68D78BA029}"), "Liquid Film"),
                new STJapanDatabaseSampleCategory(0x20000000000000L, new Guid("{1986FEAB-DE70-4FF5-BF9C-1EB640DFD365}"), "50001 -31-61; 50001-32-61"),
                new STJapanDatabaseSampleCategory(0x40000000000000L, new Guid("{78CCB733-A120-4E6E-8A72-6A6ED3643AD3}"), "Paper and Printing Materials"),
                new STJapanDatabaseSampleCategory(0x80000000000000L, new Guid("{99CA3D18-490A-4FDC-8ADA-D6596F0C739D}"), "Illicit Drugs, NPS and Controlled Substances Vol. 1"),
                new STJapanDatabaseSampleCategory(0x100000000000000L, new Guid("{8DC8838D-1FF8-46AC-B157-74119F0EBB1D}"), "60806-62_special1-Starter"),
                new STJapanDatabaseSampleCategory(0x200000000000000L, new Guid("{4F1E2CD9-554B-446C-8CD2-7FEE05068C9A}"), "REACH and PFAS"),
            };
        }
    }
}
