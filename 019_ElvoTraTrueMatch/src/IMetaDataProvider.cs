/*
 * Declares metadata lookups by database identifier, as category-tagged strings or as a
 * key-to-object dictionary. It also lists every metadata property name with progress and
 * cancellation, and looks up database names by ID.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public interface IMetaDataProvider
    {
        List<MetaDataString> GetMetaDataWithKeysAsStringsAndCategoriesByIdentifier(DatabaseIdentifier aIdentifier);

        Dictionary<string, object> GetMetaDataWithKeysByIdentifier(DatabaseIdentifier aIdentifier);

        List<string> GetAllMetaDataProperties(IProgress<IProgressReportPercentage> aProgress, CancellationToken ct);

        string GetDatabaseNameByIDOrNull(Guid aDatabaseID);

    }
}
