/*
 * Extends CheckBox so that a click runs one of two commands, chosen by the current IsChecked
 * state, in place of the usual toggle. It can also derive IsEnabled from that command's
 * CanExecute, combined with IsEnabledOverride. Every trigger that can change this result ends in
 * CheckIsEnabledFromCommands: the command property callbacks, CanExecuteChanged of either command,
 * the IsChecked value-changed descriptor and the override callback. The subscriptions are dropped
 * on Unloaded and rebuilt on Loaded, so the control can be removed from the tree and inserted
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;

namespace ElvoTra.Base
{
    public class ExtendedCheckBox : CheckBox
    {
        /// <summary>
        /// Changing either command moves the CanExecuteChanged subscription from the old command to
        /// the new one through commandsChangedCallback, then recomputes IsEnabled.
        /// </summary>
        public static readonly DependencyProperty UncheckedClickCommandProperty = DependencyProperty.Register("UncheckedClickCommand", typeof(ICommand), typeof(ExtendedCheckBox),
                                            new PropertyMetadata(commandsChangedCallback));

        public static readonly DependencyProperty CheckedClickCommandProperty = DependencyProperty.Register("CheckedClickCommand", typeof(ICommand), typeof(ExtendedCheckBox),
                                            new PropertyMetadata(commandsChangedCallback));

        /// <summary>
        /// Defaults to true, so by default only CanExecute decides IsEnabled. Setting it to false
        /// forces the box disabled, but only while AutoEnabledFromCommands is on, because otherwise
        /// the recompute returns early.
        /// </summary>
        public static readonly DependencyProperty IsEnabledOverrideProperty = DependencyProperty.Register("IsEnabledOverride", typeof(bool), typeof(ExtendedCheckBox),
                                            new PropertyMetadata(true, isEnabledOverrideChangedCallback));

        public ExtendedCheckBox()
        {
            // This is a plain property with no callback, so switching it later takes effect only
            // at the next trigger. Turning it off does not restore IsEnabled.
            AutoEnabledFromCommands = true;
            DependencyPropertyDescriptor isCheckedDescriptor = System.ComponentModel.
                     DependencyPropertyDescriptor.FromProperty(ToggleButton.IsCheckedProperty, typeof(CheckBox));

            if (isCheckedDescriptor != null)
            {
                // A change of IsChecked selects the other command, so IsEnabled has to be
                // recomputed each time the check state flips.
                isCheckedDescriptor.AddValueChanged(this, OnIsCheckedChangedMethod);
            }

            // The descriptor and CanExecuteChanged subscriptions keep this control reachable from
            // long-lived objects; they are released here and re-added when the control is
            // loaded again.
            Unloaded += ExtendedCheckBox_Unloaded;
            Loaded += ExtendedCheckBox_Loaded;
        }

        private void OnIsCheckedChangedMethod(object sender, EventArgs e)
        {
            CheckIsEnabledFromCommands();
        }

        void ExtendedCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Remove first so a subscription is never held twice.
            ExtendedCheckBox_Unloaded(sender, e);
            if (UncheckedClickCommand != null)
            {
                UncheckedClickCommand.CanExecuteChanged += CheckIsEnabledFromCommands;
            }
            if (CheckedClickCommand != null)
            {
                CheckedClickCommand.CanExecuteChanged += CheckIsEnabledFromCommands;
            }

            DependencyPropertyDescriptor isCheckedDescriptor = System.ComponentModel.
                                        DependencyPropertyDescriptor.FromProperty(ToggleButton.IsCheckedProperty, typeof(CheckBox));

            if (isCheckedDescriptor != null)
            {
                isCheckedDescriptor.AddValueChanged(this, OnIsCheckedChangedMethod);
            }
            // Recompute once after resubscribing, because CanExecute may have changed while the
            // control was unloaded and no event reached it.
            CheckIsEnabledFromCommands();
        }

        static private void isEnabledOverrideChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedCheckBox checkbox = d as ExtendedCheckBox;
            if (checkbox != null)
            {
                checkbox.CheckIsEnabledFromCommands();
            }
        }

        void ExtendedCheckBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (UncheckedClickCommand != null)
            {
                UncheckedClickCommand.CanExecuteChanged -= CheckIsEnabledFromCommands;
            }
            if (CheckedClickCommand != null)
            {
                CheckedClickCommand.CanExecuteChanged -= CheckIsEnabledFromCommands;
            }

            DependencyPropertyDescriptor isCheckedDescriptor = System.ComponentModel.
                                        DependencyPropertyDescriptor.FromProperty(ToggleButton.IsCheckedProperty, typeof(CheckBox));

            if (isCheckedDescriptor != null)
            {
                isCheckedDescriptor.RemoveValueChanged(this, OnIsCheckedChangedMethod);
            }
        }

        [Description("Wird ausgeführt, wenn man auf eine nicht gecheckte Checkbox klickt")]
        [Category("ElvoTra")]
        public ICommand UncheckedClickCommand
        {
            get { return (ICommand)GetValue(UncheckedClickCommandProperty); }
            set { SetValue(UncheckedClickCommandProperty, value); }
        }

        [Description("Wird ausgeführt, wenn man auf eine gecheckte Checkbox klickt")]
        [Category("ElvoTra")]
        public ICommand CheckedClickCommand
        {
            get { return (ICommand)GetValue(CheckedClickCommandProperty); }
            set { SetValue(CheckedClickCommandProperty, value); }
        }


        public bool IsEnabledOverride
        {
            get { return (bool)GetValue(IsEnabledOverrideProperty); }
            set { SetValue(IsEnabledOverrideProperty, value); }
        }

        /// <summary>
        /// Wenn gesetzt, wird IsEnabled via CanExecute eines der beiden Klick-Kommandos gesetzt (oder-logik)
        /// </summary>
        [Description("Wenn gesetzt, wird IsEnabled via CanExecute eines der beiden Klick-Kommandos gesetzt (oder-logik)")]
        public bool AutoEnabledFromCommands { get; set; }

        /// <summary>
        /// Serves both command properties. It reads the old and new values from the event args, so
        /// it works whichever of the two changed.
        /// </summary>
        static private void commandsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedCheckBox checkbox = d as ExtendedCheckBox;

            if (checkbox != null)
            {
                ICommand oldCommand = e.OldValue as ICommand;
                if (oldCommand != null)
                {
                    oldCommand.CanExecuteChanged -= checkbox.CheckIsEnabledFromCommands;
                }
                ICommand newCommand = e.NewValue as ICommand;
                if (newCommand != null)
                {
                    newCommand.CanExecuteChanged += checkbox.CheckIsEnabledFromCommands;
                }
                checkbox.CheckIsEnabledFromCommands();
            }
        }

        private void CheckIsEnabledFromCommands(object sender, EventArgs e)
        {
            CheckIsEnabledFromCommands();
        }

        /// <summary>
        /// Only the command a click would run decides the result: CheckedClickCommand when checked,
        /// UncheckedClickCommand when unchecked. If there is no command for the current state, or
        /// IsChecked is null, enabledCommand stays false and the box is disabled. Example: checked,
        /// CheckedClickCommand.CanExecute returns true and IsEnabledOverride is false, so IsEnabled
        /// becomes false.
        /// </summary>
        private void CheckIsEnabledFromCommands()
        {
            if (!AutoEnabledFromCommands)
            {
                return;
            }

            bool enabledCommand = false;

            if ((CheckedClickCommand != null) && (IsChecked.HasValue && IsChecked.Value))
            {
                enabledCommand = CheckedClickCommand.CanExecute(null);
            }
            else if ((UncheckedClickCommand != null) && (IsChecked.HasValue && !IsChecked.Value))
            {
                enabledCommand = UncheckedClickCommand.CanExecute(null);
            }
            IsEnabled = enabledCommand && IsEnabledOverride;
        }

        /// <summary>
        /// base.OnClick is not called, so the click does not toggle IsChecked by itself. The state
        /// changes only if the executed command or a binding changes it. A null IsChecked counts as
        /// unchecked here and runs UncheckedClickCommand.
        /// </summary>
        protected override void OnClick()
        {
            if (IsChecked.HasValue && IsChecked.Value && CheckedClickCommand != null)
            {
                CheckedClickCommand.Execute(null);
                // Returning here keeps the unchecked branch from also running when the command has
                // just set IsChecked to false synchronously.
                return;
            }
            if ((!IsChecked.HasValue || !IsChecked.Value) && UncheckedClickCommand != null)
            {
                UncheckedClickCommand.Execute(null);
            }
        }
    }
}
