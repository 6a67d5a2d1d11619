/*
 * Lets the user pick a "pszip" file through a shared load/save selector, then runs the import or
 * export on a worker task inside a progress display titled "Import" or "Export". Import returns
 * the project assigned by its callback, or null when no file is chosen. Export first wraps the
 * project's particles and its optional single image into a ZeissProject.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Helper;

namespace ElvoTra.ParticleScout.ZeissImportExport
{
	public class ImportExportWithFileNameSelector
	{
		public ImportExportWithFileNameSelector()
		{
		}

		/// <summary>
		/// Passing a file name skips the dialog. Passing null asks the user, and a cancelled dialog
		/// returns null before any work starts.
		/// </summary>
		public ZeissProject ImportZeissOrNull(string aFileName = null)
		{
			if (aFileName == null)
			{
				aFileName = zeissFileNameSelector.GetOpenFileNameOrNull();
				if (aFileName == null)
				{
					return null;
				}
			}
			// The import callback assigns this variable. If the callback never assigns it, the
			// method returns null.
			ZeissProject importProject = null;
			ProgressHelper.ShowCatchOCE("Import", async (progress, ct) =>
			{
				var result = await Task.Run(() => ZeissDataExchangeImport.Import(aFileName, progress.Percentage, ct));
				importProject = result;
			});
			return importProject;
		}

		public void ExportZeiss(IProjectData aProject)
		{
			var fileName = zeissFileNameSelector.GetSaveFileNameOrNull();
			if (fileName == null)
			{
				return;
			}
			// A project without an image gives an empty list, so the export writes particles but
			// no overview images.
			var imageWithCoordinatesList = new List<RgbImageWithCoordinates>();
			if (aProject.ImageWithCoordinatesOrNull != null)
			{
				imageWithCoordinatesList.Add(aProject.ImageWithCoordinatesOrNull);
			}
			ZeissProject zeissProject = new ZeissProject(aProject.ParticleList, imageWithCoordinatesList);
			ProgressHelper.ShowCatchOCE("Export", async (p, ct) => await Task.Run(() => ZeissDataExchangeExport.SaveToFile(fileName, zeissProject, p.Percentage, ct)));
		}

		private readonly LoadSaveFileNameSelector zeissFileNameSelector = new LoadSaveFileNameSelector("ElvoTra ParticleScout XML", "pszip");
	}
}
