using System.Runtime.CompilerServices;

// The tests reach the internal exporters and the start's loading.
[assembly: InternalsVisibleTo("ElvoTra.ExportManagerApp.Tests")]
