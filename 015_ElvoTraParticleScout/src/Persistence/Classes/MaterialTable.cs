/*
 * Saves materials as a name array plus a nullable table of their database search results, since a
 * material's search result may be null.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("8B6389C3-F3A6-4B66-A454-93B96D7AB795")]
    class MaterialTableNullable : NullableTableBase<Material, MaterialTable>
    {
        public MaterialTableNullable()
        {
        }

        public MaterialTableNullable(List<Material> materialList) : base(materialList)
        {
        }
    }

    [ElvoTraSave("6B68095D-20DB-4CD5-9811-ABC978924B5B")]
    class MaterialTable : ICreateObject<Material>
    {
        public MaterialTable()
        {
        }

        public MaterialTable(List<Material> materialList)
        {
            Name = materialList.Select(x => x.Name).ToArray();
            DatabaseSearchResult = new DatabaseSearchResultTableNullable(materialList.Select(x=>x.DatabaseSearchResult).ToList());
        }

        [ElvoTraSave("0F452B83-D170-452C-A6FA-76990449B733")]
        public string[] Name;

        [ElvoTraSave("2B4DD3B4-9067-40D2-9943-AFC9E6F5F6FE")]
        public DatabaseSearchResultTableNullable DatabaseSearchResult;

        public Material Get(int index)
        {
            // index selects only the name, while the search result comes from the nullable table's
            // cursor. Get must therefore be called once per row in ascending order starting at 0,
            // or names and results fall out of step.
            return new Material(Name[index], DatabaseSearchResult.GetNext());
        }
    }
}
