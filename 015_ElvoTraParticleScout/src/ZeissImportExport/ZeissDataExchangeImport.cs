/*
 * Reads a project archive back into particles and overview images. Import loads the whole zip into
 * memory and deserializes the root project XML. It rejects any header version other than the
 * current setting, then loads overview images and particles in order. Before each one it checks
 * for cancellation and advances one progress step. Every image is paired with its transformation
 * XML to rebuild its coordinates. Particles also get their preview, spectra, contour, measurement
 * position and bounding box when these are present.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using OpenCvSharp.Extensions;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.SpectrumImporter;
using ElvoTra.ParticleScout.Data;
using ElvoTra.TrueMatch.Contracts;
using Material = ElvoTra.ParticleScout.Data.Material;
using Image = ElvoTra.ParticleScout.ZeissImportExport.Image;
using Transformation = ElvoTra.ParticleScout.ZeissImportExport.Transformation;

namespace ElvoTra.ParticleScout.ZeissImportExport
{
	/// <summary>
	/// Stores the given lists as they are. It is the common result of import and the input of
	/// export.
	/// </summary>
	public class ZeissProject
	{
		public ZeissProject(List<Data.Particle> aParticleList, List<RgbImageWithCoordinates> aImages)
		{
			ParticleList = aParticleList;
			Images = aImages;
		}

		public List<Data.Particle> ParticleList { get; }

		public List<RgbImageWithCoordinates> Images { get; }
	}

	public static class ZeissDataExchangeImport
	{
		public static ZeissProject Import(string projectFileName, IProgress<IProgressReportPercentage> aProgress, System.Threading.CancellationToken ct)
		{
			using (var reader = new ZipFileInMemoryReader()) 			// Reading seems to work much faster with entire zip-file loaded into memory
			{
				((IFileSystemReader)reader).Init(projectFileName);
				// A null subfolder reads from the archive root, where the exporter writes the
				// project file.
				var project = readProjectFile(((IFileSystemReader)reader).ReadFile(ZeissDataExchangeConsts.ProjectFileName, null));
				verifyProjectFileVersion(project);
				// Progress counts overview images and particles, not files, so loading spectra and
				// previews does not advance it.
				var stepReporter = new ProgressReportSteps(project.ImageList.Count + project.ParticleList.Count, aProgress);
				var loadedImages = loadImages(reader, project.ImageList, stepReporter, ct);
				var loadedParticles = loadParticles(reader, project.ParticleList, stepReporter, ct);
				return new ZeissProject(loadedParticles, loadedImages.Select(x=> new RgbImageWithCoordinates(x.Image, x.ImageCoordinates)).ToList());
			}
		}

		private static Project readProjectFile(Stream projectFileStream)
		{
			var serializer = new XmlSerializer(typeof(Project));
			return (Project)serializer.Deserialize(projectFileStream);
		}

		private static void verifyProjectFileVersion(Project aProject)
		{
			if (aProject.Header.FileVersion != ImportExportSettings.XmlFileVersion)
			{
				throw new ImportExportException("Invalid file version. Version = " + aProject.Header.FileVersion + ", Expected: " + ImportExportSettings.XmlFileVersion);
			}
		}

		private static List<Data.Particle> loadParticles(IFileSystemReader reader, List<ZeissImportExport.Particle> importParticleList, ProgressReportSteps aStepReporter, System.Threading.CancellationToken ct)
		{
			var particleList = new List<Data.Particle>();
			foreach (var importParticle in importParticleList)
			{
				ct.ThrowIfCancellationRequested();
				aStepReporter.CurrentStep++;
				var particle = new Data.Particle(importParticle.ParticleId);
				// Both file names are required. A particle that has only one of them gets no
				// preview.
				if (importParticle.ParticleImageFileName != null && importParticle.ParticleTransformationFileName != null)
				{
					var imageWithCoordinates = loadImageWithCoordinates(reader, importParticle.ParticleImageFileName, importParticle.ParticleTransformationFileName);
					particle.PreviewImage = new RgbImageWithCoordinates(imageWithCoordinates.Image, imageWithCoordinates.ImageCoordinates);
				}

				// Each stored property entry becomes a DoubleProperty with its name, unit and
				// value.
				importParticle.Properties.Select(x => new DoubleProperty(x.Name, x.Unit, x.Value)).Where(x => x != null).ForEach(x => particle.Properties.AddProperty(x));
				if (importParticle.SpectrumList != null)
				{
					particle.ParticleSpectrumList.AddRange(loadSpectra(reader, importParticle.SpectrumList));
				}
				if (importParticle.ContourPointsOrNull != null)
				{
					var contourPoints = convertPositionList(importParticle.ContourPointsOrNull);
					// An empty contour list leaves the particle without a Contour.
					if (contourPoints.Any())
					{
						particle.Contour = new Contour(contourPoints);
					}
				}
				if (importParticle.MeasurementPosition != null)
				{
					particle.VisualCenterPoint = convertPosition(importParticle.MeasurementPosition);
				}
				if (importParticle.BoundingBox != null)
				{
					particle.BoundingBox = convertBoundingBox(importParticle.BoundingBox);
				}
				particleList.Add(particle);
			}
			return particleList;
		}

		/// <summary>
		/// The spectrum file is always loaded. A Material is created only when a material name
		/// exists, and the search result is attached only through that Material.
		/// </summary>
		private static List<SpectrumAndMaterial> loadSpectra(IFileSystemReader reader, List<Spectrum> spectrumList)
		{
			var resultList = new List<SpectrumAndMaterial>();
			foreach (var spectrum in spectrumList)
			{
				var result = new SpectrumAndMaterial();
				result.Spectrum = loadSpectrumFromFile(reader, spectrum.SpectrumFileName);
				if (spectrum.SpectrumMaterial != null)
				{
					Data.DatabaseSearchResult databaseSearchResult = null;
					if (spectrum.DatabaseSearchResult != null)
					{
						databaseSearchResult = new Data.DatabaseSearchResult(new DatabaseIdentifier() {DatabaseID = spectrum.DatabaseSearchResult.DatabaseIdentifier.DatabaseID, SampleID = spectrum.DatabaseSearchResult.DatabaseIdentifier.SampleID, SpectrumID = spectrum.DatabaseSearchResult.DatabaseIdentifier.SpectrumID}, spectrum.DatabaseSearchResult.SpectrumHQI);
					}
					result.Material = new Material(spectrum.SpectrumMaterial, databaseSearchResult);
				}
				resultList.Add(result);
			}
			return resultList;
		}

		private static ArbitrarySpacedRamanSpectrumDB loadSpectrumFromFile(IFileSystemReader reader, string fileName)
		{
			// Only the first spectrum the text importer returns is used. First throws when the
			// importer returns none.
			return ArbitrarySpacedHelper.FromImportedSpectrum(ElvoTraASCIIImporter.Import(reader.ReadFile(fileName, ZeissDataExchangeConsts.SubFolderSpectra)).First(), null);
		}

		/// <summary>
		/// Select is lazy, so ToList forces loading, cancellation checks and progress steps to
		/// happen now, while the reader is still open.
		/// </summary>
		private static List<ImageWithCoordinates> loadImages(IFileSystemReader reader, List<ZeissImportExport.Image> aImageList, ProgressReportSteps aStepReporter, System.Threading.CancellationToken ct)
		{
			return aImageList.Select(item =>
			{
				ct.ThrowIfCancellationRequested();
				aStepReporter.CurrentStep++;
				return loadImageWithCoordinates(reader, item.ImageFileName, item.TransformationFileName);
			}).ToList();
		}

		/// <summary>
		/// The image is read from the files subfolder and its coordinates from the transformations
		/// subfolder, under the names given in the XML.
		/// </summary>
		private static ImageWithCoordinates loadImageWithCoordinates(IFileSystemReader reader, string imageFileName, string transformationFileName)
		{
			var image = loadImage(reader, imageFileName);
			var imageCoordinates = loadTransformation(reader, transformationFileName);
			return new ImageWithCoordinates(image, imageCoordinates);
		}

		private static OpenCvSharp.Mat loadImage(IFileSystemReader reader, string imageFileName)
		{
			using (var stream = reader.ReadFile(imageFileName, ZeissDataExchangeConsts.SubFolderFiles))
			{
				return loadImageFromStream(stream);
			}
		}

		private static Data.ImageCoordinates loadTransformation(IFileSystemReader reader, string transformationFileName)
		{
			using (var stream = reader.ReadFile(transformationFileName, ZeissDataExchangeConsts.SubFolderTransformations))
			{
				var transformation = loadTransformationFromFile(stream);
				// Reverses the export: width and height in microns, the pixel (0,0) position and
				// the rotation.
				return new Data.ImageCoordinates(transformation.Width, transformation.Height, new RealPositionMicrons (transformation.PositionPixel00.X, transformation.PositionPixel00.Y, transformation.PositionPixel00.Z), transformation.RotationInRad);
			}
		}

		/// <summary>
		/// The Mat is produced inside the using block, before the bitmap and its stream are
		/// disposed.
		/// </summary>
		private static OpenCvSharp.Mat loadImageFromStream(Stream stream)
		{
			using (var bitmap = new Bitmap(stream))
			{
				return bitmap.ToMat();
			}
		}

		private static Transformation loadTransformationFromFile(Stream stream)
		{
			var serializer = new XmlSerializer(typeof(Transformation));
			return (Transformation) serializer.Deserialize(stream);
		}

		/// <summary>
		/// A null list gives an empty list, which the caller treats like a missing contour.
		/// </summary>
		private static List<RealPositionMicrons> convertPositionList(List<Position> positionListOrNull)
		{
			if (positionListOrNull == null)
			{
				return new List<RealPositionMicrons>();
			}
			return positionListOrNull.Select(convertPosition).ToList();
		}

		private static RealPositionMicrons convertPosition(Position position)
		{
			return new RealPositionMicrons (position.X, position.Y, position.Z);
		}

		private static RealBoundingBox convertBoundingBox(BoundingBox boudingBox)
		{
			return new RealBoundingBox(convertPosition(boudingBox.LeftTop), convertPosition(boudingBox.RightBottom));
		}
	}
}
