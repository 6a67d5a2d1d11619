/*
 * Wraps one DatabaseInstance for binding. The name and custom flag are fixed at construction.
 * LoadErrorString raises a change notification only when a different string is assigned.
 */
using JetBrains.Annotations;

namespace ElvoTra.TrueMatch
{
  public class DatabaseInstanceVM : Base.VMBase
  {
    public readonly DatabaseInstance Database;
    private string loadErrorString;

    public DatabaseInstanceVM(DatabaseInstance aDatabase, string aDatabaseName)
    {
      Database = aDatabase;
      DatabaseName = aDatabaseName;
      // Copied once, so later changes on the instance are not reflected here.
      IsCustomDatabase = Database.IsCustomDatabase;
    }

    [NotNull]
    public string DatabaseName { get; }

    public bool IsCustomDatabase { get; }

    public string LoadErrorString
    {
      get => loadErrorString;
      set
      {
        if (loadErrorString != value)
        {
          loadErrorString = value;
          PropChanged();
        }
      }
    }
  }
}
