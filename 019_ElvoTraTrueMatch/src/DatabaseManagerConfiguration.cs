/*
 * Holds the persisted database manager settings and upgrades older saved layouts on load. Fields
 * are keyed by fixed GUIDs through ElvoTraSave, with a class version and, where given, a
 * FirstVersion per field. LoadCompatible rebuilds DatabaseSelectionConfiguration for stored
 * versions 2 and 3. It reads the old search-set properties by key and name and converts each
 * through convertOldToNew, which uses fillWithSelection to copy the database and category IDs.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.TrueMatch.Search.DatabaseSelection;

namespace ElvoTra.TrueMatch
{
  [ElvoTraSave("B4600A0B-E598-439C-89B9-EC4D3D9885EE", Version = 5)]
  public class DatabaseManagerConfiguration : ILoadCompatible
  {
#pragma warning disable 618
    [ElvoTraSave("A7023D31-A44D-40EF-B6B4-1F04FF659780", FirstVersion = 3)]
    public bool ShowSTJapan = true;

    [ElvoTraSave("EF890C63-C112-4AC1-A6AC-687BABBF1007", FirstVersion = 3)]
    public bool ShowElvoTraDemo = true;

    [ElvoTraSave("CA42E1BB-843E-4982-8249-630E8BC589A2", FirstVersion = 5)]
    public bool FastDongleSearch = true;

    public const string STJapanInitStringDefault = "CR;MCC:intern-1S";

    [ElvoTraSave("C9D5784B-7CCB-4E20-97ED-0B6B5103330B", FirstVersion = 5)]
    public string STJapanInitString = STJapanInitStringDefault;
#pragma warning restore 618

    [ElvoTraSave("0811DDDB-65F6-47EC-8FDA-E96D37AAEABD", FirstVersion = 4)]
    public DatabaseSelectionConfiguration DatabaseSelectionConfiguration = new DatabaseSelectionConfiguration();

    public void LoadCompatible(LoadCompatibleContent description)
    {
      var version = description.GetVersion<DatabaseManagerConfiguration>();
      // Only versions 2 and 3 are converted; version 1 and version 4 onward keep the fields as
      // loaded.
      if (version > 1 && version < 4)
      {
        var oldSearchSets = description.GetPropertyObject<List<object>>("1BF15026-FD08-4CE1-BFB9-58AF788B0B02", "UserDefinedSearchSets")?.Cast<SearchSetConfigurationForCompatibleLoad>().ToList();;
        var oldMainSearchSet = description.GetPropertyObject<SearchSetConfigurationForCompatibleLoad>("C1C2B322-BC10-4DC1-BAD6-867EA8941DED", "SelectedSearchSetMain");
        var oldSecondSearchSet = description.GetPropertyObject<SearchSetConfigurationForCompatibleLoad>("CF17539E-0E77-4E01-9811-FBD491A696BC", "SelectedSearchSetSecond");
        var oldThirdSearchSet = description.GetPropertyObject<SearchSetConfigurationForCompatibleLoad>("2F180F75-F516-4AE5-9110-D97FDDE04FDE", "SelectedSearchSetThird");

        var userDefinedSearchSets = new List<SearchSetConfigurationUserDefined>();
        // A missing old list leaves the user-defined list empty.
        if (oldSearchSets != null)
        {
          // Only results that are user-defined sets are kept, so an old entry with UseAll,
          // UseSelection or no caption is dropped from this list.
          userDefinedSearchSets = oldSearchSets.Select(x => convertOldToNew(x)).Where(x => x is SearchSetConfigurationUserDefined).Cast<SearchSetConfigurationUserDefined>().ToList();
        }

        DatabaseSelectionConfiguration = new DatabaseSelectionConfiguration();
        DatabaseSelectionConfiguration.UserDefinedSearchSets = userDefinedSearchSets;
        // A missing old selection becomes a search over all databases, through the null branch of
        // convertOldToNew.
        DatabaseSelectionConfiguration.SelectedSearchSetMain = convertOldToNew(oldMainSearchSet);
        DatabaseSelectionConfiguration.SelectedSearchSetSecond = convertOldToNew(oldSecondSearchSet);
        DatabaseSelectionConfiguration.SelectedSearchSetThird = convertOldToNew(oldThirdSearchSet);
      }
    }

    private static SearchSetConfigurationBase convertOldToNew(SearchSetConfigurationForCompatibleLoad aOldOrNull)
    {
      // Checks run in this order: null or UseAll gives the all-databases set; UseSelection or a
      // null caption gives a current-selection set; anything else gives a user-defined set with
      // the caption. Example: caption "Metals" with both flags false yields a user-defined set
      // named "Metals".
      if (aOldOrNull == null)
        return new SearchSetConfigurationAll();

      if (aOldOrNull.UseAll)
        return new SearchSetConfigurationAll();

      if (aOldOrNull.UseSelection || aOldOrNull.CaptionOrNull == null)
      {
        var selectedSearchSet = new SearchSetConfigurationCurrentSelection();
        fillWithSelection(aOldOrNull, selectedSearchSet);
        return selectedSearchSet;
      }

      var result = new SearchSetConfigurationUserDefined();
      result.Caption = aOldOrNull.CaptionOrNull;
      fillWithSelection(aOldOrNull, result);

      return result;
    }

    private static void fillWithSelection(SearchSetConfigurationForCompatibleLoad aOldOrNull, SearchSetConfigurationSelectionBase aCurrentSelection)
    {
      // The old format stores one category list for all databases, so each database entry gets the
      // whole list and is enabled for search. Two databases and three categories give two entries
      // with three categories each.
      foreach (var databaseID in aOldOrNull.UsedDatabaseList)
      {
        var newSearchSetDatabaseEntryConfig = new SearchSetDatabaseEntryConfig { DatabaseID = databaseID, UseForSearch = true};
        newSearchSetDatabaseEntryConfig.UsedCategoryList.AddRange(aOldOrNull.UsedCategoryList);

        aCurrentSelection.SearchSetDatabaseConfigs.Add(newSearchSetDatabaseEntryConfig);
      }
    }
  }
}
