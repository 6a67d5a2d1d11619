using System.Collections.Generic;

namespace ElvoTra.Base
{
    /// <summary>
    /// A Raman spectrum with any X spacing; X is in nm.
    /// </summary>
    public class ArbitrarySpacedRamanSpectrum
    {
        public ArbitrarySpacedRamanSpectrum(string aCaption, double aExcitationWavelength, double[] aXDataNanometer, float[] aYData)
        {
            Caption = aCaption;
            ExcitationWavelength = aExcitationWavelength;
            XDataNanometer = aXDataNanometer;
            YData = aYData;
        }

        public string Caption { get; }
        public double ExcitationWavelength { get; }
        public double[] XDataNanometer { get; }
        public float[] YData { get; }
        public Dictionary<string, object> MetaData { get; set; }
    }
}
