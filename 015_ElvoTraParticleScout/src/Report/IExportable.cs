namespace ElvoTra.ParticleScout.Report
{
    /// <summary>
    /// Switches data between on-screen mode and a mode used while exporting images and graphs.
    /// </summary>
    public interface IExportable
    {
        bool ExportMode { get; set; } //ExportMode in which the data stays during transformation for exporting images and graphs. Afterwards the data switches back to UI-Mode.
    }
}
