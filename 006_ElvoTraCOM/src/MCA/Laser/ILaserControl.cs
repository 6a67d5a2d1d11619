/*
 * Lockable laser contract that switches the selected laser on or off and reports shutter
 * availability and on-state.
 */
namespace ElvoTra.COM.MCA.Laser
{
    public interface ILaserControl : ICOMComponentLock
    {
        void SwitchSelectedOn();
        void SwitchSelectedOff();
        bool IsShutterAvailable();
        bool GetIsOn();
    }
}
