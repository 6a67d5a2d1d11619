/*
 * Data classes for the root of the exchange file. A Project holds a Header with the file version
 * and the writing software's name and version. It also holds a ShuttleAndFind block with model
 * name, serial number, model number and a CoordinatesTriple of three positions, plus lists of
 * images and particles.
 */
using System.Collections.Generic;

namespace ElvoTra.ParticleScout.ZeissImportExport
{
    /// <summary>
    /// Root of the exchange file stored under ZeissDataExchangeConsts.ProjectFileName.
    /// </summary>
    public class Project
    {
        public Header Header { get; set; }
        public ShuttleAndFind ShuttleAndFind { get; set; }
        public List<Image> ImageList { get; set; }
        public List<Particle> ParticleList { get; set; }
    }

    public class Header
    {
        public string FileVersion { get; set; }
        public string SoftwareName { get; set; }
        public string SoftwareVersion { get; set; }
    }

    public class ShuttleAndFind
    {
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
        public CoordinatesTriple CoordinatesTriple { get; set; }
    }

    public class CoordinatesTriple
    {
        public Position L1 { get; set; }
        public Position L2 { get; set; }
        public Position L3 { get; set; }
    }
}
