/*
 * Lockable Z stepper contract that reads the current Z position and the limits, and moves
 * asynchronously to a Z position with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;

namespace ElvoTra.COM.Positioner
{
    public interface IZStepper
    {
        bool Lock();
        void Unlock();
        Task MoveTo(double zPosition, CancellationToken ct);
        double GetCurrentZPosition();
        ZStepperLimits GetLimits();
    }
}
