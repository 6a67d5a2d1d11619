/*
 * Lockable XY mover that moves asynchronously to global coordinates, can be cancelled by token,
 * and reports the current GlobalPosition.
 */
using ElvoTra.Base;
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Positioner
{
    public interface IGlobalPositionXYMover : ICOMComponentLock
    {
        Task MoveTo(double x, double y, CancellationToken ct);
        GlobalPosition GetGlobalPosition();
    }
}
