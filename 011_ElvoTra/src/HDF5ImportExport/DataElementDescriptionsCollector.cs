using System;
using System.Collections.Generic;

namespace ElvoTra.HDF5ImportExport
{
	/// <summary>
	/// A callback for group iteration. It records each child group that carries a DataElementType
	/// attribute.
	/// </summary>
	sealed class DataElementDescriptionsCollector
	{
		public DataElementDescriptionsCollector()
		{
		}

		void CollectDataElementGroupDescriptions(HDF5GroupId groupId, string objectName)
		{
			// Children that are not groups are ignored.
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
				// The delegate is created anew on every get. The caller must keep the iteration
				// within the lifetime of the delegate as the runtime sees it.
				var callbackFun = new h5oiwtFile.ObjectWithinGroupIterationAction(CollectDataElementGroupDescriptions);
				return System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(callbackFun);
			}
		}

		public IEnumerable<DataElementGroupDescription> ElementDescriptors => this.elementDescriptorsList;

		private readonly List<DataElementGroupDescription> elementDescriptorsList = new List<DataElementGroupDescription>();
	}
}
