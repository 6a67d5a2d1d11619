using ElvoTra.Base;

namespace MiviDex
{
	/// <summary>
	/// Capsules a boolean property that is bound to an checkbox and the <see cref="CopyInfoWithFiles"/> which are presented to the user.
	/// </summary>
	internal class UserOptionAndCopyInfoWithFiles
	{
		public readonly UserOptionBoolVM UserOptionVM;
		public readonly CopyInfoWithFiles CopyInfoWithFiles;

		/// <summary>
		/// The CopyInfoWithFiles may be left null, so readers must check it before use.
		/// </summary>
		public UserOptionAndCopyInfoWithFiles(UserOptionBoolVM userOptionVM, CopyInfoWithFiles copyInfo = null)
		{
			CopyInfoWithFiles = copyInfo;
			UserOptionVM = userOptionVM;
		}
	}
}
