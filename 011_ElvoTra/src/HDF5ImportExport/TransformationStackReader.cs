/*
 * Reads the transformations stored as subgroups of an HDF5 group. Native iteration calls back for
 * each object, and every subgroup with a TransformationType attribute is opened and passed to the
 * reader for that type. Each result is added to a list that is read afterwards, while unknown
 * types and groups not found are left out silently.
 */
using System;
using System.Collections.Generic;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
	sealed class TransformationStackReader
	{
		public TransformationStackReader()
		{
		}

		void CollectTransformationGroups(HDF5GroupId groupId, string objectName)
		{
			if (!H5WW.IsGroupObject(groupId, objectName))
				return;

			var transformationType = h5oiwtFile.TryReadGroupAttribute(groupId, objectName, TransformationWriter.TransformationType_AttribueName);
			if (transformationType != null)
			{
				var transformation = ReadTransformation(groupId, objectName, transformationType);
				if (transformation != null)
					this.transformationsList.Add(transformation);
			}
		}

		static TransformationBase ReadTransformation(HDF5Id rootId, string aTransformationGroup, string transformationType)
		{
			// A result of zero means the object does not exist and a negative result means the
			// check failed; either way the group is skipped.
			if (HDF.PInvoke.H5O.exists_by_name(rootId.ID, aTransformationGroup) <= 0)
				return null;

			using (var transformationGroup = H5WW.OpenExistingGroup(rootId, aTransformationGroup))
			{
				switch (transformationType)
				{
					// These strings must equal the Name each transformation stores as its type
					// attribute, or the group is dropped.
					case "SpectrumTransformationNM":
						return SpectrumTransformationReader.Read(transformationGroup);
					case nameof(SpaceTransformation):
						return SpaceTransformationReader.Read(transformationGroup);
					case "ItemsLUT":
						return ItemsTransformationReader.Read(transformationGroup);
					case nameof(ColorTransformationRGB):
						// An RGB transformation needs nothing from the group, so its dimension
						// data is not read back.
						return new ColorTransformationRGB();
					default:
						return null;
				}
			}
		}

		public IntPtr ObjectVisitorFunctionPointer
		{
			get
			{
				if (this.callbackFun == null)
					this.callbackFun = new h5oiwtFile.ObjectWithinGroupIterationAction(CollectTransformationGroups);
				return System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(this.callbackFun);
			}
		}

		public IEnumerable<TransformationBase> Transformations => this.transformationsList;

		private readonly List<TransformationBase> transformationsList = new List<TransformationBase>();

		private h5oiwtFile.ObjectWithinGroupIterationAction callbackFun;
	}
}
