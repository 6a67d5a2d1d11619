/*
 * Detects whether another copy of the program holds the same name. The constructor creates a named
 * Mutex and treats a mutex that already exists as a running instance. The factory methods turn the
 * constructor's exceptions into a null return, combined with logging, an error dialog or an
 * "already running" warning. A non-null token keeps the name reserved until Dispose.
 */
using System;
using System.Threading;

namespace ElvoTra.Base
{
    /// <summary>
    /// After creation this token reserves the application name.
    /// Create only one object per program run, if 2 objects of this type are created the other instance will throw an exception.
    /// Dispose the object before exiting the program.
    /// </summary>
    public class SingleInstanceToken : IDisposable
    {
        /// <summary>
        /// Thrown only by the constructor for the duplicate case, and caught by every public
        /// factory, so it never reaches callers.
        /// </summary>
        private class OtherInstanceRunningException : Exception
        {
        }

        public static SingleInstanceToken CreateOrNullNonGlobal(string aUniqueString)
        {
            try
            {
                return new SingleInstanceToken(aUniqueString, true);
            }
            catch (Exception ex)
            {
                // Any failure, including a duplicate, is only logged at Info level and returns
                // null.
                Logger.Log(ex.ToString(), LogLevel.Info);
            }
            return null;
        }

        public static SingleInstanceToken CreateOrNullShowAlreadyRunning(string aUniqueString, string aApplicationNameForWarning)
        {
            // A null here also covers errors, so the warning can appear after an error dialog.
            var lReturn = CreateOrNullShowException(aUniqueString);
            if (lReturn == null)
            {
                if (aApplicationNameForWarning == null)
                {
                    aApplicationNameForWarning = "ElvoTra Software";
                }

                DialogHelper.ShowWindowsMessageBoxWarning(aApplicationNameForWarning + " is already running.\n\nIf the window is not visible, please check for\nhidden windows in the background or\nicons in the hidden taskbar area or\nif another user is logged in and runs the program.\n" +
                    "Please check the task manager details tab if you\ncan't find the application window.", "ElvoTra Software already running");
            }
            return lReturn;
        }

        public static SingleInstanceToken CreateOrNullShowException(string aUniqueString)
        {
            try
            {
                return createOrNull(aUniqueString);
            }
            catch (Exception ex)
            {
                // UnauthorizedAccessException is left silent because the Mutex constructor raises
                // it when the named mutex exists but this account may not open it, as when another
                // user runs the program; that case then counts as already running.
                if (!(ex is UnauthorizedAccessException))
                {
                    DialogHelper.ShowException("Error checking if program already runs", ex);
                }
                return null;
            }
        }

        public static SingleInstanceToken CreateOrNullLogException(string aUniqueString)
        {
            try
            {
                return createOrNull(aUniqueString);
            }
            catch (Exception ex)
            {
                Logger.LogWithCall("Error creating Single Instance Mutex: " + ex.ToString());
                return null;
            }
        }

        public static bool IsOtherInstanceRunningShowException(string aUniqueString)
        {
            // The token is disposed at once, so this only probes; a logged error also reports
            // another instance as running.
            using (var lToken = CreateOrNullLogException(aUniqueString))
            {
                return lToken == null;
            }
        }

        private static SingleInstanceToken createOrNull(string aUniqueString)
        {
            try
            {
                // Only the duplicate case becomes null here; other exceptions, such as the
                // ArgumentException for a blank name, pass on to the calling factory.
                return new SingleInstanceToken(aUniqueString, false);
            }
            catch (OtherInstanceRunningException)
            {
                return null;
            }
        }

        private SingleInstanceToken(string aUniqueString, bool aNotGlobal = false)
        {
            if (string.IsNullOrWhiteSpace(aUniqueString))
            {
                throw new ArgumentException($"'{nameof(aUniqueString)}' cannot be null or whitespace", nameof(aUniqueString));
            }

            // The "Global\\" prefix puts the name in the machine-wide namespace, visible across
            // user sessions; without it the name is scoped to the current session.
            string lSpace = "Global\\";
            if (aNotGlobal)
            {
                lSpace = "";
            }

            // lNew is false when the name already existed, meaning another process or another
            // token in this process holds it.
            mutex = new Mutex(true, lSpace + aUniqueString, out bool lNew);
            if (!lNew)
            {
                throw new OtherInstanceRunningException();
            }
        }

        private readonly Mutex mutex;

        public void Dispose()
        {
            // Closing the handle frees the name once no other handle refers to it.
            mutex.Dispose();
        }
    }
}
