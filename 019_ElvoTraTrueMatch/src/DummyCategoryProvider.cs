/*
 * Builds a fixed list of placeholder category entries and checks it for duplicate IDs before
 * returning it. Each call creates a fresh list, and every entry gets a new GUID. Names may repeat
 * freely, while IDs differ between entries and between calls.
 */
using ElvoTra.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.TrueMatch{internal class DummyCategoryProvider
{
  public static List<DatabaseCategoryEntryVM> LoadDummyCategories()
  {
    var result = getDummyCategories();

    // Only IDs are grouped, so repeated names such as "Tabletten" do not trip this check. Only the
    // first group of duplicates found is reported.
    var duplicates = result.GroupBy(x => x.ID)
      .Where(g => g.Count() > 1).FirstOrNull();
    if (duplicates != null)
    {
      string aString = "";
      // Each entry in that group adds its name and ID on its own line of the exception message;
      // two clashing entries give two lines.
      duplicates.ForEach(x => aString += x.CategoryName + " " + x.ID + "\n");
      throw new Exception("Duplicate ID in category List:\n\n" + aString);
    }

    return result;
  }

  private static List<DatabaseCategoryEntryVM> getDummyCategories()
  {
    return new List<DatabaseCategoryEntryVM>()
    {
      createDummySelectionVM("Benzole und weitere stoffe"),
      createDummySelectionVM("Polymere und so weiter"),
      createDummySelectionVM("Tabletten"),
      createDummySelectionVM("Lagerhalle 1"),
      createDummySelectionVM("Lagerhalle 7 und Lagerhalle 5"),
      createDummySelectionVM("Polymere"),
      createDummySelectionVM("Tabletten"),
      createDummySelectionVM("Lagerhalle 1"),
      createDummySelectionVM("Benzole"),
      createDummySelectionVM("Polymere"),
      createDummySelectionVM("Tabletten"),
      createDummySelectionVM("Lagerhalle 1"),
      createDummySelectionVM("Benzole"),
      createDummySelectionVM("Polymere"),
      createDummySelectionVM("Tabletten"),
      createDummySelectionVM("Lagerhalle 1"),
      createDummySelectionVM("Benzole"),
      createDummySelectionVM("Polymere und wieder weiteres"),
      createDummySelectionVM("Tabletten"),
      createDummySelectionVM("Lagerhalle 1"),
      createDummySelectionVM("Benzole"),
      createDummySelectionVM("Polymere"),
      createDummySelectionVM("Tabletten"),
      createDummySelectionVM("Lagerhalle 1"),
      createDummySelectionVM("Benzole"),
      createDummySelectionVM("Polymere"),
      createDummySelectionVM("Tabletten"),
    };

    DatabaseCategoryEntryVM createDummySelectionVM(string aName)
    {
      // Every entry gets its own new ID and the same number.
      return new DatabaseCategoryEntryVM(Guid.NewGuid(), aName, 12345);
    }
  }
}
}
