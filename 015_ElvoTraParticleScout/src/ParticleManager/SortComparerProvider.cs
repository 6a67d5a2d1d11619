/*
 * Builds the list of sort comparers offered for particles: nine fixed static comparers, plus one
 * comparer for each double property found on a sample particle. Property comparers compare two
 * particles by that property's value and also expose the value as a key. IsGroupable tells which
 * fixed comparers are treated as groupable. MaterialAndHQI orders by material name and then by
 * highest HQI within one name.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public static class SortComparerProvider
    {
        /// <summary>
        /// Property comparers come only from aParticle, so properties present on other particles
        /// but missing here get no comparer. aParticle must not be null because its Properties is
        /// read directly.
        /// </summary>
        public static List<SortComparer> GetAllComparers(Particle aParticle)
        {
            var allComparers = new List<SortComparer>();

            allComparers.Add(Name);
            allComparers.Add(IsFlagged);
            allComparers.Add(HasSpectrum);
            allComparers.Add(Material);
            allComparers.Add(HQI);
            allComparers.Add(MaterialAndHQI);
            allComparers.Add(RamanSignal);
            allComparers.Add(FluorescenceSignal);
            allComparers.Add(IsOversaturated);

            if (aParticle.Properties != null)
            {
                var propertyComparers = getComparersFromProperties(aParticle.Properties);
                allComparers.AddRange(propertyComparers);
            }

            return allComparers;
        }

        private static List<SortComparer> getComparersFromProperties(DoublePropertyList aProperties)
        {
            var allProerptyComparers = new List<SortComparer>();

            // Returns an empty list on null, so the method also stands on its own without the
            // caller's check.
            if (aProperties == null)
            {
                return allProerptyComparers;
            }

            // The foreach variable is fresh for each iteration, so each lambda captures its own
            // property description.
            foreach (var aProp in aProperties.GetAllProperties())
            {
                // Each property comparer sorts descending through the negated compare. Particles
                // without the property sort after those that have it.
                var comp = new SortComparer(aProp.PropertyDescription.Name, (p1, p2) =>
                {
                    var p1Desc = p1.Properties?.GetPropertyOrNull(aProp.PropertyDescription);
                    var p1Value = p1Desc?.Value;

                    var p2Desc = p2.Properties?.GetPropertyOrNull(aProp.PropertyDescription);
                    var p2Value = p2Desc?.Value;

                    // Example: values 3 and 5 give Compare of -1, negated to 1, so the particle
                    // with 5 comes first.
                    return -Nullable.Compare(p1Value, p2Value);
                }, (p) =>
                {
                    // The key is null when the particle has no property list or lacks this
                    // property.
                    var pDesc = p.Properties?.GetPropertyOrNull(aProp.PropertyDescription);
                    var pValue = pDesc?.Value;
                    return pValue;
                });

                allProerptyComparers.Add(comp);
            }

            return allProerptyComparers;
        }

        /// <summary>
        /// Returns true only for the five fixed comparers listed, each keyed on a material name or
        /// a flag. Name, HQI, the two signal comparers and every property comparer return false.
        /// </summary>
        internal static bool IsGroupable(SortComparer aComparer)
        {
            return aComparer == Material ||
                   aComparer == MaterialAndHQI ||
                   aComparer == IsFlagged ||
                   aComparer == HasSpectrum ||
                   aComparer == IsOversaturated;
        }

        #region Comparer

        /// <summary>
        /// SortSettingsVM falls back to this comparer when nothing is selected, and picks it by
        /// name when a new list has no previous choice and no Area entry.
        /// </summary>
        public static readonly SortComparer Name = new SortComparer("Particle Name",
                                                        (p1, p2) => { return StringNaturalComparer.Instance.Compare(p1.Name, p2.Name); },
                                                        p => { return p.Name; });

        public static readonly SortComparer IsFlagged = new SortComparer("Flagged", p => p.IsFlagged) { Descending = true };

        public static readonly SortComparer HasSpectrum = new SortComparer("Has Spectrum", p => p.FirstSpectrumAndMaterial != null) { Descending = true };

        /// <summary>
        /// The null-conditional chain yields a null key instead of throwing for particles without a
        /// spectrum entry or material.
        /// </summary>
        public static readonly SortComparer Material = new SortComparer("Material", p => p.FirstSpectrumAndMaterial?.Material?.Name);

        public static readonly SortComparer HQI = new SortComparer("HQI", p => p.FirstSpectrumAndMaterial?.Material?.DatabaseSearchResult?.HQI) { Descending = true };
        /// <summary>
        /// The key here is the Material object itself, while ordering is done by
        /// materialAndHQIComparer.
        /// </summary>
        public static readonly SortComparer MaterialAndHQI = new SortComparer("Material and HQI", (p1, p2) => { return materialAndHQIComparer(p1, p2); }, p => p.FirstSpectrumAndMaterial?.Material);

        public static readonly SortComparer RamanSignal = new SortComparer("Raman Signal", p => p.FirstSpectrumAndMaterial?.SpectrumProperties?.SpectrumSignalOrNull?.RamanSignal)
        {
            Descending = true
        };

        public static readonly SortComparer FluorescenceSignal = new SortComparer("Fluorescence Signal", p => p.FirstSpectrumAndMaterial?.SpectrumProperties?.SpectrumSignalOrNull?.FluorescenceSignal)
        {
            Descending = true
        };

        public static readonly SortComparer IsOversaturated = new SortComparer("Is Oversaturated", p => p.FirstSpectrumAndMaterial?.SpectrumProperties?.IsOversaturated)
        {
            Descending = true
        };

        /// <summary>
        /// Returns a negative value when p1 should come first. Two particles with materials are
        /// ordered by name, or by HQI when the names match. A particle without a material goes
        /// after one that has a material.
        /// </summary>
        private static int materialAndHQIComparer(Particle p1, Particle p2)
        {
            var material1 = p1?.FirstSpectrumAndMaterial?.Material;
            var material2 = p2?.FirstSpectrumAndMaterial?.Material;

            if (material1 != null && material2 != null)
            {
                if (material1.Name == material2.Name && material1.DatabaseSearchResult != null && material2.DatabaseSearchResult != null)
                {
                    // Negated so the higher HQI comes first: HQI 90 vs 70 gives CompareTo 1,
                    // negated to -1, so the 90 particle leads.
                    return -material1.DatabaseSearchResult.HQI.CompareTo(material2.DatabaseSearchResult.HQI);
                }
                else
                {
                    // This branch is also reached when the names match but a search result is
                    // missing; CompareTo then returns 0 and the two tie.
                    return material1.Name.CompareTo(material2.Name);
                }
            }
            else
            {
                // One missing material sorts after the present one. Two missing materials tie with
                // 0.
                if (material1 == null && material2 != null)
                {
                    return 1;
                }
                else if (material1 != null && material2 == null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }
        #endregion
    }
}
