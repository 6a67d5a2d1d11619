/*
 * Lockable surface contract: clear the points, add a point, count the points, and move to the
 * surface asynchronously with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer
{
    public interface IManualTrueSurface : ICOMComponentLock
    {
        void CleanSurface();
        void AddPoint();
        Task GotoSurface(CancellationToken ct);
        int GetNumberOfSurfacePoints();
    }
}
