namespace ElvoTra.Base
{
    /// <summary>
    /// A spectrum for display or export: YData over XData (whatever unit the caller uses).
    /// </summary>
    public class SpectrumWithCaption
    {
        public SpectrumWithCaption(string aCaption, float[] aYData, double[] aXData)
        {
            Caption = aCaption;
            YData = aYData;
            XData = aXData;
        }

        public SpectrumWithCaption(float[] aYData, double[] aXData) : this(null, aYData, aXData)
        {
        }

        public string Caption { get; }
        public float[] YData { get; }
        public double[] XData { get; }
    }
}
