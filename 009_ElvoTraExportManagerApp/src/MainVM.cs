using ElvoTra.Base;

namespace ElvoTra.ExportManagerApp
{
    /// <summary>
    /// The main window: the project's objects and the exports of the selected ones.
    /// </summary>
    class MainVM : VMBase
    {
        public string FileName { get; set; }
        public ObjectVM[] Objects { get; set; }
        public HDF5ExportVM HDF5ExportVM { get; set; }
        public ActionCommand GraphExportCommand { get; set; }
        public ActionCommand WaterfallExportCommand { get; set; }
        public ActionCommand CZIExportCommand { get; set; }
        public ActionCommand CZISingleFileExportCommand { get; set; }
    }
}
