/*
 * Bundles an HDF5 dataset handle with its group handle so that disposing the pair releases both,
 * and pairs a group name with an element type.
 */
using System;

namespace ElvoTra.HDF5ImportExport;

internal record DatasetAndGroupIds(HDF5DatasetId DatasetId, HDF5GroupId GroupId) : IDisposable
{
	public void Dispose()
	{
		GroupId.Dispose();
		DatasetId.Dispose();
	}
}

internal record class DataElementGroupDescription(string GroupName, string ElementType) { }
