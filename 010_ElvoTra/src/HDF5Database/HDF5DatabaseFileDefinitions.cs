/*
 * Holds the names and formats shared by the HDF5 database layout: fixed group, attribute and
 * object names, builders that compose object paths, and the text encoding of custom properties.
 * Paths nest from the samples group, so sample "S1" with spectrum "X" gives
 * "/Samples/S1/Spectra/X". A property is written as one string "<k:key><t:type><v:value>" and
 * split back with a regular expression. The validators reject text that contains the separators.
 */
using System;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.HDF5Database
{
    [ExcludeFromCodeCoverage]
    static class HDF5DatabaseFileDefinitions
    {
        public static readonly String DatabaseStructureAttribute = "STRUCTURE";
        public static readonly String DatabaseVersionAttribute = "VERSION";
        public static readonly String DatabaseStructureValue = "ELVOTRA SPECTRAL DATABASE";
        public static readonly String DBInfoIdAttribute = "ID";
        public static readonly String DBInfoNameAttribute = "NAME";
        public static readonly float DatabaseVersionValue = 1.0F;

        public static readonly String DBInfoGroupName = "/DataBaseInfo";
        public static readonly String SamplesGroupName = "/Samples";
        public static readonly String SpectraGroupName = "Spectra";

        public static readonly String SampleNameAttribute = "NAME";
        public static readonly String SampleCategoryAttribute = "CATEGORY";

        public static readonly String SamplePropertiesObjectName = "CustomProperties";

        /// <summary>
        /// For sample id "S1" this gives "/Samples/S1".
        /// </summary>
        public static string GetSampleGroupPathName(String aSampleId)
        { return String.Format("{0}/{1}", SamplesGroupName, aSampleId); }

        public static string GetSpectraGroupNameWithinSampleGroup(String aSampleId)
        { return String.Format("{0}/{1}", GetSampleGroupPathName(aSampleId), SpectraGroupName); }

        public static string GetSpectrumGroupNameWithinSpectraGroup(String aSampleId, String aSpectrumId)
        { return String.Format("{0}/{1}", GetSpectraGroupNameWithinSampleGroup(aSampleId), aSpectrumId); }

        /// <summary>
        /// For sample id "S1" this gives "/Samples/S1/CustomProperties", the path used for the
        /// custom properties dataset.
        /// </summary>
        public static string GetSamplePropertiesObjectNameWithinSampleGroup(String aSampleId)
        { return String.Format("{0}/{1}", GetSampleGroupPathName(aSampleId), SamplePropertiesObjectName); }

        public static readonly String SpectralDataObjectBaseName = "SpectralData";
        public static readonly String SpectralDataObject_ScaleObjectName = "Scale";

        public static readonly String SpectrumClassAttributeName = "CLASS";
        public static readonly String SpectrumClassAttributeValue = "SPECTRUM";

        public static readonly String SpectrumPurposeAttributeName = "PURPOSE";
        public static readonly String SpectrumSubClassAttributeName = "SUB_CLASS";
        public static readonly String ExcitationWavelengthAttributeName = "EXCITATION_WAVELENGTH";

        public static readonly String SpectrumScaleUnitsAtribute = "UNITS";
        public static readonly String SpectrumScaleUnitsValue = "relative Wavenumbers";
        public static readonly String SpectrumScaleSubClassAttribute = "SUB_CLASS";
        public static readonly String SpectrumScaleSubClassNThOrderPolynomAttributeValue = "NTH_ORDER_POLYNOM";
        public static readonly String SpectrumScaleSubClassLookupTableAttributeValue = "LUT";

        /// <summary>
        /// Throws on the first forbidden character it finds. A null string throws
        /// NullReferenceException.
        /// </summary>
        public static void ValidateDataObjectPurposeString(String aDataObjectPurposeString)
        {
            if (aDataObjectPurposeString.Contains("/")) throw new Exception("Purpose-String must not contain '/'");
            if (aDataObjectPurposeString.Contains(".")) throw new Exception("Purpose-String must not contain '.'");
            if (aDataObjectPurposeString.Contains("[")) throw new Exception("Purpose-String must not contain '['");
            if (aDataObjectPurposeString.Contains("]")) throw new Exception("Purpose-String must not contain ']'");
        }

        /// <summary>
        /// For example ("SpectralData", "raw") gives "SpectralData&lt;p:raw&gt;".
        /// </summary>
        public static string GetDataObjectWithPurposeName(String aDataObjectName, String aPurposeString)
        {
            return String.Format("{0}<p:{1}>", aDataObjectName, aPurposeString);
        }

        /// <summary>
        /// For example "SpectralData" gives "SpectralData[Scale]".
        /// </summary>
        public static string GetDataObject_ScaleObjectName(String aDataObjectName)
        {
            return String.Format("{0}[{1}]", aDataObjectName, SpectralDataObject_ScaleObjectName);
        }

        /// <summary>
        /// Key and type must be non-empty. The key may not contain "&gt;&lt;t:", the type may not
        /// contain "&gt;&lt;t:" or "&gt;&lt;v:", and the value may not contain "&gt;&lt;v:". The
        /// value is not null-checked.
        /// </summary>
        public static void ValidatePropertyString(String Key, String Type, String Value)
        {
            if(String.IsNullOrEmpty(Key)) throw new Exception("Properties-Key must not be empty");
            if(String.IsNullOrEmpty(Type)) throw new Exception("Type-Name must not be empty");
            if (Key.Contains("><t:")) throw new Exception("Properties-Key must not contain '><t:'");
            if(Type.Contains("><t:") || Type.Contains("><v:")) 
                throw new Exception("Type-Name must not contain '><t:' or '><v:'");
            if(Value.Contains("><v:")) throw new Exception("Value must not contain '><v:'");
        }

        /// <summary>
        /// For example ("a", "System.Int32", "5") gives
        /// "&lt;k:a&gt;&lt;t:System.Int32&gt;&lt;v:5&gt;".
        /// </summary>
        public static string GetPropertyString(String Key, String Type, String Value)
        {
            return String.Format("<k:{0}><t:{1}><v:{2}>", Key, Type, Value);
        }

        /// <summary>
        /// Key and type need at least one character while the value may be empty. The anchors
        /// require the whole string to match.
        /// </summary>
        private static readonly Regex PropertyRegex =
            new Regex(@"^<k:(?<key>.+)><t:(?<type>.+)><v:(?<value>.*)>$", RegexOptions.Compiled);

        /// <summary>
        /// Splits "&lt;k:a&gt;&lt;t:System.Int32&gt;&lt;v:5&gt;" into key "a", type "System.Int32"
        /// and value "5". Text that does not match throws with the text in the message.
        /// </summary>
        public static void GetPropertyKeyTypeValueFromString(
            String aPropertyString, out String Key, out String Type, out String Value)
        {
            var anRE = PropertyRegex.Match(aPropertyString);
            if (!anRE.Success)
            {
                throw new Exception(String.Format("String is not an expected Property-String: {0}", aPropertyString));
            }
            Key = anRE.Groups["key"].Value;
            Type = anRE.Groups["type"].Value;
            Value = anRE.Groups["value"].Value;
        }
    }
}
