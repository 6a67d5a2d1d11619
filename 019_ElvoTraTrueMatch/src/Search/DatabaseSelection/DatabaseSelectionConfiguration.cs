/*
 * Data types for the saved database-selection state. There are three selected-search-set slots and
 * a list of user-defined sets, and each set holds per-database entries. Each slot starts as a
 * current-selection configuration with no entries. The "all" variant carries no data, while both
 * selection variants inherit an entry list and the user-defined variant adds a caption. Every type
 * and field carries its own ElvoTraSave GUID.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    [ElvoTraSave("A665F2B0-9924-4F3D-AAA6-D0FE372DE634")]
    public class DatabaseSelectionConfiguration
    {
        [ElvoTraSave("542CCFC4-8B26-4C08-914D-822AD661403F")]
        public List<SearchSetConfigurationUserDefined> UserDefinedSearchSets = new List<ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetConfigurationUserDefined>();

        [ElvoTraSave("1C945340-170D-40B4-88E0-B8673E533E5F")]
        public SearchSetConfigurationBase SelectedSearchSetMain = new SearchSetConfigurationCurrentSelection();

        [ElvoTraSave("E1C1F919-2C7D-4502-8F09-BC13F46D5A86")]
        public SearchSetConfigurationBase SelectedSearchSetSecond = new SearchSetConfigurationCurrentSelection();

        [ElvoTraSave("9A0BD07C-DA98-49CD-8059-ACA918530020")]
        public SearchSetConfigurationBase SelectedSearchSetThird = new SearchSetConfigurationCurrentSelection();
    }
    
    [ElvoTraSave("7E76ABAD-B01A-492F-891B-CBE1E1F0B2E5")]
    public class SearchSetConfigurationSelectionBase : ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetConfigurationBase
    {
        [ElvoTraSave("94289960-EF52-4941-ACEC-6083833EBCFF")]
        public List<SearchSetDatabaseEntryConfig> SearchSetDatabaseConfigs = new List<ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetDatabaseEntryConfig>();
    }

    [ElvoTraSave("0C051144-953E-4A32-A0FF-AB9D3F23D5E0")]
    public class SearchSetConfigurationAll : ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetConfigurationBase
    {

    }

    [ElvoTraSave("E7599235-1D87-4D5F-BE67-28181B91238C")]
    public class SearchSetConfigurationCurrentSelection : ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetConfigurationSelectionBase
    {

    }

    [ElvoTraSave("322AF3E5-8FB7-433E-BA53-846A0E78DED4")]
    public class SearchSetConfigurationUserDefined : ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetConfigurationSelectionBase
    {
        [ElvoTraSave("6A553CED-FA11-4902-9A71-11A16855ACB8")]
        public string Caption = "";
    }

    [ElvoTraSave("D8B942FE-D6B3-4288-A532-25E182486ACC")]
    public abstract class SearchSetConfigurationBase
    {
        protected SearchSetConfigurationBase() { }
    }

    [ElvoTraSave("F410538B-D6B2-4FDB-817B-5B02BC7C1F73")]
    public class SearchSetDatabaseEntryConfig
    {
        [ElvoTraSave("E21D7928-FFA7-4421-AA57-4117C542CBC4")]
        public Guid DatabaseID = Guid.Empty;

        [ElvoTraSave("F3789A12-2C49-4F4A-A02A-BA9357401D6D")]
        public bool UseForSearch = true;

        [ElvoTraSave("6243350A-EEFE-4460-AF0D-DADC08FB6C75")]
        public List<string> IncludeNames = new List<string>();

        [ElvoTraSave("126A9FCF-6292-4664-A217-E7F146D1EBE9")]
        public List<string> ExcludeNames = new List<string>();

        [ElvoTraSave("BC3F534A-BBA8-4C3F-9F42-E5CD177A435A")]
        public List<Guid> UsedCategoryList = new List<Guid>();
    }
}
