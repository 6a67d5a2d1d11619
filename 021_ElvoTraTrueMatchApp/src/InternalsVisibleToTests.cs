using System.Runtime.CompilerServices;

// The tests reach the program's internal classes as App and Main do.
[assembly: InternalsVisibleTo("ElvoTra.TrueMatchApp.Tests")]
