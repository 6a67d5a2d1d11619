/*
 * CopyOrMoveSample removes any sample with the same ID from the target and recreates it under the
 * source's name. It then copies the data of every spectral kind of each spectrum, the category
 * memberships (adding missing categories to the target) and the properties. For a move, the source
 * sample is removed only after all of that. SampleComparer checks a sample ID in two databases by
 * name, spectrum IDs, y data of every kind, category IDs and property values.
 */
using System;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Copies or moves one sample, with its spectra, categories and properties, between two
    /// modifiable databases. The sample keeps its ID, so a copied sample is recognised as the same
    /// sample in both databases.
    /// </summary>
    public static class SampleCopyer
    {
        /// <summary>
        /// SampleName is used only in the exception and log texts; the copy takes its name from the
        /// source sample.
        /// </summary>
        public class FromTo
        {
            public FromTo(IRamanDatabase aFrom, IRamanDatabase aTo, Guid aSampleID, string aSampleName, bool aIsOverwrite)
            {
                From = aFrom;
                To = aTo;
                SampleID = aSampleID;
                SampleName = aSampleName;
                IsOverwrite = aIsOverwrite;
            }

            public IRamanDatabase From { get; }
            public IRamanDatabase To { get; }
            public Guid SampleID { get; }
            public string SampleName { get; }

            /// <summary>
            /// The target holds a different sample with the same ID, which is replaced.
            /// </summary>
            public bool IsOverwrite { get; }
        }

        public static void CopyOrMoveSample(bool aMove, FromTo aFromTo)
        {
            // A missing source throws before the target is touched.
            var source = aFromTo.From.GetSampleByIDOrNull(aFromTo.SampleID) ?? throw new Exception("Sample \"" + aFromTo.SampleName + "\" not found");
            var target = aFromTo.To.GetModifiableInterface();

            // Any sample already holding this ID is removed first, so AddSample can create the
            // copy with the same ID.
            if (target.GetSampleByIDOrNull(aFromTo.SampleID) != null)
                target.RemoveSample(aFromTo.SampleID);

            var copy = target.AddSample(aFromTo.SampleID, source.SampleInfo.SampleName);

            foreach (var spectrum in source.GetSpectra())
            {
                // Every kind of the enum is tried and kinds without data are skipped, so the copy
                // holds the kinds the source has.
                foreach (DatabaseSpectrumKind kind in Enum.GetValues(typeof(DatabaseSpectrumKind)))
                {
                    var data = spectrum.GetSpectralDataOrNull(kind);
                    if (data != null)
                        copy.AddSpectralData(data, kind);
                }
            }

            // The list grows as categories are added, so a category listed twice is added to the
            // target only once. Each category is added before the sample joins it.
            var targetCategories = target.GetSampleCategories().Select(x => x.CategoryID).ToList();
            // A null membership counts as none.
            foreach (var category in source.GetCategoryMembership() ?? new SampleCategory[0])
            {
                if (!targetCategories.Contains(category.CategoryID))
                {
                    target.AddSampleCategory(category);
                    targetCategories.Add(category.CategoryID);
                }
                copy.AddSampleToCategory(category.CategoryID);
            }

            var properties = copy.GetPropertyModifier();
            foreach (var property in source.GetPropertyReader().GetPropertiesAsObjects())
                properties.SetProperty(property.Key, property.Value);
            // All properties are committed together after they have been set.
            properties.CommitChanges();

            // Any exception earlier in the method leaves the source sample in place.
            if (aMove)
                aFromTo.From.GetModifiableInterface().RemoveSample(aFromTo.SampleID);

            Logger.Log((aMove ? "Moved" : "Copied") + " Sample \"" + aFromTo.SampleName + "\" from Database \"" + aFromTo.From.DatabaseInfo.DatabaseName + "\" to \"" + aFromTo.To.DatabaseInfo.DatabaseName + "\"");
        }
    }

    /// <summary>
    /// Tells whether a sample with the same ID holds the same content in two databases.
    /// </summary>
    public static class SampleComparer
    {
        public static bool AreSamplesEqual(Guid aSampleID, IRamanDatabase aLeft, IRamanDatabase aRight)
        {
            var left = aLeft.GetSampleByIDOrNull(aSampleID);
            var right = aRight.GetSampleByIDOrNull(aSampleID);
            // Missing in both counts as equal; missing in only one counts as unequal.
            if (left == null || right == null)
                return left == right;

            if (left.SampleInfo.SampleName != right.SampleInfo.SampleName)
                return false;

            // Both ID lists are sorted, so order does not matter: {3, 1} and {1, 3} are equal.
            var leftIDs = left.GetSpectraIDs().OrderBy(x => x).ToList();
            if (!leftIDs.SequenceEqual(right.GetSpectraIDs().OrderBy(x => x)))
                return false;

            foreach (var spectrumID in leftIDs)
            {
                foreach (DatabaseSpectrumKind kind in Enum.GetValues(typeof(DatabaseSpectrumKind)))
                {
                    var a = left.GetSpectralDataByID(spectrumID, kind);
                    var b = right.GetSpectralDataByID(spectrumID, kind);
                    // Data present for a kind in only one sample makes them unequal. Where both
                    // have data, only the y values are compared.
                    if ((a == null) != (b == null) || (a != null && !a.YData.SequenceEqual(b.YData)))
                        return false;
                }
            }

            // Only category IDs are compared, sorted, not the other category fields.
            var leftCategories = (left.GetCategoryMembership() ?? new SampleCategory[0]).Select(x => x.CategoryID).OrderBy(x => x);
            var rightCategories = (right.GetCategoryMembership() ?? new SampleCategory[0]).Select(x => x.CategoryID).OrderBy(x => x);
            if (!leftCategories.SequenceEqual(rightCategories))
                return false;

            var leftProperties = left.GetPropertyReader().GetPropertiesAsObjects();
            var rightProperties = right.GetPropertyReader().GetPropertiesAsObjects();
            // Equal counts plus every left key found in the right means the key sets match. Values
            // are compared with object.Equals, so a boxed int 1 and a double 1.0 count as
            // different.
            return leftProperties.Count == rightProperties.Count
                   && leftProperties.All(x => rightProperties.TryGetValue(x.Key, out var value) && Equals(x.Value, value));
        }
    }
}
