/*
 * Builds a statistics entry per property across a list of particles in two passes. The first pass
 * groups values by entry name. It uses fixed entries for material, Raman and fluorescence signal
 * and oversaturation, plus one entry for every particle property. The second pass computes each
 * entry in parallel, and the type of the entry's first value decides what is computed. Doubles get
 * min, max, average, standard deviation and median as two-decimal text. Materials get the count of
 * distinct names, and any other type gets a plain count. The count results go into Min.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ParticleManager;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public class StatisticsHelper
    {
        #region Internal Methods 

        /// <summary>
        /// Collection must finish before the calculation, because the calculation reads the
        /// complete value lists. An empty particle list gives an empty result.
        /// </summary>
        internal static List<StatisticsPropertyVM> GetStatistics(List<Particle> aParticles)
        {
            var statisticsPropertyVMList = collectAllValuesForStatistics(aParticles);
            calculateStatistics(statisticsPropertyVMList);

            return statisticsPropertyVMList;
        }

        #endregion Internal Methods 

        #region Private Methods 

        private static List<StatisticsPropertyVM> collectAllValuesForStatistics(List<Particle> aParticles)
        {
            // Entries are keyed by name only. Two properties with the same name but different
            // units share one entry, which keeps the unit of the first one created.
            var statisticsVMList = new Dictionary<string, StatisticsPropertyVM>(); // Key is the Name of the StatisticsVM

            foreach (var particle in aParticles)
            {
                #region add collected values to StatisticsVMList

                // Hardcoded Statistics Entries:
                var material = particle.FirstSpectrumAndMaterial?.Material;
                if (material != null)
                    getOrCreateStatisticsVM(statisticsVMList, "Different Materials").Values.Add(material);

                var spectrumProperties = particle.FirstSpectrumAndMaterial?.SpectrumProperties;
                if (spectrumProperties != null)
                {
                    if (spectrumProperties.SpectrumSignalOrNull != null)
                    {
                        // Both signals are added together, so these two entries always hold the
                        // same number of values.
                        getOrCreateStatisticsVM(statisticsVMList, "Raman Signal").Values.Add(spectrumProperties.SpectrumSignalOrNull.RamanSignal);
                        getOrCreateStatisticsVM(statisticsVMList, "Fluorescence Signal").Values.Add(spectrumProperties.SpectrumSignalOrNull.FluorescenceSignal);
                    }

	                if (spectrumProperties.IsOversaturated)
		                getOrCreateStatisticsVM(statisticsVMList, "# of Oversaturated").Values.Add("Oversaturated");
                }

                // Dynamic filled Statistics Entries by PropertyDescription
                var currentAllProperties = particle.Properties.GetAllProperties();
                foreach (var prop in currentAllProperties)
                    getOrCreateStatisticsVM(statisticsVMList, prop.PropertyDescription).Values.Add(prop.Value);

                #endregion add collected values to StatisticsVMList
            }

            return statisticsVMList.Values.ToList();
        }

        private static StatisticsPropertyVM getOrCreateStatisticsVM(Dictionary<string, StatisticsPropertyVM> aStatisticsVMList, NameAndUnit aNameAndUnit)
        {
            // When the name is missing, TryGetValue leaves the out value null, so a new entry is
            // created and stored under the name.
            aStatisticsVMList.TryGetValue(aNameAndUnit.Name, out StatisticsPropertyVM statisticsPropertyVM);
            if (statisticsPropertyVM == null)
            {
                statisticsPropertyVM = new StatisticsPropertyVM(aNameAndUnit);
                aStatisticsVMList[aNameAndUnit.Name] = statisticsPropertyVM;
            }

            return statisticsPropertyVM;
        }
        /// <summary>
        /// Convenience overload for the fixed entries: it wraps the bare name in a NameAndUnit and
        /// uses the other overload.
        /// </summary>
        private static StatisticsPropertyVM getOrCreateStatisticsVM(Dictionary<string, StatisticsPropertyVM> aStatisticsVMList, string aName)
        {
            return getOrCreateStatisticsVM(aStatisticsVMList, new NameAndUnit(aName));
        }

        private static void calculateStatistics(List<StatisticsPropertyVM> aStatisticsVMList)
        {
            // Each iteration writes only to its own entry, and the dictionary is no longer
            // touched. This lets the entries be computed concurrently.
            Parallel.ForEach(aStatisticsVMList, aStatisticsVM =>
            {
                // Every entry holds at least one value, because it is only created right before a
                // value is added. The first value's type is taken as the type of the whole entry.
                switch (aStatisticsVM.Values.FirstOrNull()) // search the first object with a value in the Values list
                {
                    case double aDouble:

                        // All values must be doubles, or Cast throws. Example: values 1, 2, 3 and
                        // 4 give Min "1.00", Max "4.00" and Avg "2.50".
                        var doubleArray = aStatisticsVM.Values.Cast<double>().ToArray();
                        var minMaxAvg = MathStatistics.GetMinMaxAvg(doubleArray);
                        var stdDev = MathStatistics.StandardDeviationFast(doubleArray, minMaxAvg.Avg);
                        var median = MathStatistics.CalculateMedianExact(doubleArray);
                        aStatisticsVM.Min = minMaxAvg.Min.ToStringInvariant("F2");
                        aStatisticsVM.Max = minMaxAvg.Max.ToStringInvariant("F2");
                        aStatisticsVM.Avg = minMaxAvg.Avg.ToStringInvariant("F2");
                        aStatisticsVM.StdDev = stdDev.ToStringInvariant("F2");
                        aStatisticsVM.Median = median.ToStringInvariant("F2");
                        break;

                    case Material aMaterial:

                        // Counts distinct material names. For example, materials named A, A and B
                        // give "2". The other fields stay unset.
                        aStatisticsVM.Min = aStatisticsVM.Values.Cast<Material>().Select(x => x.Name).Distinct().Count().ToString(System.Globalization.CultureInfo.InvariantCulture);
                        break;

                    default:

                        // Counts every value, for example each oversaturated marker. The other
                        // fields stay unset.
                        aStatisticsVM.Min = aStatisticsVM.Values.Count().ToString(System.Globalization.CultureInfo.InvariantCulture);
                        break;
                }
            });
        }
        #endregion Private Methods 
    }
}
