/*
 * ICommand implementations that wrap delegates for WPF binding. ActionCommand<T> checks the
 * parameter type, an optional predicate and an optional OR-list of user rights, and runs the
 * handler only when all of them pass. CanExecuteChanged is forwarded to
 * CommandManager.RequerySuggested, so button states refresh when the requery is invalidated, which
 * RaiseInvalidateRequerySuggestedFromThread does from any thread. The non-generic ActionCommand
 * adapts parameterless delegates by using an empty marker class as T and ignoring the parameter.
 */
using System.Collections.Generic;
using ElvoTra.Base.UserManagement;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ElvoTra.Base
{
    public class ActionCommand<T> : VMBase, ICommand
    {

        private readonly Action<T>                                    executeHandler             = null;
        private readonly Func<T, bool>                                canExecuteHandlerOrNull    = null;
        private          IEnumerable<UserRight>                       userRightsORListOrNull     = null;
        

        public ActionCommand(Action<T> execute)
            : this(execute, null, null)
        {
        }

        public ActionCommand(Action<T> execute, UserRight aUserRightToCheck)
            : this(execute, null, aUserRightToCheck)
        {
        }

        public ActionCommand(Action<T> execute, Func<T, bool> canExecute)
            : this(execute, canExecute, null)
        {
            // This check runs after the chained constructor has finished, so it rejects a null
            // predicate here, while the three-argument constructor accepts null.
            if (canExecute == null) throw new ArgumentNullException(nameof(canExecute));
        }

        /// <summary>
        /// A given right becomes a one-element OR-list, which sets NoUserRights during
        /// construction.
        /// </summary>
        public ActionCommand(Action<T> execute, Func<T, bool> canExecuteOrNull, UserRight? aUserRightToCheckOrNull)
        {
            this.executeHandler = execute ?? throw new ArgumentNullException(nameof(execute));
            if (aUserRightToCheckOrNull != null)
            {
                SetUserRightsORList(new List<UserRight> { aUserRightToCheckOrNull.Value });
            }
            canExecuteHandlerOrNull = canExecuteOrNull;
        }


        /// <summary>
        /// Rights are checked once, here, and NoUserRights changes only when this is called again.
        /// Example: with two rights where only the second is allowed, NoUserRights is false; a null
        /// list also gives false.
        /// </summary>
        public void SetUserRightsORList(IEnumerable<UserRight> aList)
        {
            userRightsORListOrNull = aList;
            var anyAllowed = true; // no user rights specified -> allow
            if (userRightsORListOrNull != null)
            {
                anyAllowed = userRightsORListOrNull.Any(x => UserRightsProvider.IsFeatureAllowed(x));
            }
            NoUserRights = !anyAllowed;
        }


        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }


        public void Execute(object parameter)
        {
            // This is needed for now. The source direction key binding does not account for user rights, so we do a check here.
            if (!CanExecute(parameter))
            {
                return;
            }

            // This check should be redundant to inhibiting execution from a disabled button, 
            // but still needs to be done because the key bindings work regardless of if the button is enabled
            if (NoUserRights)
            {
                // The missing-rights message is shown only when a list exists; in either case the
                // handler does not run.
                if (userRightsORListOrNull != null)
                {
                    UserRightsProvider.ShowMissingUserRightsORList(userRightsORListOrNull);
                }               
                return;
            }

            // For the parameterless form, the parameter is null or the marker object, and the
            // wrapping lambda ignores it.
            executeHandler((T)parameter);
        }


        /// <summary>
        /// Set by the first wrong-type parameter, so the exception is thrown and logged once per
        /// command; later wrong types just return false.
        /// </summary>
        private bool threwException = false;
        public bool CanExecute(object parameter)
        {
            try
            {
                var parameterIsT = typeof(T) != typeof(ParameterlessActionCommandClass);
                if (parameterIsT && parameter == null)
                {
                    // A typed command with a null parameter is enabled only without a predicate,
                    // since there is no value to pass to it, and only if T can hold null.
                    return canExecuteHandlerOrNull == null && default(T) == null;
                }

                // Example: ActionCommand<int> bound with a string parameter throws on the first
                // check, and the catch below logs it and returns false.
                if ((parameter != null) && !(parameter is T))
                {
                    if (threwException)
                        return false;
                    else
                        threwException = true;

                    throw new NotSupportedException("Wrong parameter type. Expecting \"" + typeof(T).Name + "\", got \"" + parameter.GetType().Name);
                }

                if (canExecuteHandlerOrNull != null)
                {
                    if (parameter == null)
                    {
                        // A parameterless command with a predicate passes default, which its
                        // wrapping lambda ignores.
                        if (!parameterIsT)
                        {
                            return canExecuteHandlerOrNull(default);
                        }
                        return false;
                    }
                    else
                    {
                        return canExecuteHandlerOrNull((T)parameter);
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                // Exceptions from the predicate, and the deliberate type error above, are logged
                // with the handler's target and turned into false, which disables the bound
                // control.
                var executeHandlerInfoString = getExecuteHandlerInfoString();

                Logger.Log("ElvoTra ActionCommand CanExecute" + executeHandlerInfoString + " threw Exception:\n" + e, LogLevel.Error);
                return false;
            }
        }


        private string getExecuteHandlerInfoString()
        {
            string errorDetails;
            // For the parameterless subclass the stored original delegate is used, because
            // executeHandler there is a wrapping lambda whose target is a closure rather than the
            // caller's object.
            if (this is ActionCommand parameterLessActionCommand)
            {
                errorDetails = " in " + parameterLessActionCommand.ExecuteHandlerParameterlessForErrorDisplay.Target?.ToString();
            }
            else
            {
                errorDetails = " in " + executeHandler.Target?.ToString();
            }

            return errorDetails;
        }


        /// <summary>
        /// Raises the requery on the UI thread. From another thread it queues the call on the
        /// dispatcher and returns at once; without a current Application it does nothing.
        /// </summary>
        public static void RaiseInvalidateRequerySuggestedFromThread()
        {
            Dispatcher d = null;
            if (Application.Current != null)
            {
                d = Application.Current.Dispatcher;
            }

            if (d != null)
            {
                if (!d.CheckAccess())
                {
                    d.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        CommandManager.InvalidateRequerySuggested();
                    }));
                    return;
                }
                else
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        // Kept as object so the command type loads where PresentationCore is missing (Mono).
        private object gesture;
        public KeyGesture Gesture { get => (KeyGesture)gesture; set => gesture = value; }

        /// <summary>
        /// Null when no gesture is set; otherwise the gesture's display text in the current UI
        /// culture.
        /// </summary>
        public string GestureText
        {
            get
            {
                return Gesture?.GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentUICulture);
            }
        }


        private bool noUserRights;
        public bool NoUserRights
        {
            get
            {
                return noUserRights;
            }
            private set
            {
                if (noUserRights != value)
                {
                    noUserRights = value;
                    PropChanged(nameof(NoUserRights));
                }
            }
        }


        private bool isChecked = false;

        /// <summary>
        /// Plain bindable flag that raises a change only when the value flips; the command itself
        /// never reads it.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    PropChanged(nameof(IsChecked));
                }
            }
        }
    }



    /// <summary>
    /// Marker type used as T by the parameterless command, so CanExecute can tell that no real
    /// parameter is expected.
    /// </summary>
    public class ParameterlessActionCommandClass
    {
        // Empty class
    }

    public class ActionCommand : ActionCommand<ParameterlessActionCommandClass>
    {
        /// <summary>
        /// Keeps the caller's delegate for error messages, since the base class holds only the
        /// wrapping lambda.
        /// </summary>
        public readonly Action ExecuteHandlerParameterlessForErrorDisplay;

        public ActionCommand(Action execute)
        : base(_ => execute(), null, null)
        {
            ExecuteHandlerParameterlessForErrorDisplay = execute;
        }

        public ActionCommand(Action execute, Func<bool> canExecute)
        : base(_ => execute(), _ => canExecute(), null)
        {
            ExecuteHandlerParameterlessForErrorDisplay = execute;
        }

        public ActionCommand(Action execute, UserRight aUserRightToCheck)
        : base(_ => execute(), null, aUserRightToCheck)
        {
            ExecuteHandlerParameterlessForErrorDisplay = execute;
        }

        public ActionCommand(Action execute, Func<bool> canExecute, UserRight aUserRightToCheck)
        : base(_ => execute(), _ => canExecute(), aUserRightToCheck)
        {
            ExecuteHandlerParameterlessForErrorDisplay = execute;
        }
    }

    /// <summary>
    /// Command that does nothing; its CanExecute result is fixed when it is constructed and is true
    /// by default.
    /// </summary>
    public class ActionCommandDummy : ActionCommand
    {
        public ActionCommandDummy(bool canExecute = true)
            : base(() => { },
            () => canExecute)
        { }
    }

}
