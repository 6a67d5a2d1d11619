/*
 * Translates between a global coordinate and the positions of the sample positioner, an optional
 * scan table and an optional Z stepper. The global position is the sum of the device positions. A
 * move to a global XY point drives only the sample positioner, and its target is computed from the
 * scan table's current offset. Locking is passed straight to the sample positioner, so a
 * positioner that checks its lock, such as SamplePositioner, needs Lock here before MoveTo.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.COM.ScanTable;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace ElvoTra.COM.Positioner
{
    public class GlobalPositionXYMover : IGlobalPositionXYMover, ICOMComponentLock
    {
        private readonly ISamplePositioner samplePositioner;
        private readonly IScanTable scanTableOrNull;
        private readonly IZStepper zStepperOrNull;

        public GlobalPositionXYMover(ISamplePositioner aSamplePositioner, IScanTable aScanTableOrNull = null, IZStepper aZStepperOrNull = null)
        {
            samplePositioner = aSamplePositioner ?? throw new ArgumentNullException(nameof(aSamplePositioner));
            scanTableOrNull = aScanTableOrNull;
            zStepperOrNull = aZStepperOrNull;
        }

        bool ICOMComponentLock.Lock()
        {
            return samplePositioner.Lock();
        }

        void ICOMComponentLock.Unlock()
        {
            samplePositioner.Unlock();
        }

        GlobalPosition IGlobalPositionXYMover.GetGlobalPosition()
        {
            var samplePositionerPosition = getSamplePositionerPosition();
            var scanTablePosition = getScanTablePosition();
            var zStepperPosition = getZStepperPosition();
            return calculateGlobalPosition(scanTablePosition, samplePositionerPosition, zStepperPosition);
        }

        async Task IGlobalPositionXYMover.MoveTo(double x, double y, CancellationToken ct)
        {
            Logger.LogInvoke(new { x, y });

            // The scan table is read once before the move and is not itself moved, so the sample
            // positioner target uses the offset at this moment.
            var scanTablePosition = getScanTablePosition();
            var samplePositionerPosition = calculateSamplePositionerPosition(x, y, scanTablePosition);
            await samplePositioner.MoveTo(samplePositionerPosition, ct);
            Logger.LogFinished();
        }

        private GlobalPosition calculateGlobalPosition(ScanTablePosition scanTablePosition, SamplePositionerPosition samplePositionerPosition, double zStepperPosition)
        {
            var globalX = samplePositionerPosition.X + scanTablePosition.X;
            var globalY = samplePositionerPosition.Y + scanTablePosition.Y;
            // Z has no sample positioner part: it is the Z stepper position (0 without a stepper)
            // plus the scan table Z.
            var globalZ = zStepperPosition + scanTablePosition.Z;
            return new GlobalPosition(globalX, globalY, globalZ);
        }

        private SamplePositionerPosition calculateSamplePositionerPosition(double globalX, double globalY, ScanTablePosition scanTablePosition)
        {
            // Example: global X 500 with the scan table at X 20 gives a sample positioner target
            // of 480, and calculateGlobalPosition adds the 20 back to report 500.
            var samplePositionerX = globalX - scanTablePosition.X;
            var samplePositionerY = globalY - scanTablePosition.Y;
            return new SamplePositionerPosition(samplePositionerX, samplePositionerY);
        }

        /// <summary>
        /// A missing scan table contributes a zero offset on all three axes, so the global position
        /// then comes only from the sample positioner and the Z stepper.
        /// </summary>
        private ScanTablePosition getScanTablePosition()
        {
            if (scanTableOrNull != null)
            {
                return scanTableOrNull.GetCurrentPosition();
            }
            return new ScanTablePosition(0, 0, 0);
        }

        private SamplePositionerPosition getSamplePositionerPosition()
        {
            return samplePositioner.GetCurrentPosition();
        }

        private double getZStepperPosition()
        {
            if (zStepperOrNull != null)
            {
                return zStepperOrNull.GetCurrentZPosition();
            }
            return 0;
        }
    }
}
