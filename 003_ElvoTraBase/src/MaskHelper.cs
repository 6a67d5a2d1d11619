/*
 * Builds boolean masks from float arrays by a threshold, widens existing true bands and counts
 * them.
 */
using System;

namespace ElvoTra.Base
{
	public class MaskHelper
	{
		public static bool[] CreateMaskByThreshold(float[] aArray, float aThreshold)
		{
			if (aArray == null)
			{
				throw new ArgumentNullException("aArray");
			}

			var len = aArray.Length;
			var tRetVal = new bool[len];
			for (var i = 0; i < len; i++)
			{
				tRetVal[i] = aArray[i] > aThreshold;
			}

			return tRetVal;
		}

		/// <summary>
		/// Grows each true band leftward from its start and then rightward from its end while
		/// values exceed the threshold; the mask needs at least as many entries as aArray.
		/// </summary>
		public static void ExtendMaskBandsByThresholdInplace(bool[] aMaskToChange, float[] aArray, float aThreshold)
		{
			var len = aArray.Length;
			for (var i = 0; i < len - 1; i++)
			{
				if (!aMaskToChange[i] && aMaskToChange[i + 1])
				{
					for (var j = i; j >= 0 && aArray[j] > aThreshold; j--)
					{
						aMaskToChange[j] = true;
					}
				}
			}
			for (var i = 1; i < len; i++)
			{
				if (aMaskToChange[i - 1] && !aMaskToChange[i])
				{
					for (var j = i; j < len && aArray[j] > aThreshold; j++)
					{
						aMaskToChange[j] = true;
					}
				}
			}
		}

		/// <summary>
		/// Counts runs of consecutive true entries; for example true, true, false, true gives 2,
		/// and an empty mask gives 0.
		/// </summary>
		public static int GetMaskBandCount(bool[] aMask)
		{
			var len = aMask.Length;
			if (len == 0)
			{
				return 0;
			}
			if (len == 1)
			{
				return aMask[0] ? 1 : 0;
			}

			var tRetVal = 0;

			var tInBand = false;
			for (var i = 0; i < len; i++)
			{
				var tActMask = aMask[i];
				if (tActMask)
				{
					if (!tInBand)
					{
						tRetVal++;
					}
					tInBand = true;
				}
				else
				{
					tInBand = false;
				}
			}
			
			return tRetVal;
		}

	}
}
