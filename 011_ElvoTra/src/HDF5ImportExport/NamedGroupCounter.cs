/*
 * Counts the subgroups of an iterated HDF5 group whose names begin with a given base name. A
 * callback is handed to native iteration as a function pointer, and FoundGroups is read after the
 * iteration ends.
 */
using System;

namespace ElvoTra.HDF5ImportExport
{
	sealed class NamedGroupCounter
	{
		public NamedGroupCounter(string groupBaseName)
		{
			GroupBaseName = groupBaseName;
		}

		void CountGroupsWithBaseName(HDF5GroupId containingGroup, string aObjectName)
		{
			if (!H5WW.IsGroupObject(containingGroup, aObjectName))
				return;

			// This is a culture-sensitive prefix match, so the base name "Topography" also counts
			// "Topography 2".
			if (aObjectName.StartsWith(this.GroupBaseName))
				this.foundGroups++;
		}

		public IntPtr GroupCounterFunctionPtr
		{
			get
			{
				if (this.callbackFun == null)
					this.callbackFun = new h5oiwtFile.ObjectWithinGroupIterationAction(this.CountGroupsWithBaseName);
				return System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(this.callbackFun);
			}
		}

		public int FoundGroups => this.foundGroups;

		private int foundGroups = 0;
		private h5oiwtFile.ObjectWithinGroupIterationAction callbackFun;
		private readonly string GroupBaseName;
	}
}
