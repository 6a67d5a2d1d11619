/*
 * Builds the built-in quick filter entries as UI parameter configs, each holding typed parameter
 * settings rather than raw expression text. CreateAll puts the area and elongation pair first and
 * appends three more entries, so the area-and-elongation pair can also be requested on its own.
 * The entries only carry configs. FormulaStringCreator turns them into expression text when a
 * QuickFilterVM is built from them.
 */
using System.Linq;
using ElvoTra.ParticleScout.Formula.UIEditor;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// Used by <see cref="QuickFilterManager"/> to create them if there are no filters configured yet.
    /// </summary>
    internal static class DefaultQuickFilterCreator
    {
        /// <summary>
        /// Create all defaults
        /// </summary>
        public static QuickFilterConfigurationEntry[] CreateAll()
        {
            // Concat keeps the order: Area Range, Elongated, then the three entries below. That
            // makes five in total, copied into a fresh array on each call.
            return CreateAreaAndElongated().Concat(
                new[]
                {
                    new QuickFilterConfigurationEntry("Has Spectrum w/o Material", new FormulaUIParamsConfig()
                    {
                        Params = new System.Collections.Generic.List<FormulaParamBaseConfig>()
                        {
                            new FormulaParamBoolConfig("HasSpectrum")
                            {
                                // A true flag renders as the bare name and a false one as a
                                // "!"-prefixed name, so this entry becomes HasSpectrum
                                // AND\n!HasMaterial.
                                IsSet = true,
                            },
                            new FormulaParamBoolConfig("HasMaterial")
                            {
                                IsSet = false,
                            }
                        }
                    }),
                    new QuickFilterConfigurationEntry("Name", new FormulaUIParamsConfig()
                    {
                        Params = new System.Collections.Generic.List<FormulaParamBaseConfig>()
                        {
                            new FormulaParamStringConfig("Name")
                            {
                                // With ExactMatch the condition becomes Name="1"; without it, it
                                // would be Name.Contains("1").
                                ExactMatch = true,
                                StringValue = "1",
                            },
                        },
                    }),
                    new QuickFilterConfigurationEntry("High Fluorescence", new FormulaUIParamsConfig()
                    {
                        Params = new System.Collections.Generic.List<FormulaParamBaseConfig>()
                        {
                            new FormulaParamDoubleConfig("FluorescenceSignal")
                            {
                                // Only the lower bound is set, which gives the single inclusive
                                // condition FluorescenceSignal >= 10000.
                                GreaterValue = 10000,
                            }
                        },
                    }),
                }
                ).ToArray();
        }

        /// <summary>
        /// Area and elongation filters to use by default
        /// </summary>
        public static QuickFilterConfigurationEntry[] CreateAreaAndElongated()
        {
            // Each call builds new entry and config objects, so a caller can change them without
            // affecting later calls.
            return new[]
                {
                    new QuickFilterConfigurationEntry("Area Range", new FormulaUIParamsConfig()
                    {
                        Params = new System.Collections.Generic.List<FormulaParamBaseConfig>()
                        {
                            new FormulaParamDoubleConfig("Area")
                            {
                                // Both bounds are inclusive. They render as the conditions "Area
                                // >= 20" and "Area <= 50000", combined with " AND\n".
                                GreaterValue = 20,
                                SmallerValue = 50000
                            }
                        },
                    }),
                    new QuickFilterConfigurationEntry("Elongated", new FormulaUIParamsConfig()
                    {
                        Params = new System.Collections.Generic.List<FormulaParamBaseConfig>()
                        {
                            new FormulaParamDoubleConfig("AspectRatio")
                            {
                                // Only an upper bound is set, so the condition is "AspectRatio <=
                                // 0.4".
                                SmallerValue = 0.4
                            }
                        },
                    })
                };
        }
    }
}
