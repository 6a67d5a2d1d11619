/*
 * Switches the selected laser on and off and reports whether it is on and whether it has a
 * shutter. It does this by writing and reading two boolean control parameters that are fetched
 * once in the constructor. Only the on-state parameter is registered with the base class through
 * addParameterToLock; the shutter parameter is not.
 */
namespace ElvoTra.COM.MCA.Laser
{
    using ElvoTra.Base;
    using ElvoTra.COM.Client;

    public class LaserControl : COMComponentLockBase, ILaserControl
    {
        private readonly IWITecControlParameters comParameters;
        private ICOMBoolParameter laserIsOn;
        private ICOMBoolParameter laserHasShutter;

        public LaserControl(IWITecControlParameters aComParameters, IWITecControlParameterLocker aParameterLocker)
            : base(aParameterLocker)
        {
            comParameters = aComParameters;
            initializeParameters();
            // Must follow initializeParameters, otherwise laserIsOn would still be null when it is
            // registered.
            addParameterToLock(laserIsOn);
        }

        void ILaserControl.SwitchSelectedOn()
        {
            Logger.LogWithCall();
            laserIsOn.SetValue(true);
        }

        void ILaserControl.SwitchSelectedOff()
        {
            Logger.LogWithCall();
            laserIsOn.SetValue(false);
        }

        bool ILaserControl.GetIsOn()
        {
            return laserIsOn.GetValue();
        }

        bool ILaserControl.IsShutterAvailable()
        {
            return laserHasShutter.GetValue();
        }

        private void initializeParameters()
        {
            laserIsOn = comParameters.GetBoolParameter("MultiComm|MicroscopeControl|Laser|Selected|Shutter");
            laserHasShutter = comParameters.GetBoolParameter("MultiComm|MicroscopeControl|Laser|Selected|HasShutter");
        }
    }
}
