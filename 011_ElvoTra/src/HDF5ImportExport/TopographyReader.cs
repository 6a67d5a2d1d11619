/*
 * Opens a stored topography and reads its image line by line. The constructor finds the dataset
 * and group inside the named group, reads their transformation stack, requires exactly one space
 * transformation, and builds the Topography with its caption and coordinate system info.
 * ReadImageLines then selects rows of plane 0, and Dispose releases the held ids once.
 */
using System;
using System.Linq;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
	public sealed class TopographyReader: ITopographyReader, IDisposable
	{
		internal TopographyReader(HDF5GroupId rootGroup, string groupName)
		{
			// Only the ids found inside are kept; the named group itself is closed again right
			// away.
			using (var containingGroup = H5WW.OpenExistingGroup(rootGroup, groupName))
				TopographyIds = h5oiwtFile.FindDatasetInGroup(containingGroup) ?? throw new Exception($"Group / Dataset of Topography {groupName} not found");

			var transformations = h5oiwtFile.ReadTransformationStack(TopographyIds.GroupId).ToList();
			SpaceTransformation spaceTransformation;
			try
			{
				// Single throws both when there is no space transformation and when there are
				// several, and either case becomes a file exception.
				spaceTransformation = (SpaceTransformation)transformations.Single(t => t is SpaceTransformation);
			}
			catch (InvalidOperationException)
			{
				throw new HDF5WITFileException($"Space Transformation of Topography {groupName} not found");
			}

			// Without a Caption attribute, the group name serves as the caption.
			var topographyCaption = h5oiwtFile.ReadUTF8Attribute(TopographyIds.DatasetId, "Caption") ?? groupName;
			var csInfo = PortableCSInfoReader.Read(TopographyIds.GroupId);
			this.Topography = new Topography(spaceTransformation, topographyCaption, csInfo);
		}

		public void Dispose()
		{
			if (!this.disposed)
				this.TopographyIds.Dispose();

			this.disposed = true;
		}

		public Topography Topography { get; }

		public float[] ReadImageLines(int startLine, int nrOfLines)
		{
			if (startLine < 0 || nrOfLines <= 0)
				throw new ArgumentOutOfRangeException("startLine & nrOfLines must be >(=) 0");

			if (startLine + nrOfLines > this.Topography.SpaceTransformation.CubeSize.SizeY)
				throw new ArgumentOutOfRangeException("startLine + nrOfLines must be <= image Cube Y");

			using (var diskSpace = H5WW.GetDataspace(this.TopographyIds.DatasetId))
			{
				// Selects a block in plane 0 starting at row startLine. For example, startLine 4,
				// nrOfLines 2 and SizeX 100 select rows 4 and 5, giving 200 floats.
				HDF.PInvoke.H5S.select_hyperslab(diskSpace.ID, HDF.PInvoke.H5S.seloper_t.SET
					, new ulong[] { 0, (ulong)startLine, 0 }
					, null
					, new ulong[] { 1, (ulong)nrOfLines, (ulong)Topography.SpaceTransformation.CubeSize.SizeX }
					, null);
				return H5WW.ReadFromDataset<float>(this.TopographyIds.DatasetId, diskSpace, null);
			}
		}

		private bool disposed;

		private readonly DatasetAndGroupIds TopographyIds;
	}
}
