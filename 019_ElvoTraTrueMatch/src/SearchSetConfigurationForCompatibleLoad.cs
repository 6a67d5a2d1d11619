/*
 * Describes the old stored search-set layout, which DatabaseManagerConfiguration reads only while
 * converting version 2 and 3 configurations. Fields carry fixed GUID keys, some with a
 * FirstVersion. Both ID lists start empty rather than null.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
  [ElvoTraSave("2464F762-72A9-4FEF-86DB-4E5F1C227938", Version = 5)]
  public class SearchSetConfigurationForCompatibleLoad
  {
    [ElvoTraSave("0C4D2A4C-250F-4980-BEC7-7163F9CF2665")] 
    public string CaptionOrNull;

    [ElvoTraSave("06EDE160-B20C-4B91-9EEB-35D798399C11", FirstVersion = 2)]
    public bool UseAll;

    [ElvoTraSave("65423AD9-14C6-4E45-93CD-5FFB47086D49", FirstVersion = 3)]
    public bool UseSelection;

    [ElvoTraSave("7D538C2D-5C12-48B2-83B1-6FA047219620")] 
    public List<Guid> UsedDatabaseList = new List<Guid>();

    [ElvoTraSave("D9D3CD40-7440-48BE-AB60-F8AE68C9F052")] 
    public List<Guid> UsedCategoryList = new List<Guid>();

    public override string ToString()
    {
      string aUsedDatabases = "";
      UsedDatabaseList.ForEach(x => aUsedDatabases += x.ToString() + ";");

      string aUsedCategories = "";
      UsedCategoryList.ForEach(x => aUsedCategories += x.ToString() + ";");
      // The result holds only the caption text.
      return "Caption = " + CaptionOrNull;
    }
  }
}
