/*
 * Writes one component analysis into an HDF5 file as a data element group holding a "Basis
 * Spectra" subgroup and a "Weight Factors" subgroup. The spectra subgroup has a 2-D float dataset
 * shaped [components, spectrum points]. The weight subgroup has a 4-D float dataset shaped
 * [components, Z, Y, X]. Each subgroup also gets a transformation stack, and the spectra dataset
 * may get an excitation-wavelength attribute. The weight subgroup may also get portable CS info.
 * The constructor builds this whole layout first; callers then fill the datasets piece by piece
 * through hyperslab writes. Dispose releases the subgroup ids before the base element group.
 */
using ElvoTra.ImportExportExchange;
using System.Collections.Generic;
using System.Linq;
using HDF.PInvoke;


namespace ElvoTra.HDF5ImportExport
{
  public sealed class ComponentAnalysisWriter : DataElementWriter, IComponentAnalysisWriter
  {
	internal const string ComponentAnalysisTypeName = "ComponentAnalysis";
	internal const string ComponentAnalysisGroupName = "Component Analysis";
	internal const string ComponentSpectraGroupName = "Basis Spectra";
	internal const string ComponentCubesGroupName = "Weight Factors";

	private readonly ComponentAnalysis componentAnalysis;

	/// <summary>
	/// Stays null when there are no components or no spectrum size, and the spectrum attributes are
	/// then skipped; set only in the constructor.
	/// </summary>
	private readonly DatasetAndGroupIds ComponentSpectraIDs;
	private readonly DatasetAndGroupIds ComponentCubesIDs;
        
	internal ComponentAnalysisWriter(
	  ComponentAnalysis ca, HDF5GroupId groupId)
	  : base(ComponentAnalysisTypeName, ComponentAnalysisGroupName, groupId)
	{
	  componentAnalysis = ca;
	  // The base constructor has already created DataElementGroupID, so both subgroups nest inside
	  // the element group.
	  ComponentSpectraIDs = MakeSpectraGroupAndDataset(componentAnalysis, DataElementGroupID);
	  if (ComponentSpectraIDs != null)
	  {
		WriteSpectraTransformationList(componentAnalysis, ComponentSpectraIDs.GroupId);
		DefineSpectraExcitationWavelength(componentAnalysis, ComponentSpectraIDs.DatasetId);
	  }
 	  ComponentCubesIDs = MakeCubesGroupAndDataset(componentAnalysis, DataElementGroupID);
	  if (ComponentCubesIDs != null)
	  {
		WriteCubesTransformationList(componentAnalysis, ComponentCubesIDs.GroupId);
                if (ca.PortableCS != null)
                  PortableCSInfoWriter.Write(ca.PortableCS, ComponentCubesIDs.GroupId);
      }
    }

    /// <summary>
    /// Guards against releasing the HDF5 ids a second time when Dispose is called more than once.
    /// </summary>
    bool disposed;
	public override void Dispose()
	{
      if (!disposed)
      {
        // Child subgroup and dataset ids are released before the parent element group.
        ComponentSpectraIDs?.Dispose();
        ComponentCubesIDs?.Dispose();
        base.Dispose();
      }
      disposed = true;
    }

	public void WriteComponentSpectrum(int componentIndex, float[] spectrumData) 
	{
	  ComponentAnalysisHelper.ThrowWhenComponentIndexDoesNotMatch(componentAnalysis, componentIndex);
	  // The spectrum length must equal SpectrumSize exactly; with a size of 512 only a float[512]
	  // passes.
	  ThrowWhenSpectrumParametersDontMatch(componentAnalysis.SpectraInfo?.Trans.SpectrumSize, spectrumData);
	  using (
		HDF5DataspaceId spectraWriteSpace = H5WW.GetDataspace(ComponentSpectraIDs.DatasetId))
	  {
		// Selects one full row of the [components, points] dataset; with componentIndex 2 and 512
		// points, start {2,0} and count {1,512} overwrite spectrum 2 only.
		H5S.select_hyperslab(
		  spectraWriteSpace.ID, H5S.seloper_t.SET,
		  start: new[] { (ulong)componentIndex, 0UL },
		  stride: null,
		  count: new[] { 1UL, (ulong)spectrumData.Length },
		  block: null);
		H5WW.WriteToDataset(
		  spectrumData, ComponentSpectraIDs.DatasetId, spectraWriteSpace);
	  }
	}

	public static void ThrowWhenSpectrumParametersDontMatch(
      int? spectrumSize, float[] spectrumData)
    {
      if (!spectrumSize.HasValue)
        throw new System.Exception("Component Analysis Spectrum Size not defined");
      if (spectrumData.Length != spectrumSize.Value)
      {
        throw new System.ArgumentOutOfRangeException(
          $"{nameof(spectrumData)}[{spectrumData.Length}] != {spectrumSize.Value}");
      }
	}

	public void WriteComponentCubeLines(int componentIndex, int startLine, int nrOfLines, int z, float[] lineData)
	{
	  ComponentAnalysisHelper.ThrowWhenComponentIndexDoesNotMatch(componentAnalysis, componentIndex);
	  // The cube size from CubeTrans sets the X extent of the selection below.
	  CubeSize cubeSize = componentAnalysis.CubeTrans?.CubeSize;
	  ComponentAnalysisHelper.ThrowWhenCubeParametersDontMatch(cubeSize, startLine, nrOfLines, z, lineData);
	  using (
		HDF5DataspaceId cubeDataSpace = H5WW.GetDataspace(ComponentCubesIDs.DatasetId))
	  {
		H5S.select_hyperslab(
		  cubeDataSpace.ID, H5S.seloper_t.SET,
		  start: new[] { (ulong)componentIndex, (ulong)z, (ulong)startLine, 0UL },
		  stride: null,
		  count: new[] { 1u, 1u, (ulong)nrOfLines, (ulong)cubeSize.SizeX },
		  block: null);
		H5WW.WriteToDataset(
		  lineData, ComponentCubesIDs.DatasetId, cubeDataSpace);
	  }
    }

	/// <summary>
	/// One float element-type provider is shared by both datasets.
	/// </summary>
	static readonly DatasetTypeIdProvider typeIdProvider = new DatasetTypeIdProvider(HDF5DataTypeProvider<float>.HDF5Type);

	private static DatasetAndGroupIds MakeSpectraGroupAndDataset(
	  ComponentAnalysis ca, HDF5GroupId componentAnalysisGroup)
	{
	  int nrOfComponents = ca.Components.Length;
	  int? nrOfSpectrumPoints = ca.SpectraInfo?.Trans.SpectrumSize;
	  // Returning null here makes the constructor skip the spectra transformation list and the
	  // wavelength attribute.
	  if (nrOfComponents == 0 || !nrOfSpectrumPoints.HasValue)
		return null;

	  using (var spectraGroupId = H5WW.CreateNewGroup(componentAnalysisGroup, ComponentSpectraGroupName, 0, 0, 0))
	  {
		return h5oiwtFile.MakeDatasetInGroup(spectraGroupId, new[] { nrOfComponents, nrOfSpectrumPoints.Value }, typeIdProvider);
      }
	} // MakeSpectraGroupAndDataset

	/// <summary>
	/// Adds the attribute only when an excitation wavelength is set; otherwise the dataset has no
	/// such attribute.
	/// </summary>
	private static void DefineSpectraExcitationWavelength(ComponentAnalysis ca, HDF5DatasetId dataSetId)
	{
	  double? wl = ca.SpectraInfo?.ExcitationWavelength;
	  if (wl != null)
	  {
		h5oiwtFile.AddAttributeValue(dataSetId, "ExcitationWavelength", wl.Value);
	  }
	}


	private static DatasetAndGroupIds MakeCubesGroupAndDataset(
	  ComponentAnalysis ca, HDF5GroupId componentAnalysisGroup)
	{
	  int nrOfComponents = ca.Components.Length;
	  CubeSize cubeSz = ca.CubeTrans?.CubeSize;
	  if (nrOfComponents == 0 || cubeSz == null)
		return null;

      using (var cubeGroupId = H5WW.CreateNewGroup(componentAnalysisGroup, ComponentCubesGroupName, 0, 0, 0))
      {
        // Dimension order after the component axis is Z, Y, X; the cube sizes are cast to int for
        // the shape.
        return h5oiwtFile.MakeDatasetInGroup(cubeGroupId, new[] { nrOfComponents, (int)cubeSz.SizeZ, (int)cubeSz.SizeY, (int)cubeSz.SizeX }, typeIdProvider);
      }
	} // MakeCubesGroupAndDataset

	private static void WriteSpectraTransformationList(
	  ComponentAnalysis ca, HDF5GroupId groupId)
	{
	  SpectrumTransformation spectraTransf = ca.SpectraInfo?.Trans;
	  if (spectraTransf == null)
		return;
	  string[] componentNames = ca.Components
		.Select(x => x.Name)
		.ToArray();
	  string[] spectraUnitNames = GetSpectraUnits(ca);
	  // If any unit is missing, nothing is written and the group gets no transformation stack.
	  if (componentNames == null || spectraUnitNames == null)
		return;
	  // The stack order is the spectrum transformation first, then an items transformation that
	  // pairs each component name with its unit.
	  TransformationWriter.WriteTransformationStack(
		new List<TransformationBase> { 
                    spectraTransf, 
                    new ItemsTransformation(componentNames, spectraUnitNames)
                }, 
            groupId);
	} // WriteSpectraTransformationList


	private static void WriteCubesTransformationList(
	  ComponentAnalysis ca, HDF5GroupId groupId)
	{
	  SpaceTransformation cubeTransf = ca.CubeTrans;
	  if (cubeTransf == null)
		return;
	  string[] componentNames = ca.Components
		.Select(x => x.Name)
		.ToArray();
	  string[] cubeUnitNames = GetCubesUnits(ca);
	  if (componentNames == null || cubeUnitNames == null)
		return;
	  TransformationWriter.WriteTransformationStack(
		new List<TransformationBase> { cubeTransf, new ItemsTransformation(componentNames, cubeUnitNames) }, groupId);
	} // WriteCubesTransformationList

	private static string[] GetSpectraUnits(ComponentAnalysis ca)
	{
	  string[] units = ca.Components.Select(x => x.Spectrum?.ZUnit).ToArray();
	  // Returns null when there are no components or any component lacks a spectrum or its unit;
	  // for example, three components where one has no Spectrum give null.
	  if (units.Count() == 0 || units.Any(x => x == null))
		return null;
	  return units;
	} // GetSpectraUnits

	private static string[] GetCubesUnits(ComponentAnalysis ca)
	{
	  // Same rule as the spectra units, but it reads each component's Cube unit.
	  string[] units = ca.Components.Select(x => x.Cube?.ZUnit).ToArray();
	  if (units.Count() == 0 || units.Any(x => x == null))
		return null;
	  return units;
	} // GetCubesUnits
  }

} // NameSpace ElvoTra.HDF5ImportExport
