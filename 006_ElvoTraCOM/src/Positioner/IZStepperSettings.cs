/*
 * Travel range settings for the Z stepper: switch between the default and extended ranges, set or
 * read the extended range in microns, read the maximum and the limits, and reset the software Z
 * counter.
 */
using System.Threading.Tasks;
using ElvoTra.Base;

namespace ElvoTra.COM.Positioner
{
	public interface IZStepperSettings
    {
		Task UseDefaultZStepperTravelRange();
		Task UseExtendedZStepperTravelRange();
		Task SetExtendedZStepperTravelRange(double microns);
		double GetExtendedZStepperTravelRange();
		double GetMaximumZStepperTravelRange();
		DoubleRange GetExtendedZStepperTravelLimits();
		Task ResetSWZCounter();
	}
}
