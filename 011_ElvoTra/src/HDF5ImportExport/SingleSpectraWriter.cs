/*
 * Appends spectra to a single spectra group, each one written by SpectrumWriter into a new
 * subgroup named "Spectrum " followed by a running number that starts at 0. That naming is what
 * SingleSpectraReader rebuilds from an index.
 */
using System;
using System.Collections.Generic;
using HDF.PInvoke;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
    public sealed class SingleSpectraWriter : DataElementWriter, ISingleSpectraWriter
    {
        internal const string SingleSpectraTypeName = "SingleSpectra";
        internal const string SingleSpectraGroupName = "Single Spectra";

        internal const string SpectrumGroupBaseName = "Spectrum ";

        /// <summary>
        /// this is the group number used by the next spectrum written
        /// </summary>
        private int nextSpectrumNumber;

        internal SingleSpectraWriter (HDF5GroupId groupId)
            : base (SingleSpectraTypeName, SingleSpectraGroupName, groupId)
        { nextSpectrumNumber = 0; }

        public override void Dispose ()
        { base.Dispose (); }

        /// <summary>
        /// Numbering carries on across calls, so two calls with three spectra each create "Spectrum
        /// 0" to "Spectrum 5". The counter advances only after a spectrum has been written.
        /// </summary>
        public void AddSpectra (IEnumerable<Spectrum> spectra)
        {
            foreach (Spectrum thisSpec in spectra)
            {
                string newSpectrumGroupName = string.Format ("{0}{1}", SpectrumGroupBaseName, nextSpectrumNumber);

                using (HDF5GroupId newSpectrumGroupId = H5WW.CreateNewGroup (DataElementGroupID, newSpectrumGroupName))
                {
                    SpectrumWriter.Write (thisSpec, newSpectrumGroupId);
                    nextSpectrumNumber++;
                }
            }
        }
    }
}
