using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base
{
    public static class CommandLineArgsHelper
    {
        /// <summary>
        /// The program's command line arguments, each one a file name; empty when there are none.
        /// The first argument is the program itself, so callers pass ignoreFirstArg true.
        /// </summary>
        public static List<string> GetFileNamesFromCommandLine(bool ignoreFirstArg)
        {
            return Environment.GetCommandLineArgs().Skip(ignoreFirstArg ? 1 : 0).ToList();
        }
    }
}
