using System.Runtime.CompilerServices;

// The tests reach the internal importers (SPC, JCAMP) the way SpectrumImporterHelper does.
[assembly: InternalsVisibleTo("ElvoTra.Base.Tests")]
