/*
 * Rebuilds an items transformation from an HDF5 group. It reads the item count and a flat string
 * table that alternates caption and unit for each item, then splits the table into the two arrays.
 */
using System;
using System.Linq;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
	public static class ItemsTransformationReader
	{
		public static ItemsTransformation Read(HDF5GroupId transformationGroup)
		{
			var nrOfDims = h5oiwtFile.ReadDataValue<int>(transformationGroup, TransformationWriter.DimensionSizesName);
			using (var strTypesProvider = new VariableLengthUTF8StringTypeProvider())
			{
				var propertiesLUT = h5oiwtFile.ReadStrings(transformationGroup, ItemsTransformationWriter.PropertiesLUTDSetName, new DatasetTypeIdProvider(strTypesProvider.GetTypeId));
				if (propertiesLUT.Count() != 2 * nrOfDims)
					throw new HDF5WITFileException($"Dataset {ItemsTransformationWriter.PropertiesLUTDSetName} must be " + $"{2 * nrOfDims} long (is {propertiesLUT.Count()})");

				// Even positions go to captions and odd positions to units. For example, with 2
				// items [c0,u0,c1,u1] yields captions [c0,c1] and units [u0,u1], because key 0 is
				// seen first.
				var splitStrings = propertiesLUT.Select((str, i) => new { str = str, i = i % 2 })
					.GroupBy(x => x.i, x => x.str, (key, strings) => strings); //each item of a group has the same key == its index%2
				var itemCaptions = splitStrings.First().ToArray();
				var itemUnits = splitStrings.Last().ToArray();

				return new ItemsTransformation(itemCaptions, itemUnits);
			}
		}
	}
}
