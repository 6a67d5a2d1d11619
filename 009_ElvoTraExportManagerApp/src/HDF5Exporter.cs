/*
 * Writes one HDF5 file from an HDF5Data bundle. Sections go in a fixed order inside a single using
 * block: micrographs, topography, single spectra, then the component analysis. A null bitmap
 * array, a null topography image or a null spectrum array each skips its section, and an empty
 * component array skips the component analysis. Each section first builds metadata objects (space
 * transformation, spectrum transformation, portable coordinate-system info), then streams pixel or
 * spectrum data through a writer obtained from the file. Data comes through GetDataOrLoad or
 * GetRGBDataOrLoad.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.WipFileReader;
using ElvoTra.HDF5ImportExport;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.ExportManagerApp
{
	class HDF5Exporter
	{
		public record HDF5Data(TDBitmap[] Bitmaps, TDImage TopoImage, TDGraph[] SingleSpectra, HDF5Component[] Components);
		public record HDF5Component(string Name, TDGraph Spectrum, TDImage[] ImageStack);

		public static void CreateComponentsAndBitmapHDF5File(HDF5Data aData, string aFileName)
		{
			using (h5oiwtFile h5file = h5oiwtFile.CreateWritable(aFileName))
			{
				writeBitmaps(h5file, aData.Bitmaps);
				writeTopographyImage(h5file, aData.TopoImage);
				writeSpectra(h5file, aData.SingleSpectra);
				writeComponents(h5file, aData.Components);
			}
		}

		private static void writeComponents(h5oiwtFile aH5File, HDF5Component[] aHDF5Components)
		{
			// An empty array returns before any component analysis group is added to the file.
			if (!aHDF5Components.Any())
				return;

			// The index is passed along so that unnamed components get a 1-based default name.
			var components = aHDF5Components.Select((comp, index) => createComponent(index, comp)).ToArray();
			// Null entries are dropped, so positions in these lists count only components that
			// have data: if A and C have spectra and B does not, C's spectrum sits at position 1.
			var spectra = aHDF5Components.Select(x => x.Spectrum).NotNull().ToList();
			var stacks = aHDF5Components.Select(x => x.ImageStack).NotNull().ToList();

			// Coordinate-system info comes only from the first image of the first stack. It is
			// null when there is no stack or that image has none.
			var portableCSString = stacks.FirstOrNull()?.FirstOrNull()?.SpaceTrans?.PortableCSString;
			var portableCSDto = createPortableCSDto(portableCSString);
			ComponentSpectraInfo compSpectra = null;
			if (spectra.Any())
			{
				var firstSpectrum = spectra.First();
				// The first spectrum's axis transformation and excitation wavelength describe the
				// spectra of all components.
				compSpectra = new ComponentSpectraInfo(createSpectrumTrans(firstSpectrum), firstSpectrum.SpectralXInt?.ExcitationWavelength);
			}

			SpaceTransformation cubeSpectraSpaceTrans = null;
			if (stacks.Any())
			{
				cubeSpectraSpaceTrans = getFirstOrStackTrans(stacks);
			}

			var componentAnalysis = new ComponentAnalysis(components, cubeSpectraSpaceTrans, compSpectra, portableCSDto);
			// The analysis writer is disposed only after every spectrum and cube layer has been
			// written.
			using (var componentAnalysisWriter = aH5File.AddComponentAnalysis(componentAnalysis))
			{
				writeComponentSpectra(spectra, componentAnalysisWriter);
				writeImageStacks(stacks, componentAnalysisWriter);
			}
		}

		private static Component createComponent(int aIndex, HDF5Component aComp)
		{
			var name = aComp.Name ?? "";
			// A null or whitespace name becomes a default, e.g. index 2 gives "Component 3".
			if (string.IsNullOrWhiteSpace(name))
				name = "Component " + (aIndex + 1);

			ComponentSpectrum spectrum = null;
			if (aComp.Spectrum != null)
				spectrum = new ComponentSpectrum(aComp.Spectrum.ZInterpretation?.UnitName ?? "a.u.");

			ComponentCube componentCube = null;
			if (aComp.ImageStack != null)
				componentCube = new ComponentCube(aComp.ImageStack.First().ZInterpretation?.UnitName ?? "a.u.");

			return new Component(name, spectrum, componentCube);
		}

		private static SpectrumTransformation createSpectrumTrans(TDGraph aSpectrum)
		{
			return new SpectrumTransformation(aSpectrum.SizeGraph, aSpectrum.SpectralXTrans.Polynom);
		}

		private static SpaceTransformation getFirstOrStackTrans(List<TDImage[]> aImageStacks)
		{
			var imageStack = aImageStacks.First();
			// A one-image stack uses that image's own space transformation. A longer stack uses a
			// combined stack transformation.
			return imageStack.Length == 1
				? SpaceTransConverter.CreateHDF5SpaceTrans(imageStack.First())
				: SpaceTransConverter.CreateHDF5StackTrans(imageStack);
		}

		private static void writeComponentSpectra(List<TDGraph> aSpectra, ComponentAnalysisWriter w)
		{
			for (var i = 0; i < aSpectra.Count; i++)
			{
				var spec = aSpectra[i];
				w.WriteComponentSpectrum(i, spec.GetDataOrLoad());
			}
		}

		private static void writeImageStacks(List<TDImage[]> aImageStacks, ComponentAnalysisWriter w)
		{
			for (var i = 0; i < aImageStacks.Count; i++)
			{
				var imageStack = aImageStacks[i];
				for (var k = 0; k < imageStack.Length; k++)
				{
					var im = imageStack[k];
					// Writes rows 0 to Height of image k as layer k of cube i.
					w.WriteComponentCubeLines(i, 0, im.ImageSize.Height, k, im.GetDataOrLoad());
				}
			}
		}

		private static void writeBitmaps(h5oiwtFile aH5File, TDBitmap[] aTDBitmaps)
		{
			// Only null skips this section. An empty array still adds an empty micrograph list.
			if (aTDBitmaps == null)
				return;
			using (var w = aH5File.AddMicrographList())
			{
				foreach (var im in aTDBitmaps)
				{
					var portableCSDto = createPortableCSDto(im.SpaceTrans?.PortableCSString);
					var mic = new Micrograph(SpaceTransConverter.CreateHDF5SpaceTrans(im), im.Caption, portableCSDto);

					// Each micrograph writer is disposed before the next micrograph is added.
					using (var micWriter = w.AddMicrograph(mic))
						micWriter.WriteRGBImageLines(0, im.ImageSize.Height, im.GetRGBDataOrLoad());
				}
			}
		}

		private static void writeTopographyImage(h5oiwtFile aH5File, TDImage aTDImage)
		{
			if (aTDImage == null)
				return;

			var spaceTrans = SpaceTransConverter.CreateHDF5SpaceTrans(aTDImage);
			var portableCSDto = createPortableCSDto(aTDImage.SpaceTrans?.PortableCSString);
			var topo = new Topography(spaceTrans, aTDImage.Caption, portableCSDto);
			using (var tw = aH5File.AddTopography(topo))
				tw.WriteImageLines(0, aTDImage.ImageSize.Height, aTDImage.GetDataOrLoad());
		}

		private static void writeSpectra(h5oiwtFile aH5File, TDGraph[] aSingleSpectra)
		{
			if (aSingleSpectra == null)
				return;
			// All spectrum objects are built before the writer opens, then added in one call.
			var specs = aSingleSpectra.Select(x => createSingleSpectrumDto(x)).ToList();
			using (var w = aH5File.AddSingleSpectra())
				w.AddSpectra(specs);
		}

		private static Spectrum createSingleSpectrumDto(TDGraph x)
		{
			var spaceTrans = SpaceTransConverter.CreateHDF5SpaceTrans(x);
			var specTrans = createSpectrumTrans(x);
			var portableCSDto = createPortableCSDto(x.SpaceTrans.PortableCSString);
			return new Spectrum(x.GetDataOrLoad(), spaceTrans, specTrans, x.Caption,
				x.ZInterpretation?.UnitName ?? "a.u.", x.SpectralXInt?.ExcitationWavelength, portableCSDto);
		}

		private static PortableCSInfo createPortableCSDto(string aPortableCSString)
		{
			// A null string yields no coordinate-system info, and that null is passed on to the
			// metadata objects.
			if (aPortableCSString == null)
				return null;
			var x = PortableCSFromStringConverter.FromMetaDataString(aPortableCSString);
			return new PortableCSInfo(x.Marker1.ToArray(), x.Marker2.ToArray(), x.Marker3.ToArray(),
				x.SessionID, "");
		}
	}
}
