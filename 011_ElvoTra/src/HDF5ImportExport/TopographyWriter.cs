/*
 * Creates a topography data element in HDF5 and fills its float dataset line by line. The
 * constructor creates the dataset sized z by y by x and writes the space transformation as a
 * one-entry transformation stack. It then adds caption and unit attributes and, when present,
 * coordinate system info. WriteImageLines writes rows into plane 0, and Dispose releases the
 * dataset ids before the base element's resources.
 */
using System;
using System.Collections.Generic;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
	public sealed class TopographyWriter : DataElementWriter, ITopographyWriter
	{
		internal TopographyWriter(Topography aTopography, HDF5GroupId rootNode)
			: base(TopographyTypeName, TopographyTypeName, rootNode)
		{
			this.topography = aTopography;

			this.TopographyIds = h5oiwtFile.MakeDatasetInGroup(this.DataElementGroupID
				, new int[] { this.topography.SpaceTransformation.CubeSize.SizeZ
					, this.topography.SpaceTransformation.CubeSize.SizeY
					, this.topography.SpaceTransformation.CubeSize.SizeX }
				, DataTypeIdProvider);

			TransformationWriter.WriteTransformationStack(
				new List<TransformationBase> { this.topography.SpaceTransformation }, this.TopographyIds.GroupId);

			h5oiwtFile.AddUTF8StringAttribute(this.TopographyIds.DatasetId, TensorFieldCaptionAttributeName, this.topography.Caption);
			// The unit is fixed at micrometres, matching the unit that ITopographyWriter states.
			h5oiwtFile.AddUTF8StringAttribute(this.TopographyIds.DatasetId, TensorFieldUnitAttributeName, "µm");
			// The pattern match skips the coordinate system info when it is null.
			if(aTopography.PortableCSInfo is PortableCSInfo csInfo)
				PortableCSInfoWriter.Write(csInfo, this.TopographyIds.GroupId);
		}

		public override void Dispose()
		{
			if (!this.disposed)
			{
				this.TopographyIds.Dispose();
				base.Dispose();
			}

			this.disposed = true;
		}

		public void WriteImageLines(int startLine, int nrOfLines, float[] imageLineData)
		{
			if (startLine < 0 || nrOfLines <= 0)
				throw new ArgumentOutOfRangeException("startLine & nrOfLines must be >(=) 0");

			if (startLine + nrOfLines > this.topography.SpaceTransformation.CubeSize.SizeY)
				throw new ArgumentOutOfRangeException("startLine + nrOfLines must be <= image Cube Y");

			// The data must cover whole lines: for example, 3 lines of width 100 need exactly 300
			// values.
			if (nrOfLines * this.topography.SpaceTransformation.CubeSize.SizeX != imageLineData.Length)
				throw new ArgumentOutOfRangeException("invalid data length");

			using (var dSpace = H5WW.GetDataspace(this.TopographyIds.DatasetId))
			{
				// Only plane 0 is selected, so when SizeZ is above 1 the other planes are never
				// written by this method.
				HDF.PInvoke.H5S.select_hyperslab(dSpace.ID, HDF.PInvoke.H5S.seloper_t.SET
					, new ulong[] { 0, (ulong)startLine, 0 }
					, null
					, new ulong[] { 1, (ulong)nrOfLines, (ulong)this.topography.SpaceTransformation.CubeSize.SizeX }
					, null);
				H5WW.WriteToDataset(imageLineData, this.TopographyIds.DatasetId, dSpace, null);
			}
		}

		public const string TopographyTypeName = "Topography";

		private readonly Topography topography;
		private readonly DatasetAndGroupIds TopographyIds;
		private bool disposed = false;
		private static readonly DatasetTypeIdProvider DataTypeIdProvider 
			= new DatasetTypeIdProvider(HDF5DataTypeProvider<float>.HDF5Type);
	}
}
