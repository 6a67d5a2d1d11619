/*
 * XY positioner setup contract: listen mode, software zero, calibration position and coordinate
 * reset, all asynchronous, plus a synchronous availability check. ListenPositionerXYMode has
 * explicit integer values from 0 to 2.
 */
using System.Threading.Tasks;


namespace ElvoTra.COM.Positioner
{
    public enum ListenPositionerXYMode
    {
        Never = 0,
        Once = 1,
        Multiple = 2
    }
    public interface IWITecControlPositioningXY
    {
        /// <summary>
        /// Calling this without an argument selects Multiple.
        /// </summary>
        Task SetListenModeXY(ListenPositionerXYMode mode = ListenPositionerXYMode.Multiple);
        Task SetZeroXYSoftwareSpace();
        Task GoToCalibrationPosition();
        Task ResetCoordinateSystem();
        bool IsAvailable();
    }
}
