using System.Collections.Generic;

namespace MiviDex
{
	// Capsules all info of a folder or a single file, that has to be copied.
	internal class CopyInfo
	{
		/// <summary>
		/// Caption shown to the user for this entry on the main window.
		/// </summary>
		public readonly string DisplayName;
		public readonly string TargetRootFolder;
		public readonly string SourceRootFolder;
		/// <summary>
		/// When true, the entry starts out selected.
		/// </summary>
		public bool IsSelectedByDefault = true;
		/// <summary>
		/// Null means files are not filtered by age.
		/// </summary>
		public int? MaximumFileAgeDays = null;

		public CopyInfo(string aDisplayName, string aTargetRootFolderName, string aSourceRootFolder)
		{
			DisplayName = aDisplayName;
			TargetRootFolder = aTargetRootFolderName;
			SourceRootFolder = aSourceRootFolder;
		}
	}

	// Capsules all infos of a CopyInfo, including all found files and folders. User are presented with Names and file sizes at the main window.
	internal class CopyInfoWithFiles
	{
		/// <summary>
		/// The CopyInfo this result was built from.
		/// </summary>
		public readonly CopyInfo CopyInfo;
		/// <summary>
		/// Total size of the files found, in bytes.
		/// </summary>
		public readonly long SizeBytes;
		public readonly IEnumerable<string> Files;
		public readonly IEnumerable<string> EmptyFolders;

		public CopyInfoWithFiles(CopyInfo copyInfo, long sizeBytes, IEnumerable<string> files, IEnumerable<string> emptyFolders)
		{
			CopyInfo = copyInfo;
			SizeBytes = sizeBytes;
			Files = files;
			EmptyFolders = emptyFolders;
		}
	}
}
