/*
 * Sums file sizes, either over a given list of paths or over a folder tree walked recursively
 * through DirectoryInfo. Missing files add nothing. The folder walk logs and absorbs any exception
 * at the level where it occurs, so the result can be a partial total rather than an error.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ElvoTra.Base
{
    public class FileHelperSizeCalculator
    {
        public static long CalculateFileSizeSum(IEnumerable<string> aFiles, IProgress<string> aProgress = null)
        {
            int index = 0;
            long sizeSum = 0;
            // Progress is reported for every 50th item, counting missing paths too; with 120
            // paths, the names of the 50th and 100th are reported.
            foreach (var file in aFiles)
            {
                if (File.Exists(file))
                {
                    FileInfo fi = new FileInfo(file);
                    sizeSum += fi.Length;
                }
                index++;
                if (index % 50 == 0)
                {
                    aProgress?.Report(Path.GetFileName(file));
                }
            }
            return sizeSum;
        }

        public static long CalculateFolderSizeCatchAll(string aFolder)
        {
            return CalculateFolderSizeCatchAll(new DirectoryInfo(aFolder));
        }


        public static long CalculateFolderSizeCatchAll(DirectoryInfo aDirInfo)
        {
            long size = 0;
            if (aDirInfo.Exists == false)
            {
                return size;
            }
            // A failure inside a subfolder is caught by that subfolder's recursive call, so the
            // parent keeps the sizes already summed and continues with its other subfolders.
            try
            {
                foreach (FileInfo file in aDirInfo.GetFiles())
                {
                    if (file.Exists)
                    {
                        size += file.Length;
                    }
                }

                foreach (var dir in aDirInfo.GetDirectories())
                {
                    size += CalculateFolderSizeCatchAll(dir);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Unable to calculate folder size: " + e.Message, LogLevel.Warning);
            }
            return size;
        }
    }
}
