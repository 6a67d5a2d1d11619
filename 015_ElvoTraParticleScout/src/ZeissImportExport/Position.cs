namespace ElvoTra.ParticleScout.ZeissImportExport
{
    /// <summary>
    /// A stage position in microns.
    /// </summary>
    public class Position
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
