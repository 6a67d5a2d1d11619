/*
 * Lets the user pick spectrum files of a chosen format and imports them as a background progress
 * task. ImportASCIIFileUserDialog picks the dialog title and filter, remembers the chosen
 * directory in the shared options, then calls ImportShowExceptions. That method runs import over
 * all files in parallel, shows all parse errors as one warning, and returns null when nothing was
 * read. importFile dispatches each file to its format's importer, and results are put back into
 * input file order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    public static class SpectrumImporterHelper
    {
        public static ImportedSpectrum[] ImportASCIIFileUserDialog(SpectrumImportKind aImportKind)
        {
            Logger.LogWithCall(LogLevel.UserAction);

            string header;
            string filter;

            // Each kind sets the dialog title and file filter; an unknown kind throws before any
            // dialog opens.
            if (aImportKind == SpectrumImportKind.ElvoTraASCII)
            {
                header = "Import ElvoTra TrueMatch ASCII Files";
                filter = "ElvoTra TrueMatch ASCII Files|*.txt";
            }
            else if (aImportKind == SpectrumImportKind.Columns)
            {
                header = "Import Columns-ASCII Files";
                filter = "Columns-ASCII Files|*.txt";
            }
            else if (aImportKind == SpectrumImportKind.Rows)
            {
                header = "Import Rows-ASCII Files";
                filter = "Rows-ASCII Files|*.txt";
            }
            else if (aImportKind == SpectrumImportKind.RRUFF)
            {
                header = "Import RRUFF ASCII Files";
                filter = "RRUFF ASCII Files|*.txt";
            }
            else if (aImportKind == SpectrumImportKind.JCAMP)
            {
                header = "Import JCAMP-DX ASCII Files";
                filter = "JCAMP-DX Files|*.jdx;*.dx";
            }
            else if (aImportKind == SpectrumImportKind.SPC)
            {
                header = "Import SPC Files";
                filter = "SPC Files|*.spc";
            }
            else
            {
                throw new Exception("Not Implemented");
            }

            string[] fileNameArray = OpenFileDialog.ShowAndGetMultipleFileNameOrNull(header, filter, SpectrumImportOptionsConfig.Instance.ImportDirectory);

            // Null means the dialog returned no files; nothing is stored or imported.
            if (fileNameArray == null)
                return null;

            // Only the first file's directory is stored, and it is passed to the next dialog as
            // its directory.
            SpectrumImportOptionsConfig.Instance.ImportDirectory = Path.GetDirectoryName(fileNameArray[0]);

            return ImportShowExceptions(fileNameArray, aImportKind);
        }

        /// <summary>
        /// Parse errors are collected per file and shown after all files finish, so one bad file
        /// does not stop the others. Other exceptions go to FileExceptionHandler, and if that call
        /// returns, the method returns null.
        /// </summary>
        public static ImportedSpectrum[] ImportShowExceptions(IEnumerable<string> aFileNames, SpectrumImportKind aImportKind = SpectrumImportKind.ElvoTraASCII)
        {
            try
            {
                string errorList;
                var spectra = ProgressHelper.ShowRunTask<SpectraAndError>("Reading File(s) ...", aProgress => { return import(aFileNames, aProgress, aImportKind); });
                if (spectra.Errors.Any())
                {
                    errorList = string.Join("\n\n", spectra.Errors);
                    DialogHelper.ShowWarning("Error importing spectra:\n\n" + errorList, "ElvoTra Warning", null);
                }

                // Returns null rather than an empty array when no spectrum was imported, even
                // after the warning has been shown.
                if (!spectra.Spectra.Any())
                    return null;

                return spectra.Spectra;
            }
            catch (Exception e)
            {
                FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(e, "Error accessing file");
                return null;
            }
        }

        private static SpectraAndError import(IEnumerable<string> aFileNames, ICombinedProgress aProgress, SpectrumImportKind aImportKind)
        {
            // The loop body runs on several threads: errors go into a ConcurrentBag, while the
            // plain result list is only touched under lockObj.
            var errorList = new ConcurrentBag<string>();
            object lockObj = new object();
            List<SpectraAndFileIndex> importedSpectraList = new List<SpectraAndFileIndex>();

            // aFileNames is enumerated here and again by ForEach, and the progress has one step
            // per file.
            int numFiles = aFileNames.Count();
            var progressSteps = new ProgressReportSteps(numFiles, aProgress.Percentage);

            var parallelOptions = new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = ProcessHelper.DefaultMaxDegreeOfParallelism };
            System.Threading.Tasks.Parallel.ForEach(aFileNames, parallelOptions, (aFileName, aLoopState, aIndex) =>
            {
                // Progress advances when a file starts, not when it finishes.
                progressSteps.AddToCurrentStep(1);
                try
                {
                    var importedSpectra = importFile(aImportKind, aFileName);
                    if (!importedSpectra.Any())//import functions should throw exception if no spectra were read
                        throw new ElvoTraParseException("File contains no Spectrum");

                    lock (lockObj)
                    {
                        importedSpectraList.Add(new SpectraAndFileIndex(aIndex, importedSpectra));
                    }
                }
                catch (ElvoTraParseException e)
                {
                    string fileContext = e.Message;
                    // The file name is prefixed only when several files are imported, e.g. "File
                    // "a.spc":" followed by the message.
                    if (numFiles > 1)
                        fileContext = "File \"" + aFileName + "\":\n" + fileContext;

                    errorList.Add(fileContext);
                }
            });

            // Files complete in arbitrary order, so sorting by the ForEach index restores input
            // order. SelectMany then flattens multi-spectrum files and keeps their internal order;
            // the error list stays unsorted.
            importedSpectraList = importedSpectraList.OrderBy(x => x.FileIndex).ToList();

            return new SpectraAndError(importedSpectraList.SelectMany(x => x.Spectra).ToArray(), errorList.ToArray());
        }

        private static ImportedSpectrum[] importFile(SpectrumImportKind aImportKind, string aFileName)
        {
            ImportedSpectrum[] importedSpectra;
            switch (aImportKind)
            {
                case SpectrumImportKind.ElvoTraASCII:
                    importedSpectra = ElvoTraASCIIImporter.Import(aFileName);
                    break;
                case SpectrumImportKind.Rows:
                    importedSpectra = RowsASCIIImporter.Import(aFileName);

                    break;
                case SpectrumImportKind.Columns:
                    importedSpectra = ColumnsASCIIImporter.Import(aFileName);
                    break;
                case SpectrumImportKind.RRUFF:
                    // The RRUFF importer returns a single spectrum, so it is wrapped in an array.
                    importedSpectra = new ImportedSpectrum[] { RRUFFImporter.Import(aFileName) };
                    break;
                case SpectrumImportKind.JCAMP:
                    importedSpectra = JCAMPImporter.Import(aFileName);
                    break;
                case SpectrumImportKind.SPC:
                    importedSpectra = SPCImporter.Import(aFileName);
                    break;
                default:
                    throw new Exception("Not Implemented");
            }

            return importedSpectra;
        }

        private record SpectraAndError(ImportedSpectrum[] Spectra, string[] Errors);
        /// <summary>
        /// Pairs a file's spectra with its position in aFileNames, which is used for sorting after
        /// the parallel loop.
        /// </summary>
        private record SpectraAndFileIndex(long FileIndex, ImportedSpectrum[] Spectra);
    }

}
