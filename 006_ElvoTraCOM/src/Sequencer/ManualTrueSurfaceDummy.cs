/*
 * Stands in for the manual true-surface component without hardware. GotoSurface waits DelayMs
 * milliseconds and then counts the call. Lock and Unlock pass through to the base class's doLock
 * and unlock. The point methods either do nothing or report a fixed count.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.COM.DummyView;

namespace ElvoTra.COM.Sequencer
{
    public class ManualTrueSurfaceDummy : DummyBaseVM, IManualTrueSurface, ICOMComponentLock
    {
        public ManualTrueSurfaceDummy(bool aSimulateDelay = false)
        {
            SimulateDelay = aSimulateDelay;
        }

        public bool Lock()
        {
            return doLock();
        }

        public void Unlock()
        {
            unlock();
        }

        public void CleanSurface()
        {
        }

        public async Task GotoSurface(CancellationToken ct)
        {
            // If ct is cancelled during the wait, Task.Delay throws before the increment, so only
            // completed calls are counted.
            await Task.Delay(DelayMs, ct);
            NumberOfGotoSurfaceCalls++;
        }

        public int NumberOfGotoSurfaceCalls { get; private set; }

        public void AddPoint()
        {

        }

        public int GetNumberOfSurfacePoints()
        {
            return 3;
        }
    }
}
