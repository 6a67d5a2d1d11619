/*
 * Sample positioner contract with its own Lock and Unlock, a position query, and a cancellable
 * asynchronous move to a SamplePositionerPosition.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Positioner
{
    public interface ISamplePositioner
    {
        bool Lock();
        void Unlock();
        SamplePositionerPosition GetCurrentPosition();
        Task MoveTo(SamplePositionerPosition position, CancellationToken ct);
    }
}
