/*
 * Command-line entry point that imports one or more H5 files into a single WIP file. It checks the
 * arguments, initializes WPF and a logger, then runs the import as a progress task. The first
 * argument names the WIP output, and each later argument is passed in order to
 * H5NORVOLORToWIPImporter.Import with one shared Z interpretation.
 */
using System.IO;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.Persistence.WipFileWriter;
using NORVOLOR.Interop.HDF.H5NORVOLOR;

namespace ElvoTra.ImportH5NORVOLORApp
{
    public static class Program
    {
        /// <summary>
        /// WPF requires a single-threaded apartment on the UI thread, hence the attribute on Main.
        /// </summary>
        [System.STAThread]
        public static void Main(string[] aArgs) => RunProgram(aArgs);

        public static void RunProgram(string[] aArgs)
        {
            // The output file and at least one H5 file are required; otherwise only a warning box
            // is shown and nothing is written.
            if (aArgs.Length < 2)
            {
                DialogHelper.ShowWindowsMessageBoxWarning("Arguments needed:\n\n\"WIP Output File\" \"First.h5oina\" \"Second.h5oina\" [...]", "ElvoTra Warning");
                return;
            }

            WPFApplicationHelper.InitializeWPFApplication("ImportH5NORVOLORApp");

            using (new AppLoggerAndErrorHandler(ElvoTraDirectories.Instance.ImportH5NORVOLORAppLogfilePath, "ImportH5NORVOLOR"))
            {
                try
                {
                    ProgressHelper.ShowRunTaskNoDelay("Importing H5", aProgress =>
                    {
                        string wipFile = aArgs[0];
                        var h5files = aArgs.Skip(1).ToArray();
                        using (var wip = new WipFileWriter(wipFile))
                        {
                            // The finally clause closes the project even when an import throws,
                            // before the writer is disposed.
                            try
                            {
                                // Created once, so every image from every input file refers to the
                                // same Z interpretation id.
                                int zIntID = wip.AddZInterpretation("Arbitraty Units Interpretation", "a.u.");
                            
                                foreach (var h5file in h5files)
                                {
                                    aProgress.DetailText.Report($"Processing File \"{h5file}\"");
                                    ElvoTra.Base.Logger.Log($"Importing File \"{h5file}\"");
                                    H5NORVOLORToWIPImporter.Import(wip, h5file, zIntID);
                                }
                            }
                            finally { wip.CloseProject(true); }
                        }
                    });
                }
                catch (H5NORVOLORException ex)
                {
                    // Only H5NORVOLORException is turned into an error dialog here, with a hint
                    // about the characters in the path; other exception types are not caught in
                    // this method.
                    DialogHelper.ShowError(ex.Message + "\n\nPlease make sure that the filename with path only contain english characters.");
                }
            }
        }
    }
}
