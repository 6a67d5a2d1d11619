/*
 * Writes a list of transformations into an HDF5 group, one numbered subgroup per transformation.
 * Each subgroup is tagged with the transformation's name in a type attribute and filled by the
 * writer that matches its class. WriteTransformationBase writes the dimension and dimension sizes
 * that each specific writer starts with.
 */
using System.Collections.Generic;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
	static class TransformationWriter
	{
		internal static void WriteTransformationBase(TransformationBase aTransformation, HDF5Id aNodeId)
		{
			h5oiwtFile.WriteDataValue(aNodeId, DimesionName, aTransformation.Dimension);
			h5oiwtFile.WriteDataArray(aNodeId, DimensionSizesName, aTransformation.DimensionSizes);
		}

		internal const string DimesionName = "Dimension";
		internal const string DimensionSizesName = "Dimension Sizes";
		internal const string TransformationType_AttribueName = "TransformationType";

		internal static void WriteTransformationStack(IEnumerable<TransformationBase> transformations, HDF5GroupId containingGroup)
		{
			// Numbering starts at 1, so the second transformation goes to "Transformation 2".
			var transformationIndex = 1;
			foreach(var transformation in transformations)
			{
				var groupName = $"Transformation {transformationIndex}";
				using (var transGroup = H5WW.CreateNewGroup(containingGroup, groupName))
				{
					// The stack reader switches on this attribute to choose how to read the group
					// back.
					h5oiwtFile.AddUTF8StringAttribute(transGroup, TransformationType_AttribueName, transformation.Name);
					WriteTransformation(transformation, transGroup);
				}
				transformationIndex++;
			}
		}

		static void WriteTransformation(TransformationBase transformation, HDF5GroupId transformationGroup)
		{
			// A transformation of any other class gets its group and type attribute but no data.
			switch (transformation)
			{
				case SpectrumTransformation spectrumTransformation:
					spectrumTransformation.Write(transformationGroup);
					break;
				case ItemsTransformation items:
					items.Write(transformationGroup);
					break;
				case SpaceTransformation space:
					space.Write(transformationGroup);
					break;
				case ColorTransformationRGB bitmap:
					bitmap.Write(transformationGroup);
					break;
			}
		}
	}
}
