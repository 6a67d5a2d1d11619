using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    /// <summary>
    /// One turret of the spectrograph with the rows of its gratings.
    /// </summary>
    public class TurretVM : VMBase
    {
        public string Caption { get; set; }

        public IEnumerable<GratingAndGroupVM> Gratings { get; set; } = new List<GratingAndGroupVM>();
    }
}
