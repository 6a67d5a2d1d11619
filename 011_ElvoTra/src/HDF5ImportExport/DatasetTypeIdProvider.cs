/*
 * Supplies an HDF5 type id on demand whenever a dataset is created or read.
 */
namespace ElvoTra.HDF5ImportExport
{
	delegate long DatasetTypeIdProvider();
}
