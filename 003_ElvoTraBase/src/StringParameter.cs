/*
 * A named string parameter with optional length truncation, a veto event, a list of default values
 * and silent assignment. The Value setter checks equality, asks the veto handlers, stores and
 * truncates the value, raises PropChanged and then calls the change hooks. ValueSilent skips only
 * the normal changed hook.
 */
using System;
using System.Collections.Generic;

namespace ElvoTra.Base {
    public class StringParameter : Parameter {
        private IEnumerable<string> defaultValues;
        private int maxStringLength;

        /// <summary>
        /// A counter rather than a bool, so nested silent sets stay silent until the outermost one
        /// ends.
        /// </summary>
        private int isSilentCount;

        private string parameterValue;

        public event Func<string, bool> OnIsNewValueAllowed;

        public IEnumerable<string> DefaultValues { get => defaultValues; set {
                if(defaultValues != value) {
                    defaultValues = value;
                    PropChanged(nameof(DefaultValues));
                }
            }
        }

        public int MaxStringLength {
            get => maxStringLength; set {
                if(maxStringLength != value) {
                    maxStringLength = value;
                    // Shrinking the limit cuts the current value in place ("abcdef" with limit 3
                    // becomes "abc") without raising PropChanged for Value or calling change
                    // hooks.
                    if(parameterValue?.Length > maxStringLength) {
                        parameterValue = parameterValue.Substring(0, maxStringLength);
                    }
                    PropChanged(nameof(MaxStringLength));
                }
            }
        }

        public string Value {
            get => parameterValue; set{
                if(parameterValue == value) {
                    return;
                }
                if(!doOnIsNewValueAllowed(value)) {
                    return;
                }
                
                parameterValue = value;

                if(parameterValue != null && parameterValue.Length > MaxStringLength) {
                    parameterValue = parameterValue.Substring(0, maxStringLength);
                }

                PropChanged(nameof(Value));
                
                // This hook runs on every accepted change and is told whether the change was
                // silent. The normal hook below runs only outside silent sets.
                doOnParameterChangedAlsoIfSilent(isSilentCount > 0);

                if(isSilentCount <= 0) {
                    doOnParameterChanged();
                }
            }
        }

        /// <summary>
        /// Without handlers every value is allowed. With several handlers the result of the last
        /// one decides, as with any multicast delegate.
        /// </summary>
        private bool doOnIsNewValueAllowed(string aNewValue) => OnIsNewValueAllowed == null || OnIsNewValueAllowed(aNewValue);

        public string ValueSilent { set {
                try {
                    isSilentCount++;
                    Value = value;
                }
                finally {
                    isSilentCount--;
                }
            }
        }


        /// <summary>
        /// The limit must be set before Value: with the default limit 0, the default value would be
        /// truncated to an empty string.
        /// </summary>
        public StringParameter(string aName, string aDefaultValue = null) : base(aName) {
            maxStringLength = int.MaxValue;
            Value = aDefaultValue;
        }

        /// <summary>
        /// Copies the sequence so later changes to the caller's collection don't show up. The field
        /// is set directly, so no PropChanged is raised.
        /// </summary>
        public StringParameter(string aName, IEnumerable<string> aDefaultValues) : this(aName, (string)null) {
            defaultValues = new List<string>(aDefaultValues);
        }

        public StringParameter(string aName, IEnumerable<string> aDefaultValues, string aValue) : this(aName, (string)null) {
            defaultValues = new List<string>(aDefaultValues);
            // The initial value skips the normal changed hook because it is set silently.
            ValueSilent = aValue;
        }

        public override string ToString() {
            return base.ToString() + " - " + Value;
        }
    }
}
