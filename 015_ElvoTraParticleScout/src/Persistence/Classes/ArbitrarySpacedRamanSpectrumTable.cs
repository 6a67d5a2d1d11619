/*
 * Stores a list of Raman spectra column-wise: each constructor splits the list into three parallel
 * arrays, and Get(index) reads the same position from each array to rebuild one spectrum. The
 * nullable wrapper records which entries of a list were null and hands only the other entries to
 * the table, so the table itself never receives a null element.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("66FEDAE3-869B-461B-8383-0C17E33FE645")]
    class ArbitrarySpacedRamanSpectrumTable : ICreateObject<ArbitrarySpacedRamanSpectrumDB>
    {
        public ArbitrarySpacedRamanSpectrumTable()
        {
        }

        public ArbitrarySpacedRamanSpectrumTable(List<ArbitrarySpacedRamanSpectrumDB> ramanData)
        {
            ExcitationWavelength = ramanData.Select(x => x.ExcitationWavelength).ToArray();
            XDataNanometer = ramanData.Select(x => x.XDataNanometer).ToArray();
            YData = ramanData.Select(x => x.YData).ToArray();
        }

        [ElvoTraSave("E70E3943-1552-4C00-9BE2-3F4E2D887557")]
        public double[] ExcitationWavelength;

        [ElvoTraSave("B5D28639-F2B0-4304-8A75-3847F96D9120")]
        public float[][] YData;

        [ElvoTraSave("F2699C2A-0E62-4D00-BB96-D0FFED25257A")]
        public double[][] XDataNanometer;

        public ArbitrarySpacedRamanSpectrumDB Get(int index)
        {
            // Only the wavelength and the two data arrays are stored, so each rebuilt spectrum
            // gets a new DatabaseIdentifier and a blank name rather than its original ones.
            return new ArbitrarySpacedRamanSpectrumDB(new DatabaseIdentifier(), "", ExcitationWavelength[index], XDataNanometer[index], YData[index]);
        }
    }

    [ElvoTraSave("31B856B6-DEE8-466C-98A8-6156D5B38CCB")]
    class ArbitrarySpacedRamanSpectrumTableNullable : NullableTableBase<ArbitrarySpacedRamanSpectrumDB, ArbitrarySpacedRamanSpectrumTable>
    {
        public ArbitrarySpacedRamanSpectrumTableNullable()
        {
        }

        public ArbitrarySpacedRamanSpectrumTableNullable(List<ArbitrarySpacedRamanSpectrumDB> aRamanSpectrumList) : base(aRamanSpectrumList)
        {
        }
    }
}
