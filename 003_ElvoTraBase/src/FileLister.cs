/*
 * Lists folder contents as flat string arrays; in recursive mode each method calls itself once per
 * subfolder. Every visited folder is reported to the optional progress sink before it is read. The
 * cancellation token is checked only on entry to each call, so cancelling mid-walk makes the
 * remaining calls return empty arrays, and the caller receives the entries gathered so far rather
 * than an exception. A root that does not exist yields an empty array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ElvoTra.Base
{
    public class FileLister
    {
        /// <summary>
        /// OnlyRootPath reads just the given folder; Recursive descends into every subfolder.
        /// </summary>
        public enum FileListMode
        {
            OnlyRootPath,
            Recursive
        }

        /// <summary>
        /// Returns the root with a trailing backslash, then its files, then its subfolders. In
        /// recursive mode each subfolder is listed by its own call, which adds the subfolder with a
        /// backslash followed by its contents. For example, root C:\r holding a.txt and folder s
        /// with b.txt gives C:\r\, C:\r\a.txt, C:\r\s\, C:\r\s\b.txt. Files carry no trailing
        /// backslash, so the backslash is what distinguishes folders from files.
        /// </summary>
        public static string[] GetAllFileAndDirectoryNames(string aRootPath, FileListMode aMode, IProgress<string> aProgress = null, CancellationToken ct = new CancellationToken())
        {
            var files = new List<string>();
            if (ct.IsCancellationRequested)
            {
                return files.ToArray();
            }

            if (Directory.Exists(aRootPath))
            {
                aProgress?.Report(aRootPath);
                string rootPath = FileHelper.EnsureFolderBackslashIfNotEmpty(aRootPath);
                files.Add(rootPath);

                List<string> directories;
                try
                {
                    List<string> fileFilesInRoot = Directory.EnumerateFiles(aRootPath).ToList();
                    directories = Directory.EnumerateDirectories(aRootPath).ToList();

                    files.AddRange(fileFilesInRoot);
                }
                catch (PathTooLongException e)
                {
                    // Rethrown with the root folder named in the message, keeping the original as
                    // the inner exception.
                    throw new PathTooLongException("File or Directory Names too long in path \"" + aRootPath + "\"", e);
                }

                if (aMode == FileListMode.Recursive)
                {
                    foreach (string directory in directories)
                    {
                        var filesInDir = GetAllFileAndDirectoryNames(directory, aMode, aProgress, ct).ToList();
                        files.AddRange(filesInDir);
                    }
                }
                else
                {
                    // Folders are listed but not entered here; the appended backslash marks them
                    // the same way the recursive branch marks each root.
                    directories = directories.Select(x => x + "\\").ToList();
                    files.AddRange(directories);
                }
            }
            return files.ToArray();
        }

        /// <summary>
        /// Returns only file paths: the root's files first, then those of each subfolder in turn.
        /// With aCatchUnauthorizedAccessException set, a folder whose files or subfolders cannot be
        /// read for lack of access counts as empty for that part, and the walk continues. Without
        /// the flag, the exception reaches the caller.
        /// </summary>
        public static string[] GetAllFileNames(string aRootPath, FileListMode aMode, IProgress<string> aProgress = null, CancellationToken ct = new CancellationToken(), bool aCatchUnauthorizedAccessException = false)
        {
            var files = new List<string>();
            if (ct.IsCancellationRequested)
            {
                return files.ToArray();
            }

            if (Directory.Exists(aRootPath))
            {
                aProgress?.Report(aRootPath);
                IEnumerable<string> fileFilesInRoot;
                if (aCatchUnauthorizedAccessException)
                {
                    try
                    {
                        fileFilesInRoot = Directory.EnumerateFiles(aRootPath).ToList();
                    }
                    catch (UnauthorizedAccessException)
                    {
                        fileFilesInRoot = new string[] { };
                    }
                }
                else
                {
                    fileFilesInRoot = Directory.EnumerateFiles(aRootPath).ToList();
                }

                files.AddRange(fileFilesInRoot);

                if (aMode == FileListMode.Recursive)
                {
                    IEnumerable<string> directories;
                    if (aCatchUnauthorizedAccessException)
                    {
                        try
                        {
                            // Enumeration is lazy, so the list is built here to let an access error
                            // surface inside this try.
                            directories = Directory.EnumerateDirectories(aRootPath).ToList();
                        }
                        catch (UnauthorizedAccessException)
                        {
                            directories = new string[] { };
                        }
                    }
                    else
                    {
                        // Enumerated lazily while the recursion below runs.
                        directories = Directory.EnumerateDirectories(aRootPath);
                    }

                    foreach (string directory in directories)
                    {
                        var filesInDir = GetAllFileNames(directory, aMode, aProgress, ct, aCatchUnauthorizedAccessException).ToList();
                        files.AddRange(filesInDir);
                    }
                }
            }
            return files.ToArray();
        }

        /// <summary>
        /// Returns folder paths without a trailing backslash and without the root itself. All
        /// direct subfolders of the root come first, then each one's descendants. For example, r
        /// holding s1 (which contains t) and s2 gives r\s1, r\s2, r\s1\t.
        /// </summary>
        public static string[] GetAllDirectoryNames(string aRootPath, FileListMode aMode, IProgress<string> aProgress = null, CancellationToken ct = new CancellationToken())
        {
            var directories = new List<string>();
            if (ct.IsCancellationRequested)
            {
                return directories.ToArray();
            }

            if (Directory.Exists(aRootPath))
            {
                aProgress?.Report(aRootPath);
                var dirInRoot = Directory.EnumerateDirectories(aRootPath).ToList();

                directories.AddRange(dirInRoot);


                if (aMode == FileListMode.Recursive)
                {
                    foreach (var directory in dirInRoot)
                    {
                        var filesInDir = GetAllDirectoryNames(directory, aMode, aProgress, ct);
                        directories.AddRange(filesInDir);
                    }
                }
            }
            return directories.ToArray();
        }
    }
}
