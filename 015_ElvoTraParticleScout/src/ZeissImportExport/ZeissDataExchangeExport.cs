/*
 * Turns a ZeissProject into a zip archive. The private constructor first builds the serializable
 * Project tree. While doing so it collects every file the XML refers to (images, transformation
 * XML, spectra) into three pending lists, keyed by archive entry name. SaveToFile then writes the
 * project XML at the archive root and the three lists into their subfolders. Before each pending
 * file it checks for cancellation and advances one progress step. The lists must be complete
 * before the progress total is taken, so construction comes first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using OpenCvSharp;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.SpectrumImporter;
using ElvoTra.ParticleScout.Data;
using ElvoTra.TrueMatch.Contracts;
using Material = ElvoTra.ParticleScout.Data.Material;
using Image = ElvoTra.ParticleScout.ZeissImportExport.Image;
using Path = System.IO.Path;
using Transformation = ElvoTra.ParticleScout.ZeissImportExport.Transformation;

namespace ElvoTra.ParticleScout.ZeissImportExport
{
	public class ZeissDataExchangeExport
	{
		/// <summary>
		/// The progress total counts only pending files, not the project XML. One overview image
		/// plus two particles, each with a preview and one spectrum, give 3 images, 3
		/// transformations and 2 spectra, for 8 steps.
		/// </summary>
		public static void SaveToFile(string fileName, ZeissProject project, IProgress<IProgressReportPercentage> aProgress, System.Threading.CancellationToken ct)
		{
			var zeissDataExport = new ZeissDataExchangeExport(project);
			var progressReporter = new ProgressReportSteps(zeissDataExport.imageToSaveList.Count + zeissDataExport.transformationsToSaveList.Count + zeissDataExport.spectrumToSaveList.Count, aProgress);
			// If cancellation or a write throws, the using block disposes the saver before Close
			// runs. ZipFileOnFSSaver then deletes the partial archive.
			using (var fileSystemSaver = new ZipFileOnFSSaver())
			{
				((IFileSystemSaver)fileSystemSaver).Init(Path.GetFileName(fileName), Path.GetDirectoryName(fileName));
				((IFileSystemSaver)fileSystemSaver).AddFile(ZeissDataExchangeConsts.ProjectFileName, null, stream => saveProjectFile(zeissDataExport.data, stream));
				saveImageList(fileSystemSaver, ZeissDataExchangeConsts.SubFolderFiles, zeissDataExport.imageToSaveList, progressReporter, ct);
				saveTransformationList(fileSystemSaver, ZeissDataExchangeConsts.SubFolderTransformations, zeissDataExport.transformationsToSaveList, progressReporter, ct);
				saveSpectraList(fileSystemSaver, ZeissDataExchangeConsts.SubFolderSpectra, zeissDataExport.spectrumToSaveList, progressReporter, ct);
				((IFileSystemSaver)fileSystemSaver).Close();
			}
		}

		/// <summary>
		/// Serializes the whole tree straight into the open archive entry stream. The saver
		/// disposes that stream afterwards.
		/// </summary>
		private static void saveProjectFile(Project project, Stream stream)
		{
			var serializer = new XmlSerializer(typeof (Project));
			serializer.Serialize(stream, project);
		}

		/// <summary>
		/// The step counter is raised before the file is written, so the reported progress includes
		/// the file now being written.
		/// </summary>
		private static void saveImageList(IFileSystemSaver saver, string path, List<(string Name, Mat Image)> imageList, ProgressReportSteps progress, System.Threading.CancellationToken ct)
		{
			foreach (var (imageName, image) in imageList)
			{
				ct.ThrowIfCancellationRequested();
				progress.CurrentStep++;
				saver.AddFile(imageName, path, stream => image.WriteToStream(stream));
			}
		}

		/// <summary>
		/// One serializer is reused for every entry. AddFile runs the callback at once, so each
		/// captured entry is written while it is still current.
		/// </summary>
		private static void saveTransformationList(IFileSystemSaver saver, string path, List<(string Name, Transformation Transformation)> transformationList, ProgressReportSteps progress, System.Threading.CancellationToken ct)
		{
			var serializer = new XmlSerializer(typeof (Transformation));
			transformationList.ForEach(transformationEntry =>
			{
				ct.ThrowIfCancellationRequested();
				progress.CurrentStep++;
				saver.AddFile(transformationEntry.Name, path, stream =>
				{
					using (var writer = new StreamWriter(stream))
					{
						serializer.Serialize(writer, transformationEntry.Transformation);
					}
				});
			});
		}

		/// <summary>
		/// Each spectrum is converted to its non-DB form and written as a text entry under the name
		/// recorded in the XML.
		/// </summary>
		private static void saveSpectraList(IFileSystemSaver saver, string path, List<(string Name, ArbitrarySpacedRamanSpectrumDB Spectrum)> spectrumList, ProgressReportSteps progress, System.Threading.CancellationToken ct)
		{
			foreach (var spectrum in spectrumList)
			{
				ct.ThrowIfCancellationRequested();
				progress.CurrentStep++;
				saver.AddFile(spectrum.Name, path, stream => ExportRamanData.ConvertSpectrumIntoStream(spectrum.Spectrum.ToArbitrarySpacedNonDB(), stream, false));
			}
		}

		/// <summary>
		/// Pending image files, filled by createImageList and createParticle. The names match the
		/// ImageFileName and ParticleImageFileName values in the XML.
		/// </summary>
		private readonly List<(string Name, Mat Image)> imageToSaveList = new List<(string Name, Mat Image)>();
		/// <summary>
		/// Pending transformation XML files. There is one per overview image and one per particle
		/// preview.
		/// </summary>
		private readonly List<(string Name, Transformation Transformation)> transformationsToSaveList = new List<(string Name, Transformation Transformation)>();
		/// <summary>
		/// Pending spectrum files. Only non-null spectra are added, one per Spectrum entry in the
		/// XML.
		/// </summary>
		private readonly List<(string Name, ArbitrarySpacedRamanSpectrumDB Spectrum)> spectrumToSaveList = new List<(string Name, ArbitrarySpacedRamanSpectrumDB Spectrum)>();
		/// <summary>
		/// Root of the project XML, written by SaveToFile as the project file.
		/// </summary>
		private readonly Project data;

		/// <summary>
		/// Images are processed before particles, so overview files come first in the pending lists
		/// and are written first.
		/// </summary>
		private ZeissDataExchangeExport(ZeissProject project)
		{
			data = new Project();
			data.Header = createHeader();
			var imageList = project.Images.Select(x => new ImageWithCoordinates(x.RgbMat, x.ImageCoordinates)).ToList();
			data.ImageList = createImageList(imageList);
			data.ParticleList = project.ParticleList.Select(createParticle).ToList();
		}
			
		/// <summary>
		/// Numbering starts at 1. The first image gives "Overview_1.png" and
		/// "Overview_1Transformation.xml", with no underscore before "Transformation", unlike
		/// particle file names.
		/// </summary>
		private List<Image> createImageList(List<ImageWithCoordinates> imageList)
		{
			var resultList = new List<Image>();
			int i = 1;
			foreach (var image in imageList)
			{
				var transformator = new PixelRealTransformator(image.Image.Width, image.Image.Height, image.ImageCoordinates);
				Image imageEntry = new Image();
				imageEntry.ImageFileName = ("Overview_" + i) + ImportExportSettings.ImageFileExtension;
				imageEntry.TransformationFileName = ("Overview_" + i) + "Transformation" + ImportExportSettings.XmlFileExtension;
				imageToSaveList.Add((imageEntry.ImageFileName, image.Image));
				// Stores the image size in microns, the position of pixel (0,0) and the rotation.
				// Import rebuilds ImageCoordinates from exactly these four values.
				var imageTransformationEntry = new Transformation
				{
					Width = image.ImageCoordinates.WidthInMicrons,
					Height = image.ImageCoordinates.HeightInMicrons,
					PositionPixel00 = new Position {X = image.ImageCoordinates.TopLeft.X, Y = image.ImageCoordinates.TopLeft.Y, Z = image.ImageCoordinates.TopLeft.Z},
					RotationInRad = image.ImageCoordinates.RotationInRad,
				};
				transformationsToSaveList.Add((imageEntry.TransformationFileName, imageTransformationEntry));
				resultList.Add(imageEntry);
				i++;
			}
			return resultList;
		}

		/// <summary>
		/// Import rejects any file whose header version differs from
		/// ImportExportSettings.XmlFileVersion.
		/// </summary>
		private static Header createHeader()
		{
			return new Header
			{
				FileVersion = ImportExportSettings.XmlFileVersion,
				SoftwareName = "ElvoTra ParticleScout",
				SoftwareVersion = getSoftwareVersion()
			};
		}

		/// <summary>
		/// The particle name becomes ParticleId and the prefix of its file names. For example,
		/// particle "P7" gives "P7_Preview.png", "P7_Transformation.xml" and "P7_Spectrum_1.txt".
		/// </summary>
		private Particle createParticle(ElvoTra.ParticleScout.Data.Particle particle)
		{
			var resultParticle = new Particle();
			resultParticle.ParticleId = particle.Name;
			// The image and transformation file names are set only together. Import loads a
			// preview only when both are present.
			if (particle.PreviewImage != null)
			{
				var particleImageFileName = particle.Name + "_Preview" + ImportExportSettings.ImageFileExtension;
				imageToSaveList.Add((particleImageFileName, particle.PreviewImage.RgbMat));
				resultParticle.ParticleImageFileName = particleImageFileName;
				var particleTransformationFileName = particle.Name + "_Transformation" + ImportExportSettings.XmlFileExtension;
				resultParticle.ParticleTransformationFileName = particleTransformationFileName;
				var imageCoordinates = particle.PreviewImage.ImageCoordinates;
				var particleTransformation = new Transformation
				{
					Width = imageCoordinates.WidthInMicrons,
					Height = imageCoordinates.HeightInMicrons,
					PositionPixel00 = new Position { X = imageCoordinates.TopLeft.X, Y = imageCoordinates.TopLeft.Y, Z = imageCoordinates.TopLeft.Z },
					RotationInRad = imageCoordinates.RotationInRad,
				};
				transformationsToSaveList.Add((particleTransformationFileName, particleTransformation));
			}
			// Every property is written as a name, unit and value entry, which import turns back
			// into a DoubleProperty.
			resultParticle.Properties = particle.Properties.GetAllProperties()
				.Select(property => ZeissDataExchangeExport.convertDoubleProperty(property)).Where(property => property != null).ToList();
			
			// Missing bounding box, contour or center point leave the matching XML field null, and
			// import skips fields that are null.
			if (particle.BoundingBox != null)
			{
				resultParticle.BoundingBox = convertToBoundingBox(particle.BoundingBox);
			}
			if (particle.Contour != null)
			{
				resultParticle.ContourPointsOrNull = convertToPositionList(particle.Contour.ContourPoints);
			}
			// The visual center point is stored as MeasurementPosition, and import maps it back to
			// VisualCenterPoint.
			if (particle.VisualCenterPoint != null)
			{
				resultParticle.MeasurementPosition = convertToPosition(particle.VisualCenterPoint);
			}
			resultParticle.SpectrumList = createSpectrumList(resultParticle.ParticleId, particle.ParticleSpectrumList);
			return resultParticle;
		}

		/// <summary>
		/// The counter grows only for written spectra, so null spectra leave no gaps. The list [s,
		/// null, s] gives _Spectrum_1 and _Spectrum_2.
		/// </summary>
		private List<Spectrum> createSpectrumList(string particleName, List<SpectrumAndMaterial> spectrumList)
		{
			var resultList = new List<Spectrum>();
			var i = 1;
			foreach (var spectrumAndMaterial in spectrumList)
			{
				if (spectrumAndMaterial.Spectrum == null)
				{
					continue;
				}
				var spectrumResult = new Spectrum();
				var spectrumFileName = particleName + "_Spectrum_" + i + ImportExportSettings.SpectrumExtension;
				spectrumToSaveList.Add((spectrumFileName, spectrumAndMaterial.Spectrum));
				spectrumResult.SpectrumFileName = spectrumFileName;
				// Without a material the name stays null. Import then creates no Material, and it
				// reads a search result only when a material name exists.
				spectrumResult.SpectrumMaterial = spectrumAndMaterial.Material?.Name;
				if (spectrumAndMaterial.Material?.DatabaseSearchResult != null)
				{
					var databaseSearchResult = spectrumAndMaterial.Material.DatabaseSearchResult;
					spectrumResult.DatabaseSearchResult = new DatabaseSearchResult
					{
						SpectrumHQI = databaseSearchResult.HQI,
						DatabaseIdentifier = new ZeissDatabaseIdentifier {DatabaseID = databaseSearchResult.ID.DatabaseID, SampleID = databaseSearchResult.ID.SampleID, SpectrumID = databaseSearchResult.ID.SpectrumID}
					};
				}
				resultList.Add(spectrumResult);
				i++;
			}
			return resultList;
		}

		/// <summary>
		/// Reads the file version resource of the executing assembly.
		/// </summary>
		private static string getSoftwareVersion()
		{
			return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
		}

		private static ParticlePropertyDouble convertDoubleProperty(DoubleProperty aProperty)
		{
			return new ParticlePropertyDouble
			{
				Name = aProperty.PropertyDescription.Name,
				Unit = aProperty.PropertyDescription.Unit,
				Value = aProperty.Value,
			};
		}
		
		private static List<Position> convertToPositionList(List<RealPositionMicrons> positionList)
		{
			return positionList.Select(convertToPosition).ToList();
		}

		private static BoundingBox convertToBoundingBox(RealBoundingBox boundingBox)
		{
			return new BoundingBox { LeftTop = convertToPosition(boundingBox.LeftTop), RightBottom = convertToPosition(boundingBox.RightBottom) };
		}

		private static Position convertToPosition(RealPositionMicrons position)
		{
			return new Position { X = position.X, Y = position.Y, Z = position.Z };
		}
	}

	/// <summary>
	/// Thrown by the import when the project header version does not match.
	/// </summary>
	public class ImportExportException : Exception
	{
		public ImportExportException(string message)
			: base(message)
		{
		}
	}
}
