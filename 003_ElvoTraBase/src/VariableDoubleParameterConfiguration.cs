/*
 * Defines the persisted configuration types for the three-way parameter: the base class means no
 * value, and one subclass each holds a single value or a min/max pair. Each Clone override returns
 * a new object of the same type with the same field values. The range type can also load older
 * saved data, which has no Min and Max fields, by parsing a legacy string property.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base
{
    [ElvoTraSave("0835E7D3-D9CD-48BB-BB78-62DEE42DA0B4"), ElvoTraDescription("Double Parameter Config Base", "Enthält keinen, einen oder einen Bereich (min/max) von speicherbaren DoubleParametern")]
    public class VariableDoubleParameterConfiguration
    {
        /// <summary>
        /// Overridden in each subclass so a copy keeps its concrete type, which
        /// VariableDoubleParameter uses to decide the kind.
        /// </summary>
        public virtual VariableDoubleParameterConfiguration Clone() => new VariableDoubleParameterConfiguration();
    }

    [ElvoTraSave("5A6E29E8-D2B0-4954-8326-BCF595543A9A")]
    public class VariableDoubleParameterSingleValueConfiguration : VariableDoubleParameterConfiguration
    {
        [ElvoTraSave("D597BBA6-8FE8-4287-9505-8B5AF7AF1CFB")] public double Value;

        public VariableDoubleParameterSingleValueConfiguration()
        { }

        public VariableDoubleParameterSingleValueConfiguration(double aValue)
        {
            Value = aValue;
        }

        public override VariableDoubleParameterConfiguration Clone() => new VariableDoubleParameterSingleValueConfiguration(Value);
    }

    [ElvoTraSave("50D8E50F-754F-4ED2-B6B8-73923124682F", Version = 2)]
    public class VariableDoubleParameterRangeConfiguration : VariableDoubleParameterConfiguration, ILoadCompatible
    {
        /// <summary>
        /// Marked as first saved in version 2, so data from earlier versions carries no value here
        /// and LoadCompatible fills it in.
        /// </summary>
        [ElvoTraSave("7B4244E3-6468-41F4-9DC5-D4631482C5B2", FirstVersion = 2)] public double Min;
        [ElvoTraSave("31AB48CC-7312-40EE-8567-A3692CDAD4AB", FirstVersion = 2)] public double Max;

        public VariableDoubleParameterRangeConfiguration()
        { }

        public VariableDoubleParameterRangeConfiguration(double aMin, double aMax)
        {
            Min = aMin;
            Max = aMax;
        }

        public void LoadCompatible(LoadCompatibleContent aDescription)
        {
            // Only data saved before version 2 is converted; for newer data, the loaded Min and
            // Max are kept.
            if (aDescription.GetVersion<VariableDoubleParameterRangeConfiguration>() < 2)
            {
                getValuesFromValueString(aDescription.GetPropertyObject<string>("4AF7BE5E-C395-4D1F-B256-76BD6EEE27BE", "RangeString"), out double min, out double max);
                Min = min;
                Max = max;
            }
        }

        /// <summary>
        /// Splits on single spaces and parses the first two tokens, so "2.5 7.5" gives min 2.5 and
        /// max 7.5; a string with no space has no second token, and indexing it throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static void getValuesFromValueString(string aRangeString, out double aMin, out double aMax)
        {
            var minString = aRangeString.Split(' ')[0];
            var maxString = aRangeString.Split(' ')[1];
            aMin = minString.ParseDoubleInvariant();
            aMax = maxString.ParseDoubleInvariant();
        }

        public override VariableDoubleParameterConfiguration Clone() => new VariableDoubleParameterRangeConfiguration() { Min = Min, Max = Max };
    }
}
