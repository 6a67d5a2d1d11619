/*
 * Defines the exception OpenDatabaseFile throws when a file is missing, cannot be opened, or fails
 * the layout and version checks; it carries only a message.
 */
using HDF.PInvoke;
using System;
using ElvoTra.HDF5Database;
using System.Collections.Concurrent;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;
using H5G = HDF.PInvoke.H5G;
using H5A = HDF.PInvoke.H5A;
using H5F = HDF.PInvoke.H5F;
using H5T = HDF.PInvoke.H5T;
using H5L = HDF.PInvoke.H5L;


namespace ElvoTra.TrueMatch
{
    public class OpenHDF5DatabaseException : Exception
    {
        public OpenHDF5DatabaseException(string message)
        : base(message)
        {
        }
    }


}
