/*
 * Adds helpers around Particle: generators for test particles, a property lookup that defaults to
 * zero, replacement of a particle's spectrum, and an export copy of that spectrum whose metadata
 * describes the particle. Export clones the first spectrum without its metadata and fills a new
 * dictionary from createMetaDataFromParticle. That method turns properties, material, search
 * score, saturation, signals and the visual center into invariant-culture strings.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;
using ArbitrarySpacedRamanSpectrum = ElvoTra.TrueMatch.Contracts.ArbitrarySpacedRamanSpectrumDB;

namespace ElvoTra.ParticleScout.Data
{
    public static class ParticleExtensions
    {
        /// <summary>
        /// All values derive from the index; for 4 they are Feret Min 4, Feret Max 8, Eccentricity
        /// 1, Pixel Area 4/2.1 ≈ 1.905 and Real Area 4/1.83 ≈ 2.186. No property is named "Area",
        /// so the demo filter in ProjectDataAndLogic picks these particles at random.
        /// </summary>
        public static Particle CreateDummyParticle(int aIndex = 0)
        {
            var part = new Particle(aIndex.ToString());
            part.Properties.AddProperty(new DoubleProperty("Feret Min", "µm", (double) aIndex));
            part.Properties.AddProperty(new DoubleProperty("Feret Max", "µm", (double) (aIndex * 2)));
            part.Properties.AddProperty(new DoubleProperty("Eccentricity", "a.u.", aIndex * 0.25));
            part.Properties.AddProperty(new DoubleProperty("Pixel Area", "px", aIndex / 2.1));
            part.Properties.AddProperty(new DoubleProperty("Real Area", "µm", aIndex / 1.83));
            return part;
        }

        /// <summary>
        /// Particles are built lazily, one per enumeration step, so enumerating twice yields new
        /// instances. The multiple-of-ten test runs last and wins: 0 and 30 give GLASS, 3 and 9
        /// give PMMA, 1 gives PET.
        /// </summary>
        public static IEnumerable<Particle> CreateDummyParticles(int aCount = 100000)
        {
            for (int i = 0; i < aCount; i++)
            {
                var part = CreateDummyParticle(i);
                string material = "PET";
                if (i % 3 == 0)
                    material = "PMMA";
                if (i % 10 == 0)
                    material = "GLASS";
                part.ParticleSpectrumList.Add(new SpectrumAndMaterial { Material = new Material(material) });
                yield return part;
            }
        }

        /// <summary>
        /// A missing property and a stored 0 both return 0.
        /// </summary>
        public static double GetDoublePropertyValueOrZero(this Particle aParticle, string aPropertyName)
        {
            var prop = aParticle.Properties.GetPropertyOrNull(aPropertyName);
            if (prop == null)
                return 0;

            return prop.Value;
        }

        /// <summary>
        /// Clears all existing entries, so the particle ends with exactly this one spectrum and no
        /// material.
        /// </summary>
        public static void SetSpectrum(this Particle aParticle, ArbitrarySpacedRamanSpectrum aArbitrarySpacedRamanSpectrum, RealPositionMicrons positionOrNull = null)
        {
            aParticle.ParticleSpectrumList.Clear();
            aParticle.ParticleSpectrumList.Add(new SpectrumAndMaterial { Spectrum = aArbitrarySpacedRamanSpectrum, MeasurementPosition = positionOrNull });
        }

        /// <summary>
        /// Returns null when there is no first entry or it has no spectrum. The particle's own
        /// spectrum is left untouched. meta.Add throws if two entries share a key, e.g. a particle
        /// property named "Material".
        /// </summary>
        public static ArbitrarySpacedRamanSpectrum GetSpectrumForExport(this Particle aParticle)
        {
            if (aParticle.FirstSpectrumAndMaterial?.Spectrum == null)
                return null;

            var retVal = ArbitrarySpacedHelper.CloneWithoutMetaData(aParticle.FirstSpectrumAndMaterial.Spectrum);
            var meta = new Dictionary<string, object>();
            createMetaDataFromParticle(aParticle).ForEach(x => meta.Add(x.Key, x.Value));
            retVal.MetaData = meta;
            return retVal;
        }

        static List<KeyValuePair<string, string>> createMetaDataFromParticle(Particle aParticle)
        {
            // Entries are added in order: each property by name, then Material and HQI,
            // IsOversaturated with the two signals, and finally visual center X, Y, Z. Invariant
            // culture writes 2.5 as "2.5" on every locale.
            var metaList = new List<KeyValuePair<string, string>>();
            foreach (var property in aParticle.Properties.GetAllProperties())
            {
                var keyValue = new KeyValuePair<string, string>(property.PropertyDescription.Name, property.Value.ToString(CultureInfo.InvariantCulture));
                metaList.Add(keyValue);
            }

            //material
            var material = aParticle.FirstSpectrumAndMaterial?.Material;
            if (material != null)
            {
                metaList.Add(new KeyValuePair<string, string>("Material", material.Name));
                // HQI is written only when a search result exists.
                if (material.DatabaseSearchResult != null)
                {
                    var searchResult = material.DatabaseSearchResult;
                    metaList.Add(new KeyValuePair<string, string>("HQI", searchResult.HQI.ToString(CultureInfo.InvariantCulture)));
                }
            }

            //SpectrumProperty
            var spectrumProperty = aParticle.FirstSpectrumAndMaterial?.SpectrumProperties;
            if (spectrumProperty != null)
            {
                metaList.Add(new KeyValuePair<string, string>("IsOversaturated",
                    spectrumProperty.IsOversaturated.ToString(CultureInfo.InvariantCulture)));
                if (spectrumProperty.SpectrumSignalOrNull != null)
                {
                    var spectrumSignal = spectrumProperty.SpectrumSignalOrNull;
                    metaList.Add(new KeyValuePair<string, string>("RamanSignal",
                        spectrumSignal.RamanSignal.ToString(CultureInfo.InvariantCulture)));
                    metaList.Add(new KeyValuePair<string, string>("FluorescenceSignal",
                        spectrumSignal.FluorescenceSignal.ToString(CultureInfo.InvariantCulture)));
                }
            }

            //Position
            var position = aParticle.VisualCenterPoint;
            if (position != null)
            {
                metaList.Add(new KeyValuePair<string, string>("VisualCenterPointX", position.X.ToString(CultureInfo.InvariantCulture)));
                metaList.Add(new KeyValuePair<string, string>("VisualCenterPointY", position.Y.ToString(CultureInfo.InvariantCulture)));
                metaList.Add(new KeyValuePair<string, string>("VisualCenterPointZ", position.Z.ToString(CultureInfo.InvariantCulture)));
            }
            return metaList;
        }
        
        public static RealPositionMicrons GetMeasurementPositionOrNull(this Particle aParticle)
        {
            //currently not implemented return visual center
            return aParticle.VisualCenterPoint;
        }
    }
}
