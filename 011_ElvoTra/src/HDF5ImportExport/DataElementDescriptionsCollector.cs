/*
 * Gathers descriptions of data element groups while an HDF5 group is iterated. The iteration calls
 * back through a native function pointer for each object, and each subgroup that carries a
 * DataElementType attribute becomes a description. The descriptions are read afterwards through
 * ElementDescriptors.
 */
using System;
using System.Collections.Generic;

namespace ElvoTra.HDF5ImportExport
{
	sealed class DataElementDescriptionsCollector
	{
		public DataElementDescriptionsCollector()
		{
		}

		/// <summary>
		/// Objects that are not groups, and groups without the attribute, are skipped silently, so
		/// the list holds only described groups in visiting order.
		/// </summary>
		void CollectDataElementGroupDescriptions(HDF5GroupId groupId, string objectName)
		{
			if (!H5WW.IsGroupObject(groupId, objectName))
				return;

			var dataElMetaData = h5oiwtFile.TryReadGroupAttribute(groupId, objectName, "DataElementType");
			if(dataElMetaData != null)
				elementDescriptorsList.Add(new DataElementGroupDescription(objectName, dataElMetaData));
		}

		public IntPtr ObjectVisitorFunctionPointer
		{
			get
			{
				// The delegate is created once and held by this instance, so the caller must keep
				// this instance alive until the iteration has finished.
				if (callbackDelegate == null)
					callbackDelegate = new h5oiwtFile.ObjectWithinGroupIterationAction(CollectDataElementGroupDescriptions);
				return System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(callbackDelegate);
			}
		}

		public IEnumerable<DataElementGroupDescription> ElementDescriptors => this.elementDescriptorsList;

		private readonly List<DataElementGroupDescription> elementDescriptorsList = new List<DataElementGroupDescription>();

		private h5oiwtFile.ObjectWithinGroupIterationAction callbackDelegate;
	}
}
