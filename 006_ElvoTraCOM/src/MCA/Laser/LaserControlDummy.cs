/*
 * Simulates the laser control in memory for the dummy view. Switching sets a bindable IsOn flag
 * after the base class's optional simulated delay. Shutter availability is a settable flag that
 * starts as true. Locking is delegated to the base class's doLock and unlock.
 */
namespace ElvoTra.COM.MCA.Laser
{
    using ElvoTra.Base;
    using ElvoTra.COM.DummyView;

    public class LaserControlDummy : DummyBaseVM, ILaserControl, ICOMComponentLock
    {
        private bool isOn;
        private bool isAutomatedShutterAvailable = true;

        public bool IsOn
        {
            get => isOn;
            set
            {
                // Raises PropChanged only on an actual change, so switching to the state the laser
                // is already in notifies no one.
                if (isOn != value)
                {
                    isOn = value;
                    PropChanged();
                }
            }
        }

        public bool IsAutomatedShutterAvailable
        {
            get => isAutomatedShutterAvailable;
            set
            {
                if (isAutomatedShutterAvailable != value)
                {
                    isAutomatedShutterAvailable = value;
                    PropChanged();
                }
            }
        }

        bool ILaserControl.GetIsOn()
        {
            return isOn;
        }

        void ILaserControl.SwitchSelectedOff()
        {
            Logger.LogWithCall();
            // Blocks the calling thread until the simulated delay completes, because the interface
            // method is synchronous.
            simulateDelayIfSet().GetAwaiter().GetResult();
            IsOn = false;
        }
         
        void ILaserControl.SwitchSelectedOn()
        {
            Logger.LogWithCall();
            simulateDelayIfSet().GetAwaiter().GetResult();
            IsOn = true;
        }

        bool ILaserControl.IsShutterAvailable()
        {
            return IsAutomatedShutterAvailable;
        }

        bool ICOMComponentLock.Lock()
        {
            return doLock();
        }

        void ICOMComponentLock.Unlock()
        {
            unlock();
        }
    }
}
