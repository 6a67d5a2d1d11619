/*
 * Runs file actions with retries on transient IOExceptions. A shared private loop makes up to ten
 * attempts half a second apart, logging and swallowing retryable failures on all but the last
 * attempt, whose exception reaches the caller. SafeSaveFileOld writes under a spare name when the
 * target exists, moves the existing file aside, and only then moves the new file into place.
 */
using System;
using System.IO;
using System.Threading;

namespace ElvoTra.Base
{
    public static class FileHelperSafeLoadSave
    {
        private static readonly int numTries = 10;
        private static readonly TimeSpan delayBetweenTries = TimeSpan.FromSeconds(0.5);

        /// <summary>
        /// The whole action is rerun from the start on each retried attempt.
        /// </summary>
        public static void RetryOnIOException(string aFileNameForLogEntry, Action aSaveAction)
        {
            tryMultipleIgnoreIOExceptionWithDelay(() =>
            {
                aSaveAction();
            }, numTries, delayBetweenTries, aFileNameForLogEntry);
        }

        public static void SafeSaveFileOld(string aFileName, Action<string> aSaveUseTempNameAction)
        {
            // When the target is absent, this returns aFileName itself and the action writes
            // straight to it; otherwise the action gets a free "name (n).ext" path.
            string tempNameToSave = FileHelper.GetAlternativeFileNameIfExists(aFileName);

            aSaveUseTempNameAction(tempNameToSave);

            if (tempNameToSave != aFileName)
            {
                // The old file is parked under "<name>_d" (or a free variant of it) and is deleted
                // only after the new file has taken its name.
                string oldFilenameToDelete = aFileName + "_d";
                oldFilenameToDelete = FileHelper.GetAlternativeFileNameIfExists(oldFilenameToDelete);

                // Only this move is retried; the move and delete that follow run once and let
                // their exceptions through.
                tryMultipleIgnoreIOExceptionWithDelay(() =>
                {
                    File.Move(aFileName, oldFilenameToDelete);
                }, numTries, delayBetweenTries, aFileName);

                File.Move(tempNameToSave, aFileName);

                File.Delete(oldFilenameToDelete);
            }
        }


        /// <summary>
        /// With aNumTries of 10 and a 0.5 s delay, up to nine failed attempts are logged and each
        /// is followed by a sleep, about 4.5 s in total, before the final unguarded attempt. A
        /// successful attempt breaks out at once, and a count of zero never runs the action.
        /// </summary>
        private static void tryMultipleIgnoreIOExceptionWithDelay(Action aActionToTry, int aNumTries, TimeSpan aDelayBetweenTries, string aFileNameForLogEntry)
        {
            for (int i = 0; i < aNumTries; i++)
            {
                if (i == aNumTries - 1)
                {
                    //Let last attempt throw exception if it cannot be solved.
                    aActionToTry();
                }
                else
                {
                    try
                    {
                        aActionToTry();
                    }
                    catch (IOException e) when (!(e is FileNotFoundException
                                                  || e is DirectoryNotFoundException
                                                  || e is PathTooLongException
                                                  || e is DriveNotFoundException))
                    {
                        Logger.LogWithCall("Caught while saving/loading file \"" + aFileNameForLogEntry + "\"" + e, LogLevel.Warning);
                        Thread.Sleep(aDelayBetweenTries);
                        continue;
                    }
                    break;
                }
            }
        }
    }
}
