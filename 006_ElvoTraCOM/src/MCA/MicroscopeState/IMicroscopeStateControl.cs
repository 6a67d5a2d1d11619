/*
 * Switches the microscope asynchronously to Raman or video state and reports the current state. It
 * declares its own Lock and Unlock instead of extending ICOMComponentLock.
 */
using System.Threading.Tasks;

namespace ElvoTra.COM.MCA.MicroscopeState
{
    public interface IMicroscopeStateControl
    {
        bool Lock();
        void Unlock();
        Task SetRamanState();
        Task SetVideoState();
        MicroscopeState GetState();
    }
}
