/*
 * Shows a modal OK/Cancel dialog that collects a list of user options (text, checkbox and
 * selection entries) and reports whether the user confirmed. The public entry points reject an
 * empty option list, wrap the options in a GetUserOptionsVM and pass it to createAndShowView. That
 * method either replays a queued simulated result from DialogUnitTester or builds a
 * GetUserOptionsView and shows it through DialogHelper. The option objects hold the values the
 * user edits, so callers read the answers back from the same instances they passed in once the
 * call returns.
 */
using ElvoTra;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ElvoTra.Base
{
    public class GetUserOptions
    {
        /// <summary>
        /// The description is recomputed by the callback once before the dialog opens and again
        /// whenever a string or bool option changes its value. The handler is detached afterwards,
        /// so the same option objects can be passed to later calls without collecting extra
        /// subscriptions.
        /// </summary>
        public static bool ShowOkCancelDialogWithDescriptionCallback(string aTitle, IEnumerable<UserOptionVM> aOptions, Func<string> getDescriptionOnUserOptionChangeMethod)
        {
            if (!aOptions.Any())
            {
                throw new ArgumentException("aOptions contains no elements");
            }

            var vm = new GetUserOptionsVM() { Options = aOptions };
            // The lambda captures vm, so updates made while the window is open reach the bound
            // Description.
            Action aUserOptionChangedUpdateDescription = () => { vm.Description = getDescriptionOnUserOptionChangeMethod(); };
            aOptions.ForEach(x => x.OnUserOptionChanged += aUserOptionChangedUpdateDescription);
            aUserOptionChangedUpdateDescription();
            bool res = createAndShowView(aTitle, vm, aOptions);
            aOptions.ForEach(x => x.OnUserOptionChanged -= aUserOptionChangedUpdateDescription);
            return res;
        }

        /// <summary>
        /// Keeps OK preselected by passing aDefaultCancel as false.
        /// </summary>
        public static bool ShowOkCancelDialog(string aDescription, params UserOptionVM[] aOptions)
        {
            return ShowOkCancelDialog(aDescription, false, aOptions);
        }

        /// <summary>
        /// Here the description is fixed text, unlike the callback variant, and no change handlers
        /// are attached.
        /// </summary>
        public static bool ShowOkCancelDialog(string aDescription, bool aDefaultCancel, params UserOptionVM[] aOptions)
        {
            if (!aOptions.Any())
            {
                throw new ArgumentException("aOptions contains no elements");
            }

            var vm = new GetUserOptionsVM() { Options = aOptions, Description = aDescription};          
            return createAndShowView(vm, aOptions, aDefaultCancel);
        }

        /// <summary>
        /// Supplies the fixed window title used by the description-string overloads.
        /// </summary>
        private static bool createAndShowView(GetUserOptionsVM aVM, IEnumerable<UserOptionVM> aOptions, bool aDefaultCancel)
        {
            return createAndShowView("ElvoTra - User Input", aVM, aOptions, aDefaultCancel);
        }

        private static bool createAndShowView(string aTitle, GetUserOptionsVM aVM, IEnumerable<UserOptionVM> aOptions, bool aDefaultCancel = false)
        {
            // aDefaultCancel only switches between these two button sets. With false, OK is
            // preselected.
            var buttons = ElvoTraDialogResults.OKCancel_OKPreselected;
            if (aDefaultCancel)
            {
                buttons = ElvoTraDialogResults.OKCancel;
            }

            // When a simulated result is queued, no window is created at all. Execute acts on the
            // view model, and the simulated button decides the return value.
            var simulateResult = DialogUnitTester.GetNextSimulatedResultOrNull(buttons);


            if (simulateResult != null)
            {
                simulateResult.Execute(aVM);
                return simulateResult.Result.IsYesOrOK();
            }
            else
            {
                GetUserOptionsView view = new GetUserOptionsView();
                view.DataContext = aVM;

                WindowOpenInfo openInfo = new WindowOpenInfo(WindowOpenPosition.CenterOwner);
                // Pressing Enter in an option's text field moves focus forward through the options
                // in list order. For options [A, B, C], Enter on B finds index 1 and focuses C,
                // while Enter on C closes the window. An option not in the list gets index -1, so
                // focus goes to the first option.
                view.OnTextBlockEnter += aUserOption => 
                {
                    if (aUserOption == aOptions.Last())
                    {
                        openInfo.CloseWindow();
                    }
                    else
                    {
                        var aIndex = aOptions.ToList().IndexOf(aUserOption);
                        view.FocusTextBoxFromUserOption(aOptions.ToList()[aIndex + 1]);
                    }                     
                };


                // Initial focus goes to the content instead of the buttons as soon as at least one
                // string option is present.
                DialogHelper.FocusKind focusKind = DialogHelper.FocusKind.Buttons;
                if (aOptions.Any(x => x is UserOptionStringVM))
                {
                    focusKind = DialogHelper.FocusKind.Content;
                }


                var dialogResult = DialogHelper.ShowDialog(view, aTitle, buttons, 500, aOpenInfo: openInfo, aFocusKind: focusKind);
                
                return dialogResult.IsYesOrOK();
            }
        }

        /// <summary>
        /// Keeps asking until the user confirms a value that is not null, empty or whitespace, and
        /// returns null on Cancel. Each re-ask starts again from aPredefinedValue, not from the
        /// blank input. Every confirmed empty answer adds one recursion level.
        /// </summary>
        public static string GetStringFromUserReaskIfEmpty(string aDescription, string aStringName, string aPredefinedValue = null)
        {
            
            var option = new UserOptionStringVM(aStringName, aPredefinedValue);
            if (GetUserOptions.ShowOkCancelDialog(aDescription,option))
            {
                string userString = option.StringValue;
                if (string.IsNullOrWhiteSpace(userString))
                {
                    return GetStringFromUserReaskIfEmpty(aDescription, aStringName, aPredefinedValue);
                }
                else
                {
                    return userString;
                }
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Base for every option entry. It holds the caption shown next to the input and a change event
    /// that subclasses raise when their value changes.
    /// </summary>
    public abstract class UserOptionVM : VMBase
    {      
        public UserOptionVM(string aCaption)
        {
            Caption = aCaption;

        }

        public event Action OnUserOptionChanged;        
        /// <summary>
        /// Lets subclasses raise the event, and does nothing when no handler is attached.
        /// </summary>
        protected void doUserOptionChanged()
        {
            if (OnUserOptionChanged != null)
            {
                OnUserOptionChanged();
            }
        }


        private string caption = "";
        public string Caption
        {
            get { return caption; }
            set
            {
                // Compares the values first, so a binding that writes back the same text raises no
                // notification.
                if (caption != value)
                {
                    caption = value;
                    PropChanged(nameof(Caption));
                }
            }
        }
    }

    public class UserOptionStringVM : UserOptionVM
    {
        public UserOptionStringVM(string aCaption, string aPredefinedValueOrNull = null)
            : base(aCaption)
        {
            // Writes the field directly, so construction raises neither a property notification
            // nor OnUserOptionChanged.
            stringValue = aPredefinedValueOrNull;
        }

        private string stringValue;
        public string StringValue
        {
            get { return stringValue; }
            set
            {
                if (stringValue != value)
                {
                    stringValue = value;
                    PropChanged(nameof(StringValue));
                    // Raised after PropChanged, so a description callback reading StringValue
                    // already sees the new text.
                    doUserOptionChanged();
                }
            }
        }
    }

    public class UserOptionBoolVM : UserOptionVM
    {
        /// <summary>
        /// Plain auto-property without notification. A change made after the view is bound is not
        /// announced.
        /// </summary>
        public bool IsEnabled {get;set;} = true;


        public UserOptionBoolVM(string aCaption, bool aIsSelected = true)
            :base(aCaption)
        {
            isSelected = aIsSelected;
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    PropChanged(nameof(IsSelected));
                    doUserOptionChanged();
                }
            }
        }
    }

    /// <summary>
    /// Unlike the string and bool options, changing SelectedString raises only PropChanged and not
    /// OnUserOptionChanged. A description callback is therefore not rerun for selections.
    /// </summary>
    public class UserOptionSelectionVM : UserOptionVM
    {

        private string selectedString;
        public UserOptionSelectionVM(string aCaption, IEnumerable<string> aStrings, string aSelectedString = null )
            :base(aCaption)
        {
            Strings = aStrings;
            // A null selection skips validation and leaves nothing selected. Otherwise the value
            // must occur in the list under default string equality, which is case-sensitive, so
            // "a" is rejected for ["A"].
            if (aSelectedString != null )
            {
                if (!Strings.Contains(aSelectedString))
                {
                    throw new ArgumentException("aSelectedString contains value not in string list");
                }
                SelectedString = aSelectedString;
            }

        }

        /// <summary>
        /// Starts empty and is replaced in the constructor. The setter compares references, so
        /// assigning a different sequence with the same contents still notifies.
        /// </summary>
        private IEnumerable<string> strings = new string[] { };
        public IEnumerable<string> Strings
        {
            get { return strings; }
            set
            {
                if (strings != value)
                {
                    strings = value;
                    PropChanged(nameof(Strings));
                }
            }
        }

        public string SelectedString
        {
            get { return selectedString; }
            set
            {
                if (selectedString != value)
                {
                    selectedString = value;
                    PropChanged(nameof(SelectedString));
                }
            }
        }
    }

    /// <summary>
    /// Fills a GetUserOptionsView with a fixed description and six sample options (five bool and
    /// one string) so the layout can be shown without a caller.
    /// </summary>
    public class GetUserOptionsViewDummy : GetUserOptionsView
    {
        public GetUserOptionsViewDummy()
            : base()
        {
            var vm = new GetUserOptionsVM();
            vm.Description = "Please select a user option. This must be something senseful and please do it wisely.";
            var userOptions = new List<UserOptionVM>();
            userOptions.Add(new UserOptionBoolVM("Test 1 Caption etwas länger", 
                true));
            userOptions.Add(new UserOptionStringVM("Test 2 kurz String", "Initialer String"));
            
            userOptions.Add(new UserOptionBoolVM("Test 3 mittel lang", true));
            userOptions.Add(new UserOptionBoolVM("NOch was 4 false", false));
            userOptions.Add(new UserOptionBoolVM("was mehr", true));
            userOptions.Add(new UserOptionBoolVM("das will ich auch haben",true));
            vm.Options = userOptions;

            this.DataContext = vm;
        }
    }
   

    /// <summary>
    /// View model bound as the DataContext of the dialog. The description defaults to "Your
    /// options:" until a caller sets it.
    /// </summary>
    class GetUserOptionsVM : VMBase
    {
        private IEnumerable<UserOptionVM> options = new UserOptionVM[] { };
        public IEnumerable<UserOptionVM> Options
        {
            get { return options; }
            set
            {
                // Reference comparison: re-assigning the same collection instance does not notify,
                // even if its items changed.
                if (options != value)
                {
                    options = value;
                    PropChanged(nameof(Options));
                }
            }
        }

        private string description = "Your options:";
        public string Description
        {
            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    PropChanged(nameof(Description));
                }
            }
        }

         public GetUserOptionsVM() { }
    }
}
