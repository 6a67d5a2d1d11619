/*
 * Holds the default search options as public fields whose initializers are the values a new
 * instance starts with. The class and every field carry an ElvoTraSave attribute with its own
 * GUID, and no two GUIDs here are the same; a field added here would follow the same pattern.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// The saved defaults of the search options (DatabaseSearchOptionsVM and
    /// PreProcessingOptionsVM load and save them).
    /// </summary>
    [ElvoTraSave("19A109B4-B222-46BF-A2C7-7B0B36D46EF2")]
    public class SearchOptionsConfiguration
    {
        /// <summary>
        /// With the stop default below, a new instance covers a region from 100 up to 4000.
        /// </summary>
        [ElvoTraSave("4F7564CC-00B9-4EA3-804C-38AF9C3BF8EE")]
        public double SearchRegionStart = 100;

        [ElvoTraSave("70421A17-587E-4009-B397-8004C1F8CBB6")]
        public double SearchRegionStop = 4000;

        [ElvoTraSave("5CADE7E7-7A8A-4FB3-BF48-C52DB4E1DFE1")]
        public float MinimumHQI = 0;

        [ElvoTraSave("BB197B2E-1057-47FC-80B5-7D78C32899C0")]
        public float MinimumOverlap = 0;

        [ElvoTraSave("24D5D068-743E-4D99-8D45-74C2F0F9030F")]
        public int NumberOfResults = 10;

        [ElvoTraSave("06242275-3601-4838-A57C-991FC54A39BF")]
        public SortSearchSpectraKind SortSearchSpectraKind = SortSearchSpectraKind.NoSort;

        /// <summary>
        /// Peaks is the default HQI kind; SearchResultVM.HQI notes that which direction counts as
        /// better depends on this kind.
        /// </summary>
        [ElvoTraSave("895FECD1-1DC8-4862-809F-B3EA329BC4DC")]
        public HQIKind SearchHQIKind = HQIKind.Peaks;

        [ElvoTraSave("62066B42-6D19-4E3C-99DD-FA0B0E9F0DFF")]
        public SearchPreprocessingKind SearchPreprocessingKind = SearchPreprocessingKind.ShapeSubBG;

        [ElvoTraSave("6AABB899-EE26-4F55-B7B9-B61339F82655")]
        public bool UseShiftCorrection = true;

        [ElvoTraSave("FD75BC91-5D5B-4592-89ED-1E4DB0EFA8D8")]
        public bool ShowResultNumbers = false;

        [ElvoTraSave("2ACC9905-AD72-4919-AEA8-D49D5BC48B0A")]
        public bool UseDisplayColumnOrder = false;

        [ElvoTraSave("DCB489FC-DB32-4F82-8E76-BC37B43976C0")]
        public bool OptimizeHQI = false;

        [ElvoTraSave("14E28C36-E9C5-4495-BB60-2343D6E8F52A")]
        public bool MultiComponentSubtractMode = false;

        [ElvoTraSave("D3FFEC4C-26DF-4632-ADD7-1DB7C54E618A")]
        public int BackgroundSubtractionShapeSize = 200;

        [ElvoTraSave("4CB102ED-4DD5-4729-8CE1-B94B14D2A09F")]
        public bool RemoveBackground = false;
    }
}
