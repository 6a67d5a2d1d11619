/*
 * Saves a list of spectrum-and-material entries as columns: each of the four fields is one
 * nullable table covering all entries, filled from the list in the same order. On load, Get
 * rebuilds one entry by taking the next value from each column, so entries must be read in order
 * and the index argument is ignored. LoadCompatible upgrades older saves. Version 1 data holds
 * positions in an older non-nullable table, and data before version 3 holds spectra that way. In
 * both cases the old table is read and rewrapped into the nullable form.
 */
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;
using System.Linq;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("6AF23954-48C3-45C8-8CA7-4672164786DB", Version = Version)]
    class ParticleSpectrumTable : ICreateObject<SpectrumAndMaterial>, ILoadCompatible
    {
        /// <summary>
        /// Current save version. Position first appears in version 2 and RamanSpectrum in version
        /// 3, so older files lack them and LoadCompatible fills them in.
        /// </summary>
        private const uint Version = 3;

        [ElvoTraSave("D3B9B829-2A74-4D30-9DB9-E9282BF430DA", FirstVersion = 3)]
        public ArbitrarySpacedRamanSpectrumTableNullable RamanSpectrum;

        [ElvoTraSave("C21B52D5-5EB6-48F5-9EA2-09163EAE96B1", FirstVersion = 2)]
        public RealPositionTableNullable Position;

        [ElvoTraSave("B3A00C80-3225-4C90-80A0-173793904723")]
        public MaterialTableNullable Material;

        [ElvoTraSave("E0EEFA7D-D32C-4002-8799-46932B8A4DA6")]
        public SpectrumPropertiesTableNullable SpectrumProperties;

        public ParticleSpectrumTable()
        {
        }

        public ParticleSpectrumTable(List<SpectrumAndMaterial> particleSpectrumList)
        {
            RamanSpectrum = new ArbitrarySpacedRamanSpectrumTableNullable((from x in particleSpectrumList select x.Spectrum).ToList());
            Position = new RealPositionTableNullable((from x in particleSpectrumList select x.MeasurementPosition).ToList());
            Material = new MaterialTableNullable((from x in particleSpectrumList select x.Material).ToList());
            SpectrumProperties = new SpectrumPropertiesTableNullable((from x in particleSpectrumList select x.SpectrumProperties).ToList());
        }

        /// <summary>
        /// The index is not used; each GetNext advances its own column, so entries come back in the
        /// order they were saved.
        /// </summary>
        public SpectrumAndMaterial Get(int index)
        {
            var particleSpectrum = new SpectrumAndMaterial
            {
                Spectrum = RamanSpectrum.GetNext(),
                Material = Material.GetNext(),
                MeasurementPosition = Position.GetNext(),
                SpectrumProperties = SpectrumProperties.GetNext(),
            };

            return particleSpectrum;
        }

        #region LoadCompatible
        public void LoadCompatible(LoadCompatibleContent description)
        {
            // For version 1, positions are read under an old property id and name and copied one
            // by one into a nullable table. The length of the X array gives the count.
            if (description.GetVersion<ParticleSpectrumTable>() == 1)
            {
                var oldMeasurementPositionRealPosition = description.GetPropertyObject<RealPositionTable>("F37FD376-A251-491B-95A8-9492B1B1C18E", "MeasurementPosition");
                var newMeasurementPositionRealPosition = new List<RealPositionMicrons>();
                for (int i = 0; i < oldMeasurementPositionRealPosition.X.Length; i++)
                    newMeasurementPositionRealPosition.Add(oldMeasurementPositionRealPosition.Get(i));
                Position = new RealPositionTableNullable(newMeasurementPositionRealPosition);
            }
            // Versions 1 and 2 both lack the nullable spectrum column. The old spectrum table is
            // converted the same way, using the excitation wavelength array for the entry count.
            if (description.GetVersion<ParticleSpectrumTable>() < 3)
            {
                var oldSpectrum = description.GetPropertyObject<ArbitrarySpacedRamanSpectrumTable>("5A4C7302-BE42-4A8C-89D3-6DCD26E7BADF", "RamanSpectrum");
                var newSpectrums = new List<ArbitrarySpacedRamanSpectrumDB>();
                for (int i = 0; i < oldSpectrum.ExcitationWavelength.Length; i++)
                    newSpectrums.Add(oldSpectrum.Get(i));
                RamanSpectrum = new ArbitrarySpacedRamanSpectrumTableNullable(newSpectrums);
            }
        }
        #endregion
    }
}
