/*
 * Holds the commands the menu binds to. They are plain settable properties that raise no change
 * notice, so a command assigned after the bindings have read it is not picked up.
 */
using System.Windows.Input;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.ImportExport.Export
{
    /// <summary>
    /// The export commands of the particle scout menu; <see cref="Export"/> sets them.
    /// </summary>
    public class ExportVM : VMBase
    {
        public ICommand ExportParticleSpectraToFileCommand { get; set; }
        public ICommand ExportParticleSpectraToFile1CMCommand { get; set; }
        public ICommand ExportSelectedParticleSpectrumToElvoTraProjectCommand { get; set; }
        public ICommand ExportCsvCommand { get; set; }
        public ICommand ExportParticleSpectraToSPCFileCommand { get; set; }
        public ICommand ExportParticleSpectraToSPC1CMFileCommand { get; set; }
        public ICommand ExportParticleImagesCommand { get; set; }
    }
}
