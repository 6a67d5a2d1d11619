/*
 * Spreads 2·N+1 evenly spaced calibration pixel positions across a CCD chip, symmetric about its
 * centre and skipping a border fraction at each end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.SpectrographService.Contracts.Calibration
{
	public static class CalibrationPositionsOnCCDChip
	{
		public static IEnumerable<double> GetPixelPositionsForCalibration(int NrOfPositionsOnChipHalf, double unusedBorder0to1, int numberOfPixelsOnChip)
		{
			if (NrOfPositionsOnChipHalf <= 0)
			{
				throw new ArgumentOutOfRangeException("NrOfPositionsOnChipHalf");
			}
			if (unusedBorder0to1 < 0 || unusedBorder0to1 >= 0.5)
			{
				throw new ArgumentOutOfRangeException("unusedBorder0to1");
			}
			if (numberOfPixelsOnChip <= 0)
			{
				throw new ArgumentOutOfRangeException("numberOfPixelsOnChip");
			}

			var unusedBorder = unusedBorder0to1 * numberOfPixelsOnChip;
			var PixelPositionDifference = (numberOfPixelsOnChip - 2 * unusedBorder) / (NrOfPositionsOnChipHalf * 2);

			// Example: N=2, border 0.1, 1000 pixels gives border 100 and step 200, so positions
			// are 900, 700, 500, 300, 100; the centre uses integer division.
			var PixelPositionsOnCCDChip = Enumerable.Range(-NrOfPositionsOnChipHalf, 2 * NrOfPositionsOnChipHalf + 1).Select(i => numberOfPixelsOnChip / 2 - PixelPositionDifference * i).ToList();
			return PixelPositionsOnCCDChip;
		}
	}
}
