/*
 * Keeps a three-way numeric parameter (no value, one value, or a min/max range) in step between a
 * configuration object and its view model. The constructor builds a kind selector and two editors,
 * wires their change handlers, then mirrors the starting configuration into the view model.
 * Changing the kind replaces Config with a fresh object built from the Settings defaults. Editing
 * a value writes into Config only when Config already has the matching type. Every path ends by
 * rebuilding the display string, and most paths raise OnConfigChanged.
 */
using System;

namespace ElvoTra.Base
{
    public class VariableDoubleParameter
    {
        /// <summary>
        /// Immutable construction data: the caption and three entry labels for the kind selector,
        /// starting values used when the kind is switched, and limits applied to both editors.
        /// </summary>
        public class Settings
        {
            public readonly string Caption;
            public readonly string NoValueString;
            public readonly string SingleValueString;
            public readonly string RangeString;
            public readonly double InitialSingleValue, InitialRangeMin, InitialRangeMax;
            public readonly double LimitMin, LimitMax;

            public Settings(string aCaption, string aNoValueString, string aSingleValueString, string aRangeString, double aInitialSingleValue, double aInitialRangeMin, double aInitialRangeMax, double aLimitMin, double aLimitMax)
            {
                Caption = aCaption;
                NoValueString = aNoValueString;
                SingleValueString = aSingleValueString;
                RangeString = aRangeString;
                InitialSingleValue = aInitialSingleValue;
                InitialRangeMin = aInitialRangeMin;
                InitialRangeMax = aInitialRangeMax;
                LimitMin = aLimitMin;
                LimitMax = aLimitMax;
            }
        }

        public VariableDoubleParameter(Settings aSettings, VariableDoubleParameterConfiguration aInitialConfig)
        {
            VM = new VariableDoubleParameterVM();
            Config = aInitialConfig ?? throw new ArgumentNullException(nameof(aInitialConfig));

            // Entry order defines the kind index used throughout: 0 no value, 1 single value, 2
            // range.
            string[] entries = { aSettings.NoValueString, aSettings.SingleValueString, aSettings.RangeString };
            // Starts on the no-value entry; updateVMFromConfig below then moves the index to match
            // the supplied configuration.
            VM.ValueKind = new ListParameter<string>(aSettings.Caption, entries, x => x, entries[0]);

            VM.SingleValue.SetMinMax(aSettings.LimitMin, aSettings.LimitMax);
            VM.Range.SetMinMax(aSettings.LimitMin, aSettings.LimitMax);

            // Settings is captured here because valueKindChanged needs its initial values each
            // time the kind changes.
            VM.ValueKind.OnParameterChanged += () => valueKindChanged(aSettings);

            VM.SingleValue.OnParameterChanged += () =>
            {
                // Edits made while Config is another type are ignored, so Config is never changed
                // to a different type from here.
                if (Config is VariableDoubleParameterSingleValueConfiguration c)
                {
                    c.Value = VM.SingleValue.Value;
                    updateDisplayString();
                    OnConfigChanged?.Invoke();
                }
            };
            VM.Range.OnParameterChanged += () =>
            {
                if (Config is VariableDoubleParameterRangeConfiguration c)
                {
                    c.Min = VM.Range.ValueMin.Value;
                    c.Max = VM.Range.ValueMax.Value;

                    updateDisplayString();
                    OnConfigChanged?.Invoke();
                }
            };

            updateVMFromConfig();
        }

        public VariableDoubleParameterVM VM { get; }

        /// <summary>
        /// Only the constructor rejects null; SetConfig stores whatever it receives, and
        /// updateVMFromConfig treats null like the base type as "no value".
        /// </summary>
        public VariableDoubleParameterConfiguration Config { get; private set; }
        public event Action OnConfigChanged;

        /// <summary>
        /// Replaces the configuration from outside, refreshes the view model, then notifies
        /// listeners.
        /// </summary>
        public void SetConfig(VariableDoubleParameterConfiguration aConfig)
        {
            Config = aConfig;
            updateVMFromConfig();
            OnConfigChanged?.Invoke();
        }

        private void updateDisplayString()
        {
            // Uses G3, three significant digits, so 12.345 shows as "12.3" and a range of 1 to 5
            // shows as "1 - 5"; with neither flag set it shows "-".
            if (VM.HasSingleValue)
                VM.DisplayString = VM.SingleValue.Value.ToStringInvariant("G3");
            else if (VM.HasRange)
                VM.DisplayString = VM.Range.ValueMin.Value.ToStringInvariant("G3") + " - " + VM.Range.ValueMax.Value.ToStringInvariant("G3");
            else
                VM.DisplayString = "-";
        }

        private void valueKindChanged(Settings aSettings)
        {
            // Any index other than 0 or 1 falls through to the range kind.
            if (VM.ValueKind.ValueIndex == 0)
                Config = new VariableDoubleParameterConfiguration();
            else if (VM.ValueKind.ValueIndex == 1)
                Config = new VariableDoubleParameterSingleValueConfiguration(aSettings.InitialSingleValue);
            else
                Config = new VariableDoubleParameterRangeConfiguration(aSettings.InitialRangeMin, aSettings.InitialRangeMax);

            // Listeners are notified before the view model is refreshed, so during the event
            // DisplayString and the editors still reflect the previous configuration.
            OnConfigChanged?.Invoke();
            updateVMFromConfig();
        }

        /// <summary>
        /// Reads the concrete type of Config to set the editor values, the HasSingleValue and
        /// HasRange flags and the selector index, then rebuilds the display string from the updated
        /// view model.
        /// </summary>
        private void updateVMFromConfig()
        {
            if (Config is VariableDoubleParameterSingleValueConfiguration c)
            {
                VM.SingleValue.ValueSilent = c.Value;

                VM.HasRange = false;
                VM.HasSingleValue = true;
                VM.ValueKind.ValueIndexSilent = 1;
            }
            else if (Config is VariableDoubleParameterRangeConfiguration r)
            {
                VM.HasSingleValue = false;
                VM.HasRange = true;
                VM.Range.SetRangeSilent(r.Min, r.Max);
                VM.ValueKind.ValueIndexSilent = 2;
            }
            else
            {
                VM.HasRange = false;
                VM.HasSingleValue = false;
                VM.ValueKind.ValueIndexSilent = 0;
            }

            updateDisplayString();
        }
    }
}
