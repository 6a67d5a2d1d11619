/*
 * Stores an items transformation in an HDF5 node. After the base dimension data it writes a
 * property count, the property names Caption and Unit, and a two-dimensional string table with one
 * row per item holding its caption and unit. Both string datasets share one variable-length UTF-8
 * string type, which is released once writing ends.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
	public static class ItemsTransformationWriter
	{
		public static void Write(this ItemsTransformation itemsTransformation, HDF5Id aNodeId)
		{
			TransformationWriter.WriteTransformationBase(itemsTransformation, aNodeId);

			var propertyNames = new List<string>()
			{
				"Caption",
				"Unit",
			};

			// The row count comes from the first dimension size, so ItemCaptions and ItemUnits
			// must each have at least that many entries.
			var properties = Enumerable.Range(0, itemsTransformation.DimensionSizes.First()).Select(i =>
				new List<string>() { itemsTransformation.ItemCaptions[i], itemsTransformation.ItemUnits[i] })
				.ToList();

			WritePropertiesDatasets(aNodeId, propertyNames, properties);
		}

		internal const string NumberOfProperiesDSetName = "Number of Properties";
		internal const string PropertiesNamesDSetName = "Property Names";
		internal const string PropertiesLUTDSetName = "Property LUT";

		private static void WritePropertiesDatasets(HDF5Id aNodeId, IEnumerable<string> propertyNames, IEnumerable<List<string>> properties)
		{
			// If any row's length differs from the number of names, nothing beyond the base data
			// is written, and no error is raised.
			if (properties.Any(props => props.Count() != propertyNames.Count()))
				return;

			h5oiwtFile.WriteDataValue(aNodeId, NumberOfProperiesDSetName, propertyNames.Count());
			using (var strTypeProvider = new VariableLengthUTF8StringTypeProvider())
			{
				h5oiwtFile.MakeStringsDatasetAndWrite(aNodeId, PropertiesNamesDSetName, propertyNames, new DatasetTypeIdProvider(strTypeProvider.GetTypeId));
				WritePropertiesLUT(properties, new DatasetTypeIdProvider(strTypeProvider.GetTypeId), aNodeId);
			}
		}

		private static void WritePropertiesLUT(IEnumerable<List<string>> propertiesValues, DatasetTypeIdProvider typeIdProvider, HDF5Id nodeId)
		{
			// The table's shape is the row count by the first row's length. For example, 3 items
			// with 2 properties give a 3x2 dataset, filled row by row.
			using (var dspace = H5WW.CreateFixedArrayDataspace(2, new int[] { propertiesValues.Count(), propertiesValues.First().Count() }))
			{
				using (var dspaceId = H5WW.CreateDataset(nodeId, PropertiesLUTDSetName, typeIdProvider, dspace))
					h5oiwtFile.WriteStrings(dspaceId, propertiesValues.SelectMany(x => x), typeIdProvider);
			}
		}
	}
}
