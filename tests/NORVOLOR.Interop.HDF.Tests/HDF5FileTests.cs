/*
 * Round-trips an HDF5File tree of groups, datasets and attributes. The tree is declared in memory
 * with the Add methods and written with CreateAll. ReadAll then reads it back into a second tree
 * of the same shape, filling the supplied arrays in place. Progress and Finished events report
 * percentages and a final HDF5State. When the file is missing, the Finished status is Error
 * instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NORVOLOR.Interop.HDF.HDF5;
using Xunit;

// HDF5Group's progress counters are static and Debian's serial libhdf5 is not thread-safe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NORVOLOR.Interop.HDF.Tests
{
    public class HDF5FileTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".h5");

        public void Dispose() => File.Delete(file);

        /// <summary>
        /// The same builder serves both directions: for writing the arrays hold data, and for
        /// reading they are empty buffers of the same shape that ReadAll fills.
        /// </summary>
        private HDF5File Tree(float[] values, int[,] table, string[] names)
        {
            var h5 = new HDF5File(file);
            h5.AddAttribute("Version", "1.0");
            var group = h5.AddGroup("/Analyses");
            // AddDataset returns the dataset, so "Unit" attaches to /Analyses/A1/Values, reached
            // below as Groups[0].Groups[0].Datasets[0].
            group.AddGroup("/A1").AddDataset("/Values", values).AddAttribute("Unit", "um");
            group.AddGroup("/A2").AddDataset("/Table", table);
            h5.AddDataset("/Names", names);
            return h5;
        }

        [Fact]
        public void CreatedTreeIsReadBackWithProgress()
        {
            // The non-ASCII "α" checks that string encoding survives the write and read.
            var written = Tree(new[] { 1.5f, 2.5f }, new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, new[] { "α", "b" });
            var progress = new List<int>();
            HDF5Status created = null;
            written.CreateAllProgressChanged += (s, e) => progress.Add(e.Progress.ProgressPercentage);
            written.CreateAllFinished += (s, e) => created = e.Status;
            written.CreateAll();
            Assert.Equal(HDF5State.Completed, created.State);
            Assert.Equal(new[] { 50, 100 }, progress);

            var values = new float[2];
            var table = new int[2, 3];
            var names = new string[2];
            var read = Tree(values, table, names);
            HDF5Status readStatus = null;
            // The same progress list is reused, so the read's reports are appended after the
            // write's 50 and 100.
            read.ReadAllProgressChanged += (s, e) => progress.Add(e.Progress.ProgressPercentage);
            read.ReadAllFinished += (s, e) => readStatus = e.Status;
            read.ReadAll();

            Assert.Equal(HDF5State.Completed, readStatus.State);
            Assert.Equal(new[] { 50, 100, 50, 100 }, progress);
            Assert.Equal(new[] { 1.5f, 2.5f }, values);
            Assert.Equal(new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, table);
            Assert.Equal(new[] { "α", "b" }, names);
            Assert.Equal("um", read.Groups[0].Groups[0].Datasets[0].Attributes[0].Value);
            Assert.Equal("1.0", read.Attributes[0].Value);
        }

        [Fact]
        public void StringDatasetAndAttributeAreReadBackUnchanged()
        {
            var texts = new[] { "abcdefgh", "ijklmnop", "qrstuvwx" };
            var written = new HDF5File(file);
            // The same string array serves as a dataset and as an attribute, so both string paths
            // are checked with identical values.
            written.AddDataset("/Names", texts).AddAttribute("Labels", texts);
            written.CreateAll();

            var names = new string[3];
            var labels = new string[3];
            var read = new HDF5File(file);
            read.AddDataset("/Names", names).AddAttribute("Labels", labels);
            read.ReadAll();

            Assert.Equal(texts, names);
            Assert.Equal(texts, labels);
        }

        [Fact]
        public void ReadAllOfMissingFileReportsError()
        {
            HDF5Status status = null;
            // CreateAll is never called, so the GUID-named file does not exist when ReadAll runs.
            var h5 = new HDF5File(file);
            h5.ReadAllFinished += (s, e) => status = e.Status;
            h5.ReadAll();
            Assert.Equal(HDF5State.Error, status.State);
        }
    }
}
