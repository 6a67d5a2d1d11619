/*
 * Checks that a steps tracker counts turret steps from the most recent zero position.
 * SteppingTurret keeps one integer step count: its current position reports that count, stepwise
 * moves add to it and setting zero clears it. The test sets zero on a turret that starts at 5000,
 * moves 300, and expects exactly one report of 300 and a last known position of 300.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using Xunit;

namespace ElvoTra.SpectroscopyClient.Tests
{
    public class UHTSStepsTrackerTests
    {
        /// <summary>
        /// The dummy spectrograph with a stepper count that moves stepwise and can be set to zero.
        /// </summary>
        private class SteppingTurret : SpectrographCalibration_DummyProxy, ISpectrographInfo, IUHTSSetup
        {
            /// <summary>
            /// The one count behind both interfaces, so a move or a zero through IUHTSSetup shows
            /// up in the next position read through ISpectrographInfo.
            /// </summary>
            private int steps;

            public SteppingTurret(int aSteps)
            {
                steps = aSteps;
            }

            Task<GratingPosition> ISpectrographInfo.GetCurrentPosition()
            {
                // Grating and wavelength stay fixed, taken from the first installed grating and
                // 500; only the step count in the position changes.
                var grating = ((ISpectrographInfo)this).GetInstalledGratings().Result.First();
                return Task.FromResult(new GratingPosition(grating, new UHTSSpectrographPosition(new Wavelength(500), steps)));
            }

            Task IUHTSSetup.MoveTurretStepwise(int nrOfSteps)
            {
                steps += nrOfSteps;
                return Task.CompletedTask;
            }

            Task IUHTSSetup.SetZeroPosition()
            {
                steps = 0;
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task Steps_after_a_new_zero_position_are_counted_from_the_new_zero()
        {
            var turret = new SteppingTurret(5000);
            // The same turret fills both roles, so the tracker reads back the steps that its own
            // calls changed.
            var tracker = new UHTSStepsTracker(turret, turret);
            var reported = new List<int>();
            tracker.OnUHTSStepsChanged += reported.Add;

            await tracker.SetZeroPosition();
            await tracker.MoveTurretStepwise(300);

            Assert.Equal(new[] { 300 }, reported);
            Assert.Equal(300, tracker.LastKnownPosition);
        }
    }
}
