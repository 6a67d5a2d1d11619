/*
 * Holds the extensions and XML version shared by export and import, and two zip writers behind
 * IFileSystemSaver. Callers must call Init, then AddFile for each entry, then Close. One writer
 * builds the archive in a memory stream and copies it to disk on Close. The other writes straight
 * to the file: it deletes any existing file on Init and deletes the unfinished file on Dispose if
 * Close never ran. Both compress .txt and .xml entries and store everything else, such as PNG
 * images, uncompressed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace ElvoTra.ParticleScout.ZeissImportExport
{
	public static class ImportExportSettings
	{
		public static readonly string ImageFileExtension = ".png";
		public static readonly string XmlFileExtension = ".xml";
		public static readonly string SpectrumExtension = ".txt";
		/// <summary>
		/// Import compares against this exact string, so archives carrying any other version are
		/// rejected.
		/// </summary>
		public static readonly string XmlFileVersion = "0.1";
	}

	public class ZipFileInMemorySaver : IFileSystemSaver, IDisposable
	{
		void IFileSystemSaver.Init(string aProjectFileName, string aDirectory)
		{
			projectFileName = aProjectFileName;
			directory = aDirectory;
			memoryStream = new MemoryStream();
			// leaveOpen keeps the memory stream usable after the archive is disposed in Close.
			archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, leaveOpen: true);
		}

		/// <summary>
		/// The entry name is the subfolder, a slash, then the name, or just the name when the
		/// subfolder is null.
		/// </summary>
		void IFileSystemSaver.AddFile(string name, string subFolder, Action<Stream> addToStreamAction)
		{
			var fileNameWithPath = "";
			if (subFolder != null)
			{
				fileNameWithPath = subFolder + "/";
			}
			fileNameWithPath += name;
			var compressionLevel = getCompressionLevelForFileType(Path.GetExtension(name));
			// Disposing the entry stream right after the callback finishes that entry. A
			// ZipArchive in Create mode allows only one open entry at a time.
			using (var entryStream = archive.CreateEntry(fileNameWithPath, compressionLevel).Open())
			{
				addToStreamAction(entryStream);
			}
		}
		void IFileSystemSaver.Close()
		{
			// Disposing the archive writes the zip directory into the memory stream. Only after
			// that is the archive complete and ready to copy.
			archive.Dispose();
			archive = null; // So we can dispose memory stream
			using (var fileStream = new FileStream(directory + Path.DirectorySeparatorChar + projectFileName, FileMode.Create))
			{
				// Writing left the position at the end, so it is reset before copying, or nothing
				// would be copied.
				memoryStream.Seek(0, SeekOrigin.Begin);
				memoryStream.CopyTo(fileStream);
			}
			memoryStream.Dispose();
			memoryStream = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		/// <summary>
		/// The choice depends only on the extension. PNG images are already compressed and are
		/// stored as they are.
		/// </summary>
		private static CompressionLevel getCompressionLevelForFileType(string extension)
		{
			if (extension == ".txt")
			{
				return CompressionLevel.Optimal;
			}
			else if (extension == ".xml")
			{
				return CompressionLevel.Optimal;
			}
			return CompressionLevel.NoCompression;
		}

		private string projectFileName;
		private string directory;
		private MemoryStream memoryStream;
		private ZipArchive archive;

		public void Dispose()
		{
			archive?.Dispose(); // Just in case archive was never closed
			memoryStream?.Dispose();
		}
	}

	public class ZipFileOnFSSaver : IFileSystemSaver, IDisposable
	{
		void IFileSystemSaver.Init(string aProjectFileName, string aDirectory)
		{
			fileNameAndPath = aDirectory + Path.DirectorySeparatorChar + aProjectFileName;
			// ZipFile.Open in Create mode does not overwrite an existing file, so any old file is
			// removed first.
			deleteFileIfExists();
			archive = ZipFile.Open(fileNameAndPath, ZipArchiveMode.Create);
		}

		void IFileSystemSaver.AddFile(string name, string subFolder, Action<Stream> addToStreamAction)
		{
			var fileNameWithPath = "";
			if (subFolder != null)
			{
				fileNameWithPath = subFolder + "/";
			}
			fileNameWithPath += name;
			var compressionLevel = getCompressionLevelForFileType(Path.GetExtension(name));
			using (var entryStream = archive.CreateEntry(fileNameWithPath, compressionLevel).Open())
			{
				addToStreamAction(entryStream);
			}
		}
		void IFileSystemSaver.Close()
		{
			// Disposing the archive finishes the zip directory on disk and releases the file.
			archive.Dispose();
			archive = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			// Marks the archive complete, so Dispose keeps the file.
			closeCalled = true;
		}

		private static CompressionLevel getCompressionLevelForFileType(string extension)
		{
			if (extension == ".txt")
			{
				return CompressionLevel.Optimal;
			}
			else if (extension == ".xml")
			{
				return CompressionLevel.Optimal;
			}
			return CompressionLevel.NoCompression;
		}

		private void deleteFileIfExists()
		{
			if (File.Exists(fileNameAndPath))
			{
				File.Delete(fileNameAndPath);
			}
		}

		private string fileNameAndPath;
		private ZipArchive archive;
		private bool closeCalled;
		/// <summary>
		/// If Close was not reached, for example after cancellation, the archive is disposed first
		/// to release the file, then the partial file is deleted.
		/// </summary>
		public void Dispose()
		{
			archive?.Dispose();
			if(closeCalled==false)
            {
				deleteFileIfExists();
            }
		}
	}
}
