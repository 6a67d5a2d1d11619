/*
 * Edits one Parameter, bound through ParameterProperty, that must be a StringParameter or a
 * NumericParameterBase, shown as text. setTextFromParameterValue writes the parameter's value into
 * Text, and checkForChangedText parses user text back on Enter or loss of keyboard focus,
 * reverting invalid numbers. Three flags coordinate the two directions: userChangedText protects a
 * pending edit from external value changes, textWasChecked records whether Text already matches
 * the parameter, and dontCheckChangedText blocks the focus-loss check while a key handler commits
 * or reverts. A 10-second DispatcherTimer, restarted on each interaction, also holds back external
 * updates and refreshes Text when it ticks. For numeric parameters, key presses are filtered, and
 * arrow and page keys step the value directly.
 */
namespace ElvoTra.Base
{
    using System;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Globalization;

    public class NumericAndStringParameterTextBox : TextBox
    {
        /// <summary>
        /// The change callback is parameterBindingChanged. It checks the type, moves the
        /// PropertyChanged subscription from the old parameter to the new one and refreshes the
        /// box.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register(nameof(Parameter), typeof(Parameter), typeof(NumericAndStringParameterTextBox), new PropertyMetadata(parameterBindingChanged));
        /// <summary>
        /// Set once a key edits the text or a paste happens, and cleared on commit, revert, focus
        /// loss or rebinding. While it is set, external value changes never overwrite Text.
        /// </summary>
        private bool userChangedText = false;

        /// <summary>
        /// Non-null while the user has interacted within the last 10 seconds; parameterChanged
        /// skips refreshes while it exists.
        /// </summary>
        private DispatcherTimer userInteractedTimer = null;

        public NumericAndStringParameterTextBox()
        {
            // No Parameter is set yet at construction, so this shows the unbound placeholder text
            // and disables the box.
            checkNewParameterBinding();
            this.IsEnabledChanged += this.numericAndStringParameterTextBox_IsEnabledChanged;
            this.Loaded += this.numericAndStringParameterTextBox_Loaded;
            this.Unloaded += this.numericAndStringParameterTextBox_Unloaded;

            // Pastes routed through this binding mark the text as changed; see pasteExecuted.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, this.pasteExecuted));
        }

        private void pasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // For paste, it isn't ensured that the right type (like int) is pasted on OnLostFocus
            // => set the changed flag ourselves to make sure it will be checked
            this.Paste();
            // userChangedText also keeps a parameter update from replacing the pasted text before
            // it is committed.
            this.userChangedText = true;
            this.textWasChecked = false;
        }

        public Parameter Parameter
        {
            get { return (Parameter)GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }

        public event Action OnFocusLostAfterTextChanged;

        /// <summary>
        /// PropertyChanged subscriptions exist only while the box is loaded. Removing before adding
        /// keeps a repeated Loaded from subscribing twice.
        /// </summary>
        private void numericAndStringParameterTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Parameter == null)
            {
                return;
            }
            this.Parameter.PropertyChanged -= this.parameter_PropertyChanged;
            this.Parameter.PropertyChanged += this.parameter_PropertyChanged;
            this.checkNewParameterBinding();
        }

        /// <summary>
        /// Drops the subscription and the pending timer, so an unloaded box neither reacts to the
        /// parameter nor ticks later.
        /// </summary>
        private void numericAndStringParameterTextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.Parameter != null)
            {
                this.Parameter.PropertyChanged -= this.parameter_PropertyChanged;
            }
            if (this.userInteractedTimer != null)
            {
                this.userInteractedTimer.Stop();
                this.userInteractedTimer = null;
            }
        }

        /// <summary>
        /// Numeric text is selected completely, while string parameters keep the default
        /// double-click selection.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            if (!(this.Parameter is StringParameter))
            {
                this.SelectAll();
            }
        }       

        /// <summary>
        /// Refreshes the text unless an edit is pending, selects all for numeric parameters and
        /// starts the interaction timer.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            if (!this.userChangedText)
            {
                this.setTextFromParameterValue();
            }

            if (!(this.Parameter is StringParameter))
            {
                this.SelectAll();
            }

            this.userInteractsWithControl();
        }

        /// <summary>
        /// Each call pushes the refresh back by a full 10 seconds. Example: focus at 0 s and an
        /// external change at 3 s leave Text as it is; if nothing else happens, the tick at about
        /// 10 s writes the new value, unless a key has set userChangedText in between.
        /// </summary>
        private void userInteractsWithControl()
        {
            if (this.Dispatcher == null)
            {
                return;
            }
            if (this.userInteractedTimer != null)
            {
                this.userInteractedTimer.Stop();
                this.userInteractedTimer.Start();
            }
            else
            {
                // This constructor starts the timer at once. The tick runs at ApplicationIdle
                // priority and refreshes Text only if no edit is pending, then discards the timer
                // so that parameterChanged works again.
                this.userInteractedTimer = new DispatcherTimer(TimeSpan.FromSeconds(10), DispatcherPriority.ApplicationIdle,
                    (s, e) =>
                    {
                        if (!this.userChangedText)
                        {
                            this.setTextFromParameterValue();
                        }
                        this.userInteractedTimer?.Stop();
                        this.userInteractedTimer = null;
                    },
                    this.Dispatcher);
            }
        }

        private void clearUserInteractsWithControl()
        {
            if (this.userInteractedTimer != null)
            {
                this.userInteractedTimer.Stop();
                this.userInteractedTimer = null;
            }
        }

        /// <summary>
        /// Refreshes the text and restarts the timer on every click. A click on an unfocused box
        /// takes focus and is marked handled, so the TextBox does not place the caret and the
        /// select-all done in OnGotKeyboardFocus for numeric parameters remains.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            if (!this.userChangedText)
            {
                this.setTextFromParameterValue();
            }

            this.userInteractsWithControl();

            if (!this.IsKeyboardFocusWithin)
            {
                this.Focus();
                e.Handled = true;
            }
        }

        private bool autoFocusOnEnabled = false;
        private bool textWasChecked = false;
        private bool dontCheckChangedText = false;
        /// <summary>
        /// Focus loss ends the edit session: the pending-edit flag and the timer are reset before
        /// the text is committed.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            this.userChangedText = false;
            this.clearUserInteractsWithControl();

            // Losing keyboard focus because the box was disabled while focused marks it for
            // refocusing when it is enabled again.
            if (!this.IsEnabled && this.IsFocused)
            {
                this.autoFocusOnEnabled = true;
            }

            try
            {
                // Only check, when the text was not checked by the enter key event
                // This makes sure that the selection stays in the text box on enter
                if (!this.dontCheckChangedText && !this.textWasChecked)
                {
                    this.checkForChangedText();
                    // Raised whenever the text was unchecked at focus loss. That includes focus
                    // loss after keys such as Left or Right that changed nothing, and after a
                    // parse failure that was reverted.
                    this.OnFocusLostAfterTextChanged?.Invoke();
                }
            }
            finally
            {
                // finally keeps the base focus handling running even when the commit throws.
                base.OnLostKeyboardFocus(e);
            }
        }

        /// <summary>
        /// Restores keyboard focus only when the box still holds logical focus and keyboard focus
        /// sits on its focus scope element itself. The marker is cleared on every enable either
        /// way.
        /// </summary>
        private void numericAndStringParameterTextBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsEnabled)
            {
                if (this.autoFocusOnEnabled && this.IsFocused && FocusManager.GetFocusScope(this) == Keyboard.FocusedElement)
                {
                    Keyboard.Focus(this);
                }
                this.autoFocusOnEnabled = false;
            }
        }

        /// <summary>
        /// Throws for parameters that are neither NumericParameterBase nor StringParameter. A new
        /// parameter is subscribed here only when the box is already loaded, since otherwise the
        /// Loaded handler does it. The old one is unsubscribed, and a null new value leads to the
        /// placeholder text.
        /// </summary>
        private static void parameterBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisClass = (NumericAndStringParameterTextBox)d;
            if (e.NewValue is Parameter newParameter)
            {
                var tmpNumericParam = e.NewValue as NumericParameterBase;
                var tmpStringParam = e.NewValue as StringParameter;
                if (newParameter == null || (tmpNumericParam == null && tmpStringParam == null))
                {
                    throw new Exception("Unknown Parameter Type:" + e.NewValue.GetType());
                }

                if (thisClass.IsLoaded)
                {
                    newParameter.PropertyChanged -= thisClass.parameter_PropertyChanged;
                    newParameter.PropertyChanged += thisClass.parameter_PropertyChanged;
                }

                thisClass.SetCurrentValue(ParameterProperty, newParameter);
            }

            var oldValue = e.OldValue as Parameter;
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= thisClass.parameter_PropertyChanged;
            }

            thisClass.checkNewParameterBinding();
        }

        /// <summary>
        /// Drops any pending edit and the timer so the new parameter's value is shown, and copies
        /// the parameter's enabled and read-only state.
        /// </summary>
        private void checkNewParameterBinding()
        {
            this.userChangedText = false;
            this.clearUserInteractsWithControl();

            if (this.Parameter == null)
            {
                this.Text = "No Binding";
                this.IsEnabled = false;
                return;
            }

            this.IsEnabled = this.Parameter.IsEnabled;
            this.IsReadOnly = this.Parameter.IsReadOnly;
            this.parameterChanged();
            // Switching IsUndoEnabled off clears the undo stack, so undo cannot bring back text
            // from before this binding.
            this.IsUndoEnabled = false;
            this.IsUndoEnabled = true;
        }

        /// <summary>
        /// PropertyChanged may arrive on another thread, so the handling runs synchronously on the
        /// UI thread. Only IsEnabled, IsReadOnly and Value are handled; nameof on the generic
        /// NumericParameter's Value yields just the name Value, which matches any parameter type.
        /// </summary>
        private void parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var dlg = new Action(() =>
            {
                if (this.Parameter == null)
                {
                    return;
                }

                if (e.PropertyName == nameof(Parameter.IsEnabled))
                {
                    this.IsEnabled = this.Parameter.IsEnabled;
                }
                else if (e.PropertyName == nameof(Parameter.IsReadOnly))
                {
                    this.IsReadOnly = this.Parameter.IsReadOnly;
                }
                else if (e.PropertyName == nameof(NumericParameter<double>.Value))
                {
                    this.parameterChanged();
                }
            });

            if (this.Dispatcher.CheckAccess())
            {
                dlg();
            }
            else
            {
                try
                {
                    this.Dispatcher.Invoke(dlg);
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                    Logger.Log("TaskCanceledException in " + nameof(NumericAndStringParameterTextBox) + "." + nameof(this.parameter_PropertyChanged), LogLevel.Info);
                }
            }
        }

        /// <summary>
        /// External value changes reach Text only when no edit is pending and there was no
        /// interaction in the last 10 seconds.
        /// </summary>
        private void parameterChanged()
        {
            if (userChangedText)
            {
                return;
            }

            if (this.userInteractedTimer != null)
            {
                return;
            }

            this.setTextFromParameterValue();
        }

        /// <summary>
        /// Marks the text as matching the parameter. Integer types are formatted with their
        /// StringFormat in the invariant culture, and a null NullableDoubleParameter value gives
        /// empty text. Any other parameter type throws.
        /// </summary>
        private void setTextFromParameterValue()
        {
            this.textWasChecked = true;

            if (this.Parameter is StringParameter stringParameter)
            {
                this.Text = stringParameter.Value;
            }
            else if (this.Parameter is IntParameter intParameter)
            {
                this.Text = intParameter.Value.ToString(intParameter.StringFormat, CultureInfo.InvariantCulture);
            }
            else if (this.Parameter is UnsignedLongParameter uLongParameter)
            {
                this.Text = uLongParameter.Value.ToString(uLongParameter.StringFormat, CultureInfo.InvariantCulture);
            }
            else if (this.Parameter is UnsignedIntParameter uIntParameter)
            {
                this.Text = uIntParameter.Value.ToString(uIntParameter.StringFormat, CultureInfo.InvariantCulture);
            }
            else if (this.Parameter is FloatParameter floatParameter)
            {
                this.Text = floatParameter.Value.ToStringInvariant(floatParameter.StringFormat);
            }
            else if (this.Parameter is DoubleParameter doubleParameter)
            {
                this.Text = doubleParameter.Value.ToStringInvariant(doubleParameter.StringFormat);
            }
            else if (this.Parameter is NullableDoubleParameter nullableDoubleParameter)
            {
                this.Text = nullableDoubleParameter.Value?.ToStringInvariant(nullableDoubleParameter.StringFormat);
            }
            else
            {
                throw new Exception("Unknown Parameter Type:" + this.Parameter.GetType());
            }
        }

        /// <summary>
        /// Parses Text into the parameter, then rewrites Text from the stored value so it shows the
        /// parameter's format. For an IntParameter, 007 is stored as 7 and Text is rebuilt from 7.
        /// For a NullableDoubleParameter, empty or whitespace text stores null.
        /// </summary>
        private void checkForChangedText()
        {
            try
            {
                this.textWasChecked = true;

                if (this.Parameter is StringParameter stringParameter)
                {
                    stringParameter.Value = this.Text;
                    this.setTextFromParameterValue();
                }
                else if (this.Parameter is IntParameter intParameter)
                {
                    intParameter.Value = int.Parse(this.Text, CultureInfo.InvariantCulture);
                    this.setTextFromParameterValue();
                }
                else if (this.Parameter is UnsignedLongParameter uLongParameter)
                {
                    uLongParameter.Value = ulong.Parse(this.Text, CultureInfo.InvariantCulture);
                    this.setTextFromParameterValue();
                }
                else if (this.Parameter is UnsignedIntParameter uIntParameter)
                {
                    uIntParameter.Value = uint.Parse(this.Text, CultureInfo.InvariantCulture);
                    this.setTextFromParameterValue();
                }
                else if (this.Parameter is FloatParameter floatParameter)
                {
                    floatParameter.Value = this.Text.ParseFloatInvariant();
                    this.setTextFromParameterValue();
                }
                else if (this.Parameter is DoubleParameter doubleParameter)
                {
                    doubleParameter.Value = this.Text.ParseDoubleInvariant();
                    this.setTextFromParameterValue();
                }
                else if (this.Parameter is NullableDoubleParameter nullableDoubleParameter)
                {
                    if (string.IsNullOrWhiteSpace(this.Text))
                    {
                        nullableDoubleParameter.Value = null;
                    }
                    else
                    {
                        nullableDoubleParameter.Value = this.Text.ParseDoubleInvariant();
                    }
                    this.setTextFromParameterValue();
                }
                else
                {
                    throw new Exception("Unknown Parameter Type:" + this.Parameter.GetType());
                }
            }
            catch (Exception ex) when (!(this.Parameter is StringParameter) && 
                                        (ex is System.FormatException || ex is System.OverflowException || ex is ArgumentNullException))
            {
                // Example: abc in an IntParameter throws FormatException, and -1 in an
                // UnsignedIntParameter throws OverflowException. The old value comes back
                // selected, textWasChecked is set to false so the next focus loss checks again,
                // and Focus keeps the caret in the box. Errors for a StringParameter propagate.
                this.setTextFromParameterValue();
                this.SelectAll();
                this.textWasChecked = false;
                this.Focus();
                return;
            }
        }

        /// <summary>
        /// Every key restarts the interaction timer. base.OnPreviewKeyDown runs in finally, so it
        /// still runs after each early return, and swallowed keys reach it with Handled set.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            this.userInteractsWithControl();
            try
            {
                if (this.Parameter == null || this.IsReadOnly)
                {
                    return;
                }

                // Enter commits at once unless the box accepts returns; dontCheckChangedText
                // blocks the focus-loss check while the commit runs.
                if ((e.Key == Key.Return || e.Key == Key.Return) && !this.AcceptsReturn)
                {
                    try
                    {
                        this.userChangedText = false;
                        this.dontCheckChangedText = true;
                        this.checkForChangedText();
                    }
                    finally
                    {
                        this.dontCheckChangedText = false;
                    }

                    return;
                }
                else if (e.Key == Key.Escape)
                {
                    // Escape discards the edit by rewriting Text from the parameter and selecting
                    // it, which also marks the text as checked.
                    try
                    {
                        this.userChangedText = false;
                        this.dontCheckChangedText = true;
                        this.setTextFromParameterValue();
                        this.SelectAll();
                    }
                    finally
                    {
                        this.dontCheckChangedText = false;
                    }

                    return;
                }
                else if (e.Key == Key.Tab ||
                    e.Key == Key.RWin || e.Key == Key.LWin ||
                    e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.System)
                {
                    return;
                }

                // This must be set before SetNextValue is called
                // SetNextValue will trigger the UI to change
                // and we don't want to set userChangedText in such cases
                this.textWasChecked = false;

                // A full StringParameter swallows further character keys, but Ctrl or Alt
                // combinations and editing or caret keys pass, and F1 is left unhandled. Example:
                // with MaxStringLength 5 and Text abcde, typing x is swallowed and Backspace still
                // works.
                StringParameter tmpStrParam = this.Parameter as StringParameter;
                if (tmpStrParam != null && this.Text.Length >= tmpStrParam.MaxStringLength &&
                    !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) &&
                    !Keyboard.IsKeyDown(Key.LeftAlt) && !Keyboard.IsKeyDown(Key.RightAlt) &&
                    !isNonCharacterKey(e.Key))
                {
                    e.Handled = e.Key != Key.F1;
                    return;
                }

                NumericParameterBase param = this.Parameter as NumericParameterBase;
                if (param != null)
                {
                    // Comma and numpad decimal insert a point at the caret instead, without
                    // replacing any selection. Example: Text 12 with the caret at 2 becomes 12.
                    // with the caret at 3. The early return leaves userChangedText unset, but the
                    // cleared textWasChecked still makes focus loss parse the text.
                    if (e.Key == Key.OemComma || e.Key == Key.Decimal)
                    {
                        int selStart = this.SelectionStart;
                        this.Text = this.Text.Insert(selStart, ".");
                        this.SelectionStart = selStart + 1;
                        e.Handled = true;
                        return;
                    }

                    // Swallows any other character key for numeric parameters. Digits, signs,
                    // period, comma and their keypad forms pass, and E passes except for the
                    // integer parameter types, so 1E5 can be typed for a DoubleParameter.
                    if ((e.Key < Key.D0 || e.Key > Key.D9) &&
                        (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) &&
                        ((this.Parameter is IntParameter || this.Parameter is UnsignedLongParameter || this.Parameter is UnsignedIntParameter) || e.Key != Key.E) &&
                        e.Key != Key.OemPlus &&
                        e.Key != Key.OemMinus &&
                        e.Key != Key.OemPeriod &&
                        e.Key != Key.OemComma &&
                        e.Key != Key.Subtract &&
                        e.Key != Key.Add &&
                        e.Key != Key.Decimal &&
                        !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) &&
                        !Keyboard.IsKeyDown(Key.LeftAlt) && !Keyboard.IsKeyDown(Key.RightAlt) &&
                        !isNonCharacterKey(e.Key))
                    {
                        e.Handled = e.Key != Key.F1;
                        return;
                    }

                    // Steps the value directly, and Ctrl with PageUp or PageDown jumps to the
                    // maximum or minimum. Both userChangedText and the timer are cleared first, so
                    // if the parameter reports the new Value, parameterChanged rewrites Text from
                    // it and drops any typed text; the timer is restarted afterwards.
                    if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.PageUp || e.Key == Key.PageDown)
                    {
                        try
                        {
                            this.dontCheckChangedText = true;
                            this.userChangedText = false;
                            this.clearUserInteractsWithControl();

                            bool isCtrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

                            if (e.Key == Key.Up)
                            {
                                param.DoSmallIncrement();
                            }

                            if (e.Key == Key.Down)
                            {
                                param.DoSmallDecrement();
                            }

                            if (e.Key == Key.PageUp)
                            {
                                if (isCtrl)
                                {
                                    param.SetToMaxValue();
                                }
                                else
                                {
                                    param.DoLargeIncrement();
                                }
                            }

                            if (e.Key == Key.PageDown)
                            {
                                if (isCtrl)
                                {
                                    param.SetToMinValue();
                                }
                                else
                                {
                                    param.DoLargeDecrement();
                                }
                            }

                            this.userInteractsWithControl();

                            return;
                        }
                        finally
                        {
                            this.dontCheckChangedText = false;
                        }
                    }
                }

                // Any other key counts as an edit: later parameter changes are not written into
                // Text until the edit is committed or discarded.
                this.userChangedText = true;
                this.clearUserInteractsWithControl();
            }
            finally
            {
                base.OnPreviewKeyDown(e);
            }
        }

        /// <summary>
        /// Keys that edit text or move the caret without inserting a character; both key filters
        /// let them pass.
        /// </summary>
        private static bool isNonCharacterKey(Key aKey)
        {
            switch (aKey)
            {
                case Key.Back:
                case Key.Delete:
                case Key.Left:
                case Key.Right:
                case Key.Up:
                case Key.Down:
                case Key.PageDown:
                case Key.PageUp:
                case Key.Home:
                case Key.End:
                case Key.Insert:
                case Key.Tab:
                case Key.OemBackTab:
                    return true;
                default:
                    return false;
            }
        }        
    }
}
