/*
 * Saves database search results as a nested identifier table plus a parallel HQI array. The
 * nullable wrapper lets a list containing null results be saved by flagging the nulls and passing
 * only the rest on.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("06395AC5-8795-4688-8826-30CB142E2B1C")]
    class DatabaseSearchResultTableNullable : NullableTableBase<DatabaseSearchResult, DatabaseSearchResultTable>
    {
        public DatabaseSearchResultTableNullable()
        {
        }

        public DatabaseSearchResultTableNullable(List<DatabaseSearchResult> list) : base(list)
        {
        }
    }

    [ElvoTraSave("8F44727F-6258-44D0-838B-98FF2F85DCEC")]
    class DatabaseSearchResultTable : ICreateObject<DatabaseSearchResult>
    {
        public DatabaseSearchResultTable()
        {
        }

        public DatabaseSearchResultTable(List<DatabaseSearchResult> list)
        {
            ID = new DatabaseIdentifierTable(list.Select(x => x.ID).ToList());
            HQI = list.Select(x => x.HQI).ToArray();
        }

        [ElvoTraSave("57524825-CA38-4BCB-BA37-730ED89B2C64")]
        public DatabaseIdentifierTable ID;

        [ElvoTraSave("4ADA2DB4-E64C-4F40-8A72-05AEFBF14391")]
        public double[] HQI;

        public DatabaseSearchResult Get(int index)
        {
            // ID.Get(index) and HQI[index] refer to the same result because both were built from
            // the same list in the same order.
            return new DatabaseSearchResult(ID.Get(index), HQI[index]);
        }
    }
}
