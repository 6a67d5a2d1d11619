/*
 * Moves the sample stage in X and Y, either to a particle's measurement position or to a given
 * position. Both interface methods log the call and hand off to PositionerMoveTo. It asks the user
 * to confirm moves longer than 1000, locks the positioner, runs the move in a cancellable progress
 * dialog, and unlocks the positioner afterwards.
 */
using System;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.Base.UI.UserQueries;
using ElvoTra.COM.Positioner;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Measurement {
	public class MoveToPosition : IMoveToPosition {
		private readonly IGlobalPositionXYMover samplePositioner;

		public MoveToPosition(IGlobalPositionXYMover aSamplePositioner) {
			samplePositioner = aSamplePositioner;
		}

		void IMoveToPosition.MoveToParticle(Particle aParticle) {
			Logger.LogWithCall("Particle Name: \"" + aParticle.Name + "\"");
			// A particle without a measurement position causes no move and no message.
			RealPositionMicrons position = aParticle.GetMeasurementPositionOrNull();
			if (position == null) {
				return;
			}
			PositionerMoveTo.MoveToPosition(samplePositioner, position);
		}

		void IMoveToPosition.MoveToPosition(RealPositionMicrons aPosition) {
			Logger.LogWithCall("Position: " + aPosition); 
			PositionerMoveTo.MoveToPosition(samplePositioner, aPosition);
		}
	}

	public static class PositionerMoveTo {
		public static void MoveToPosition(IGlobalPositionXYMover positioner, RealPositionMicrons aPosition) {
			// Z is set to 0 only for the distance check; the move itself uses X and Y alone.
			GlobalPosition samplePositionerPosition = new GlobalPosition(aPosition.X, aPosition.Y, 0);

			if (!askUserIfMovingDistanceOK(samplePositionerPosition, positioner)) {
				return;
			}

			// If another user holds the lock, a warning is shown and the stage does not move.
			if (!positioner.Lock()) {
				DialogHelper.ShowWarning("Sample Positioner is already in use (locked)", "ElvoTra Warning", null);
				return;
			}

			ProgressHelper.ShowCatchOCE("Moving to Position " + aPosition, async (p, ct) => {
				try {
					await positioner.MoveTo(samplePositionerPosition.X, samplePositionerPosition.Y, ct);
				} finally {
					positioner.Unlock();
				}
			});
		}

		private static bool askUserIfMovingDistanceOK(GlobalPosition position, IGlobalPositionXYMover positioner) {
			double distance = calcDistance(positioner.GetGlobalPosition(), position);
			// Example: moving from (0,0) to (600,800) is exactly 1000 and needs no question;
			// (600,801) gives about 1000.6, and the user is asked.
			return distance <= 1000 || AskUserIfEnoughSpaceForMovement.IsThereEnoughSpaceForMovement(distance);
		}

		private static double calcDistance(GlobalPosition currentPosition, GlobalPosition position) {
			double deltaX = currentPosition.X - position.X;
			double deltaY = currentPosition.Y - position.Y;
			return Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY));
		}
	}
}
