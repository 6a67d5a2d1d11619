/*
 * Holds an error message and its unsigned depth as an immutable record that compares by value.
 */
using System.Runtime.CompilerServices;

namespace ElvoTra.HDF5ImportExport
{
    public record ErrorAtDepth(string Error, uint Depth);
}
