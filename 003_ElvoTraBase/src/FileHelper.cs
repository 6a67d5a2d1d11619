/*
 * Path and file-name helpers built on System.IO and Path, all static and without shared state.
 * GetAlternativeFileNameIfExists is the free-name routine that GetElvoTraTempFileName relies on.
 * IsPathUnderAnotherPath maps both paths through FileHelperGetUNCPath, then normalizes them with
 * EnsureFolderBackslashIfNotEmpty before comparing. Apart from the copy routine and the
 * temp-folder creation, the methods only read the file system or transform strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base
{
    public static class FileHelper
    {
        /// <summary>
        /// Returns 0 for a missing folder. Otherwise it counts every subfolder, plus each file
        /// whose full path contains neither name (by ContainsIgnoreCase). Because the test matches
        /// a substring anywhere in the path, a file such as "thumbs.db.bak" is skipped as well.
        /// </summary>
        public static int GetFileAndFolderCountIgnoreThumbsDBAndDesktopIni(string aPath)
        {
            if (Directory.Exists(aPath) == false)
            {
                return 0;
            }
            var count = Directory.EnumerateFiles(aPath).ToList().Where(aFileName => aFileName.ContainsIgnoreCase("thumbs.db") == false && aFileName.ContainsIgnoreCase("desktop.ini") == false).ToList().Count;
            count += Directory.EnumerateDirectories(aPath).Count();
            return count;
        }

        /// <summary>
        /// Returns the name unchanged when no such file exists. Otherwise it tries "name (1).ext",
        /// "name (2).ext" and so on in the same folder and returns the first that is free. For
        /// example, with C:\d\r.txt and C:\d\r (1).txt both present, the result is C:\d\r (2).txt.
        /// Only existence is checked; no file is created.
        /// </summary>
        public static string GetAlternativeFileNameIfExists(string aFileName)
        {
            if (File.Exists(aFileName) == false)
            {
                return aFileName;
            }
            for (int i = 1; i < int.MaxValue; i++)
            {
                string newFileName = GetDirectoryNameOrThrow(aFileName) + "\\" + Path.GetFileNameWithoutExtension(aFileName) + " (" + i + ")" + Path.GetExtension(aFileName);
                if (File.Exists(newFileName) == false)
                {
                    return newFileName;
                }
            }
            throw new Exception("Could not create alternative file name for file \"" + aFileName + "\"");
        }

        /// <summary>
        /// Copies every file of the source folder into the destination, replacing files of the same
        /// name. When copySubDirs is true it recurses into each subfolder with the same flag and
        /// creates destination folders as needed. Files that exist only in the destination are left
        /// alone.
        /// </summary>
        public static void CopyDirectoryOverwriteExistingFiles(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }


            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string destFileName = Path.Combine(destDirName, file.Name);
                file.CopyTo(destFileName, true);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    CopyDirectoryOverwriteExistingFiles(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Both paths go through TryGetUNCPath with fallback to the input, so a mapped drive letter
        /// and its share path compare alike, while local paths are compared as given. A path counts
        /// as under itself, since "\\srv\data\" starts with itself. A null argument yields false.
        /// </summary>
        public static bool IsPathUnderAnotherPath(string aPossibleChildPath, string aPossibleParentPath)
        {
            string childUNCPath = FileHelperGetUNCPath.TryGetUNCPath(aPossibleChildPath, true);
            string parentUNCPath = FileHelperGetUNCPath.TryGetUNCPath(aPossibleParentPath, true);
            // This is a prefix test on whole folder names, so "\\srv\data2" does not count as
            // under "\\srv\data".
            return (childUNCPath != null && parentUNCPath != null) && EnsureFolderBackslashIfNotEmpty(childUNCPath).StartsWithIgnoreCase(EnsureFolderBackslashIfNotEmpty(parentUNCPath));
        }

        /// <summary>
        /// Drops each character listed by Path.GetInvalidFileNameChars, then trims surrounding
        /// whitespace; for example, " a/b " becomes "ab".
        /// </summary>
        public static string RemoveInvalidFileNameCharacters(string p)
        {
            var aInvalidPathChars = Path.GetInvalidFileNameChars();
            return new string((p.Where(c => aInvalidPathChars.Contains(c) == false).ToArray())).Trim();
        }

        /// <summary>
        /// Uses the same filter as RemoveInvalidFileNameCharacters but substitutes aReplace, so
        /// "a/b" with '_' gives "a_b". The trim runs after the substitution, so a space used as the
        /// replacement disappears at either end.
        /// </summary>
        public static string ReplaceInvalidFileNameCharacters(string aString, char aReplace)
        {
            var aInvalidPathChars = Path.GetInvalidFileNameChars();
            return new string(aString.Select(c => aInvalidPathChars.Contains(c) == false ? c : aReplace).ToArray()).Trim();
        }

        /// <summary>
        /// Built once when the type is initialized; whitespace characters from the invalid set are
        /// left out of the characters listed in the message.
        /// </summary>
        public static string InvalidFileNameMessage { get; } = "This string can't be used as a file name.\nThe following characters are not allowed:\n\n" + new string(Path.GetInvalidFileNameChars().Where(c => char.IsWhiteSpace(c) == false).ToArray());

        /// <summary>
        /// Creates the temp folder if it is missing, then forms folder + new GUID + suffix and
        /// passes the result through GetAlternativeFileNameIfExists. The folder and GUID are joined
        /// directly, with no separator inserted. The file itself is not created.
        /// </summary>
        public static string GetElvoTraTempFileName(string aSuffix = ".tmp")
        {
            string dir = ElvoTraDirectories.ElvoTraTempPath;
            if (Directory.Exists(dir) == false)
            {
                Directory.CreateDirectory(dir);
            }
            string tempName = dir + Guid.NewGuid().ToString() + aSuffix;
            return GetAlternativeFileNameIfExists(tempName);
        }

        /// <summary>
        /// Builds "&lt;temp path&gt;&lt;prefix&gt; (&lt;random&gt;)&lt;suffix&gt;" from a fresh
        /// GetStrongRandomString(10) result on each attempt and returns the first name with no
        /// existing file. After 100 taken names it throws. The file itself is not created.
        /// </summary>
        public static string GetTempFileNameUsePrefix(string aPrefix, string aSuffix = ".tmp")
        {
            string baseFilePath = Path.GetTempPath();
            for (int attempt = 0; attempt < 100; attempt++)
            {
                string randomString = StringHelper.GetStrongRandomString(10);
                string candidateFilePath = baseFilePath + aPrefix + " (" + randomString + ")" + aSuffix;
                if (File.Exists(candidateFilePath) == false)
                {
                    return candidateFilePath;
                }
            }
            throw new Exception("Could not create temporary file for \"" + aPrefix + "\" with random string (tried 100 times)");
        }

        /// <summary>
        /// Path.GetDirectoryName returns null for a root such as C:\ or for null input; here that
        /// case becomes an exception instead of a null result.
        /// </summary>
        public static string GetDirectoryNameOrThrow(string aFileName)
        {
            string directoryName = Path.GetDirectoryName(aFileName);
            if (directoryName == null)
            {
                throw new Exception("Could not get path from \"" + aFileName + "\"");
            }
            return directoryName;
        }

        /// <summary>
        /// Behaves exactly like EnsureFolderBackslashIfNotEmpty. Null, empty or whitespace input is
        /// returned unchanged; anything else gets one trailing backslash unless it already ends
        /// with one.
        /// </summary>
        public static string EnsureFolderBackslashIfNotEmptyNullable(string aString)
        {
            if (string.IsNullOrWhiteSpace(aString) == false && aString.EndsWith("\\") == false)
            {
                aString += "\\";
            }
            return aString;
        }

        public static string EnsureFolderBackslashIfNotEmpty(string aString)
        {
            if (string.IsNullOrWhiteSpace(aString) == false && aString.EndsWith("\\") == false)
            {
                aString += "\\";
            }
            return aString;
        }

        /// <summary>
        /// Strips all trailing backslashes but never shortens the string below one character, so
        /// "C:\a\\" becomes "C:\a" and a lone "\" stays. Null and whitespace input pass through
        /// unchanged.
        /// </summary>
        public static string EnsureNoFolderBackslashIfNotEmpty(string aString)
        {
            while (string.IsNullOrWhiteSpace(aString) == false && aString.Length > 1 && aString.EndsWith("\\"))
            {
                aString = aString.Substring(0, aString.Length - 1);
            }
            return aString;
        }

        /// <summary>
        /// Appends "/" when it is missing. Null, empty or whitespace input becomes "/" itself,
        /// unlike the backslash helpers, which return such input unchanged.
        /// </summary>
        public static string EnsureSlashAtEnd(string aString)
        {
            if (string.IsNullOrWhiteSpace(aString) == false)
            {
                if (aString.EndsWith("/") == false)
                {
                    aString += "/";
                }
            }
            else
            {
                aString = "/";
            }
            return aString;
        }

        /// <summary>
        /// Forward-slash counterpart of EnsureNoFolderBackslashIfNotEmpty: "a//" becomes "a", while
        /// "/" stays.
        /// </summary>
        public static string EnsureNoFolderSlashIfNotEmpty(string aString)
        {
            while (string.IsNullOrWhiteSpace(aString) == false && aString.Length > 1 && aString.EndsWith("/"))
            {
                aString = aString.Substring(0, aString.Length - 1);
            }
            return aString;
        }

        /// <summary>
        /// Walks the path from the end, copying characters until it reaches the backslash that
        /// starts the requested number of trailing parts; a trailing backslash is not counted. For
        /// example, "C:\a\b\c.txt" with 2 gives "b\c.txt" and with 1 gives "c.txt", while "C:\a\b\"
        /// with 1 gives "b\". With fewer separators than requested, the whole path is returned.
        /// </summary>
        public static string GetLastDirectoryNames(string aFullPath, int aNumberOfDirectoriesToShow)
        {
            if (aNumberOfDirectoriesToShow < 1)
            {
                throw new ArgumentException("aNumberOfDirectoriesToShow must be >= 1");
            }
            string str = "";
            for (var i = aFullPath.Length - 1; i >= 0; i--)
            {
                if (aFullPath[i] == '\\' && i != aFullPath.Length - 1)
                {
                    aNumberOfDirectoriesToShow--;
                }
                if (aNumberOfDirectoriesToShow == 0)
                {
                    break;
                }
                str = aFullPath[i] + str;
            }
            return str;
        }
    }
}
