/*
 * View model base for dummy components that tracks a lock flag and an optional simulated delay.
 * Each property raises a change notification only when its value actually changes. Subclasses take
 * the lock with doLock, check it with verifyLocked, release it with unlock, and may await
 * simulateDelayIfSet.
 */
using System;
using System.Threading.Tasks;
using ElvoTra.Base;

namespace ElvoTra.COM.DummyView
{
	public class DummyBaseVM : VMBase
	{
		private bool isLocked;
		public bool IsLocked
		{
			get { return isLocked; }
			set
			{
				if (isLocked != value)
				{
					isLocked = value;
					PropChanged(nameof(IsLocked));
				}
			}
		}

		private bool simulateDelay;
		public bool SimulateDelay
		{
			get { return simulateDelay; }
			set
			{
				if (simulateDelay != value)
				{
					simulateDelay = value;
					PropChanged(nameof(SimulateDelay));
				}
			}
		}

		private int delayMs;
		public int DelayMs
		{
			get { return delayMs; }
			set
			{
				if (delayMs != value)
				{
					delayMs = value;
					PropChanged(nameof(DelayMs));
				}
			}
		}

		/// <summary>
		/// Returns false and changes nothing if the component is already locked. Otherwise it sets
		/// IsLocked, which raises a change notification, and returns true.
		/// </summary>
		protected bool doLock()
		{
			if (IsLocked) return false;
			IsLocked = true;
			return true;
		}

		protected void unlock()
		{
			// Throws if the component is not locked, so an unlock without a matching lock fails
			// loudly.
			verifyLocked();
			IsLocked = false;
		}

		protected void verifyLocked()
		{
			if (!IsLocked) throw new Exception("Component not locked");
		}

        /// <summary>
        /// With SimulateDelay off this completes without waiting. DelayMs goes to Task.Delay
        /// unchecked, so -1 waits forever and any other negative value throws.
        /// </summary>
        protected async Task simulateDelayIfSet()
		{
			if (SimulateDelay) await Task.Delay(DelayMs);
		}
	}
}
