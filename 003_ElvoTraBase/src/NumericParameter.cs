/*
 * Holds a value of type T that can be limited to a minimum and maximum, and raises change
 * notifications when it changes. Every write goes through the Value setter. The setter clamps the
 * new value, compares it with the current one, asks an optional veto handler, remembers the
 * previous value and then fires the events. ValueSilent and SetMinMaxSilent raise a counter around
 * that setter, which suppresses the user-facing events. The range setters clamp the current value
 * again, and the increment and percentage members use dynamic arithmetic, so T must support +, -
 * and numeric conversion at run time.
 */
#region Using Directives

using System;

#endregion

namespace ElvoTra.Base
{
    public abstract class NumericParameter<T> : NumericParameterBase
    {
        #region Constructors

        /// <summary>
        /// Every stored value starts as Activator.CreateInstance&lt;T&gt;(), which is zero for
        /// numeric value types. The range starts as 0..0, but it has no effect until CheckMinimum
        /// or CheckMaximum is turned on.
        /// </summary>
        public NumericParameter(string aName) : base(aName)
        {
            lastValue = Activator.CreateInstance<T>();
            parameterValue = Activator.CreateInstance<T>();
            Minimum = Activator.CreateInstance<T>();
            Maximum = Activator.CreateInstance<T>();
            SmallIncrement = Activator.CreateInstance<T>();
            LargeIncrement = Activator.CreateInstance<T>();
        }      
        #endregion

        #region Events

        public event Action OnParameterSet;
        protected void DoOnParameterSet()
        {
            OnParameterSet?.Invoke();
        }

        /// <summary>
        /// A handler returning false rejects a pending change. With several subscribers, only the
        /// result of the last one invoked counts.
        /// </summary>
        public event Func<T, bool> OnIsNewValueAllowed;
        private bool doOnIsNewValueAllowed(T aNewValue)
        {
            // With no subscriber, every change is allowed.
            if (OnIsNewValueAllowed == null)
                return true;
            return OnIsNewValueAllowed(aNewValue);
        }
        #endregion

        #region Value
        public override IComparable GenericValue
        {
            get
            {
                return (IComparable)Value;
            }
        }

        public override IComparable GenericLastValue
        {
            get
            {
                return (IComparable)lastValue;
            }
        }

        private T lastValue;

        private bool settingRange;
        /// <summary>
        /// This is a counter rather than a bool so that nested silent calls, such as
        /// SetMinMaxSilent calling SetMinMax calling Value, keep suppression on until the outermost
        /// call ends.
        /// </summary>
        private int isSilentCounter;

        private T parameterValue;
        public T Value
        {
            get
            {
                return parameterValue;
            }

            set
            {
                // A silent write still goes through when the parameter is disabled.
                bool silent = isSilentCounter > 0;

                // This is reset first so that every early return leaves it false.
                NewValueIsDifferent = false;

                if (!IsEnabled && !silent)
                    return;

                bool valuesAreEqual;
                if (value is IComparable comparableValue)
                {
                    // comparableValue still refers to the original input, so the maximum test
                    // below also compares the unclamped value. For example, with a range of 0..10,
                    // writing -5 becomes 0.
                    if (CheckMinimum && comparableValue.CompareTo(Minimum) < 0)
                    {
                        value = Minimum;
                    }
                    if (CheckMaximum && comparableValue.CompareTo(Maximum) > 0)
                    {
                        value = Maximum;
                    }
                    // This compares the clamped value with the current one. For example, with a
                    // current value of 10 and a maximum of 10, writing 15 clamps to 10, counts as
                    // equal and changes nothing.
                    valuesAreEqual = value is IComparable clampedValue ? clampedValue.CompareTo(parameterValue) == 0 : parameterValue == null;
                }
                else
                {
                    valuesAreEqual = parameterValue == null && value == null;
                }

                // An equal write still raises OnParameterSet unless it is silent, so listeners see
                // the attempt.
                if (valuesAreEqual)
                {
                    if (!silent)
                    {
                        DoOnParameterSet();
                    }
                    return;
                }
                
                // The veto handler is skipped while a range update clamps the value again, so that
                // clamp cannot be refused.
                if (!settingRange && !doOnIsNewValueAllowed(value))
                    return;

                // The previous value is kept for GenericLastValue.
                lastValue = parameterValue;
                parameterValue = value;
                NewValueIsDifferent = !valuesAreEqual;

                // This change hook runs in both modes, while the other two events run only for
                // non-silent writes. The property notifications after them fire in both cases.
                doOnParameterChangedAlsoIfSilent(silent);
                if (!silent)
                {
                    doOnParameterChanged();
                    DoOnParameterSet();
                }
                Changed("Value");
                Changed("ValueForUserControlPercentage");
            }
        }

        public T ValueSilent
        {
            set
            {
                // The finally block restores the counter even if the setter or a handler throws.
                try
                {
                    isSilentCounter++;
                    Value = value;
                }
                finally
                {
                    isSilentCounter--;
                }
            }
        }

        /// <summary>
        /// This has no effect unless the maximum check is on.
        /// </summary>
        public override void SetToMaxValue()
        {
            if (CheckMaximum)
                Value = Maximum;
        }

        public override void SetToMinValue()
        {
            if (CheckMinimum)
                Value = Minimum;
        }

        #endregion

        #region CheckRange

        private bool checkMinimum;
        public override bool CheckMinimum
        {
            get
            {
                return checkMinimum;
            }

            set
            {
                if (checkMinimum != value)
                {
                    checkMinimum = value;
                    // Turning the check on clamps the current value at once, and turning it off
                    // leaves the value alone. Outside SetMinMax, the veto handler can still block
                    // this clamp.
                    if (Value is IComparable comparableValue && checkMinimum && comparableValue.CompareTo(Minimum) < 0)
                        Value = Minimum;
                    PropChanged("CheckMinimum");
                }
            }
        }

        private bool checkMaximum;
        public override bool CheckMaximum
        {
            get
            {
                return checkMaximum;
            }

            set
            {
                if (checkMaximum != value)
                {
                    checkMaximum = value;
                    if (Value is IComparable comparableValue && checkMaximum && comparableValue.CompareTo(Maximum) > 0)
                        Value = Maximum;
                    PropChanged("CheckMaximum");
                }
            }
        }

        /// <summary>
        /// SetMinMaxOnly clamps only against the checks that are already on. Turning both checks on
        /// afterwards clamps against the new bounds. settingRange keeps the veto handler out of all
        /// of these clamps.
        /// </summary>
        public void SetMinMax(T aMinimum, T aMaximum)
        {
            try
            {
                settingRange = true;
                SetMinMaxOnly(aMinimum, aMaximum);
                CheckMinimum = true;
                CheckMaximum = true;
            }
            finally
            {
                settingRange = false;
            }
        }

        public void SetMinMaxSilent(T aMinimum, T aMaximum)
        {
            try
            {
                isSilentCounter++;
                SetMinMax(aMinimum, aMaximum);
            }
            finally
            {
                isSilentCounter--;
            }
        }

        /// <summary>
        /// Unlike SetMinMaxOnly, this does not swap reversed bounds and does not set settingRange,
        /// so the veto handler can refuse the clamp.
        /// </summary>
        public void SetMinimum(T aMinimum)
        {
            Minimum = aMinimum;
            CheckMinimum = true;
            if (Value is IComparable comparableValue && comparableValue.CompareTo(Minimum) < 0)
                Value = Minimum;
            PropChanged("Minimum");
            Changed("ValueForUserControlPercentage");
        }

        public void SetMaximum(T aMaximum)
        {
            Maximum = aMaximum;
            CheckMaximum = true;
            if (Value is IComparable comparableValue && comparableValue.CompareTo(Maximum) > 0)
                Value = Maximum;
            PropChanged("Maximum");
            Changed("ValueForUserControlPercentage");
        }

        public void SetMinMaxOnly(T aMinimum, T aMaximum)
        {
            // Reversed bounds are swapped, so (10, 0) is stored as a minimum of 0 and a maximum of
            // 10. Bounds that are not IComparable are stored as given.
            if (aMinimum is IComparable m && aMaximum is IComparable M && m.CompareTo(M) > 0)
                (aMinimum, aMaximum) = (aMaximum, aMinimum);

            Minimum = aMinimum;
            Maximum = aMaximum;

            // The earlier flag is restored rather than cleared, so a call from SetMinMax keeps the
            // veto bypass for the checks it turns on afterwards.
            var oldSettingRange = settingRange;
            try
            {
                settingRange = true;
                if (Value is IComparable comparableValue)
                {
                    if (CheckMinimum && comparableValue.CompareTo(Minimum) < 0)
                        Value = Minimum;
                    if (CheckMaximum && comparableValue.CompareTo(Maximum) > 0)
                        Value = Maximum;
                }
            }
            finally
            {
                settingRange = oldSettingRange;
            }

            PropChanged("Minimum");
            PropChanged("Maximum");
            Changed("ValueForUserControlPercentage");
        }

        public T Minimum { get; private set; }
        public T Maximum { get; private set; }

        #endregion

        #region Increment

        public T SmallIncrement { get; set; }
        public T LargeIncrement { get; set; }

        public void SetIncrements(T aSmallIncrement, T aLargeIncrement)
        {
            SmallIncrement = aSmallIncrement;
            LargeIncrement = aLargeIncrement;
        }

        /// <summary>
        /// The sum is resolved at run time and passes through the Value setter. For example, a
        /// value of 9 with a step of 2 and a maximum of 10 ends at 10.
        /// </summary>
        public override void DoSmallIncrement()
        {
            if (SmallIncrement != null)
                Value += (dynamic)SmallIncrement;
        }

        public override void DoSmallDecrement()
        {
            if (SmallIncrement != null)
                Value -= (dynamic)SmallIncrement;
        }

        public override void DoLargeIncrement()
        {
            if (LargeIncrement != null)
                Value += (dynamic)LargeIncrement;
        }

        public override void DoLargeDecrement()
        {
            if (LargeIncrement != null)
                Value -= (dynamic)LargeIncrement;
        }

        #endregion

        #region UserControlPercentage

        public override double ValueForUserControlPercentage
        {
            get
            {
                // A percentage is defined only when both checks are on and the bounds and value
                // are non-null. Otherwise this logs a message and returns 0.
                if (CheckMinimum && CheckMaximum && Maximum != null && Minimum != null && Value != null)
                {
                    double percentage = 0.0;
                    // A zero-width range yields 0 instead of dividing by zero.
                    if (((dynamic)Maximum - Minimum) != 0)
                    {
                        // For example, a range of 0..200 with a value of 50 gives 25.
                        percentage = (double)((dynamic)Value - Minimum) / ((dynamic)Maximum - Minimum) * 100.0;
                    }
                    if (ValueChangeStyle == NumericParameterValueChangeStyle.Exponential)
                    {
                        // This maps the linear 0..100 scale onto a logarithmic one that still runs
                        // from 0 to 100. For example, 25 becomes 100·ln 26/ln 101 ≈ 70.6.
                        percentage = 100.0 * Math.Log(percentage + 1.0) / Math.Log(101.0);
                    }
                    return percentage;
                }
                else
                {
                    Console.WriteLine("Function only allowed for ranged and non-nullable parameter!");
                    return 0.0;
                }
            }
            set
            {
                if (CheckMinimum && CheckMaximum && Maximum != null && Minimum != null)
                {
                    if (ValueChangeStyle == NumericParameterValueChangeStyle.Exponential)
                    {
                        // This inverts the getter's curve, so exp(70.6·ln 101/100) − 1 ≈ 25.
                        value = (Math.Exp(value * Math.Log(101.0) / 100.0) - 1.0);
                    }
                    // The result goes through the Value setter, so it is clamped and can be
                    // vetoed. For example, a range of 0..200 with 25 percent gives 50.
                    Value = (T)(Minimum + value * ((dynamic)Maximum - Minimum) / 100.0);
                }
                else
                {
                    // Where the getter returns 0, the setter throws instead.
                    throw new Exception("Function only allowed for ranged parameter");
                }
            }
        }

        #endregion

        public override string ToString()
        {
            // A null value is shown as "null".
            return base.ToString() + " - " + (Value?.ToString() ?? "null");
        }
    }
}
