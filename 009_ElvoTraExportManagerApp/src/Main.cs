/*
 * Builds the main window's VM in its constructor: it loads the project's objects, creates the HDF5
 * export and four export commands. The commands read the list's selection each time they are
 * checked or run. The check hands every selected object to the exporter's CanExport, and the run
 * hands over only the objects of the type that exporter takes.
 */
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.WipFileReader;

namespace ElvoTra.ExportManagerApp
{
    /// <summary>
    /// Loads the WIP project and offers the exports of the objects selected in its list.
    /// </summary>
    class Main
    {
        public MainVM VM { get; } = new MainVM();

        public Main(string aWIPFileName)
        {
            VM.FileName = aWIPFileName;
            VM.Objects = LoadObjectVMs(aWIPFileName);
            VM.HDF5ExportVM = new HDF5Export(this).VM;
            VM.GraphExportCommand = new ActionCommand(() => GraphExporter.ShowDialog(getSelected<TDGraph>()), () => GraphExporter.CanExport(getSelected<ObjectBase>()));
            VM.WaterfallExportCommand = new ActionCommand(() => GraphExporterWaterfall.ShowDialog(getSelected<TDGraph>()), () => GraphExporterWaterfall.CanExport(getSelected<ObjectBase>()));
            VM.CZIExportCommand = new ActionCommand(() => ZeissCZIExporter.ExportZeissCZI(getSelected<TDBitmap>()), () => ZeissCZIExporter.CanExport(getSelected<ObjectBase>()));
            VM.CZISingleFileExportCommand = new ActionCommand(() => ZeissCZIExporter.ExportZeissCZISingleFile(getSelected<TDBitmap>()), () => ZeissCZIExporter.CanExport(getSelected<ObjectBase>()));
        }

        /// <summary>
        /// The project's objects for the list; those that fail to load are named in a warning.
        /// </summary>
        public static ObjectVM[] LoadObjectVMs(string aWIPFileName)
        {
            // Every error message from the loaded entries is gathered into one warning, and only
            // the entries that carry an object become list entries.
            var loaded = WipDataLoader.Load(aWIPFileName);
            var errors = loaded.Select(x => x.ErrorMessage).NotNull().ToList();
            if (errors.Any())
            {
                DialogHelper.ShowWarning("The following objects could not be loaded:\n\n" + string.Join("\n", errors));
            }
            return loaded.Select(x => x.ObjectBase).NotNull().Select(x => new ObjectVM(x)).ToArray();
        }

        /// <summary>
        /// A new array in list order on each call, so it reflects the selection at that moment.
        /// </summary>
        public ObjectVM[] GetSelectedObjectVMs() => VM.Objects.Where(x => x.IsSelected).ToArray();

        /// <summary>
        /// OfType drops the other types. For example, with a graph and a bitmap selected, the graph
        /// export receives only the graph.
        /// </summary>
        private T[] getSelected<T>() => GetSelectedObjectVMs().Select(x => x.Object).OfType<T>().ToArray();
    }
}
