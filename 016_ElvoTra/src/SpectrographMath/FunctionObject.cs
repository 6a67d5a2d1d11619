using System;

namespace ElvoTra.SpectrographMath
{
    /// <summary>
    /// Base of the parameter sets that a FunctionObject evaluates with.
    /// </summary>
    public abstract class FunctionParameters
    {
    }

    public abstract class FunctionObject<T> where T : FunctionParameters
    {
        public readonly T Parameters;

        public FunctionObject(T parameters)
        {
            Parameters = parameters;
            // Both directions default to identity; subclasses replace them in their constructor.
            function = (x => x);
            inverted_function = (x => x);
        }

        protected Func<double, double> function;//function from input to output value
        protected Func<double, double> inverted_function;//inverted function from output to input value

        /// <summary>
        /// Exposes the delegate itself, so a caller holding it keeps the function that was set at
        /// the time of reading.
        /// </summary>
        public Func<double, double> CalculateFunctionValue { get => function; }
        public Func<double, double> CalculateInverseFunctionValue { get => inverted_function; }
    }
}
