/*
 * Describes a sine of a given order over a fixed number of steps per period, with the amplitude in
 * radians and the phase expressed in steps. SineParameter can reduce the phase by whole periods.
 */
using System;

namespace ElvoTra.SpectrographMath
{
    public class SineParameter : FunctionParameters
    {
        public readonly double Amplitude_Rad;
        public readonly double Phase_Steps;

        public SineParameter(double amplitude_Rad, double phase_Steps)
        {
            Amplitude_Rad = amplitude_Rad;
            Phase_Steps = phase_Steps;
        }

        public SineParameter GetSineParameter_WithLimitedPhase(int stepsForOneCompletePhase)
        {
            // The cast truncates toward zero, so the reduced phase keeps its sign. With 1000
            // steps, 2500 gives 500 and -2500 gives -500.
            var numberOfCompletePhases = (int)(Phase_Steps / stepsForOneCompletePhase);
            var phaseStepsBelowLimit = Phase_Steps - numberOfCompletePhases * stepsForOneCompletePhase;

            return new SineParameter(Amplitude_Rad, phaseStepsBelowLimit);
        }
    }

    public class SineFunctionDefinition : FunctionObject<SineParameter>
    {
        public readonly int Sine_Order;
        public readonly int StepsPerPhase;

        public SineFunctionDefinition(SineParameter parameter, int sineOrder, int stepsPerPhase) : base(parameter)
        {
            // The order must be at least 1, and stepsPerPhase must be positive so that it can
            // serve as a divisor below.
            if(sineOrder < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(sineOrder));
            }

            if(stepsPerPhase <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(stepsPerPhase));
            }

            Sine_Order = sineOrder;
            StepsPerPhase = stepsPerPhase;

            function = GetSineValueForStep;
            inverted_function = GetStepForSineValue;
        }

        double GetSineValueForStep(double absolute_step)
        {
            // Computes A·sin(order·2π·(step + phase)/stepsPerPhase). With order 1, 1000 steps per
            // period and a phase of 0, step 250 returns the full amplitude.
            return Parameters.Amplitude_Rad * Math.Sin(Sine_Order * 2.0 * Math.PI * (absolute_step + Parameters.Phase_Steps) / StepsPerPhase);
        }

        double GetStepForSineValue(double aSineValue)
        {
            throw new NotImplementedException("gibts noch nicht...");
        }
    }
}
