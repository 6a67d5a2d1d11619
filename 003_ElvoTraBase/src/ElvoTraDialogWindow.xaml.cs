/*
 * A modal dialog window that builds one button per result in an ElvoTraDialogResults set and
 * returns the chosen result to its caller. Callers get an instance from Create and then call
 * ShowModal with the content to show; ShowModal blocks until the window closes. A button click,
 * the Escape key and the results object's OnCloseRequest event all end in useResultAndClose, which
 * stores the result and closes the window. FocusLeft, FocusRight, PressEnter and GamepadPressed
 * drive the buttons from keyboard or gamepad input, and UseGamepadIcons may first map the
 * affirmative and negative results to the A and B gamepad buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElvoTra.Base
{
    public partial class ElvoTraDialogWindow
    {
        /// <summary>
        /// The constructor is private, so this is how a dialog is obtained; each window gets a new
        /// view model that carries only the icon.
        /// </summary>
        public static ElvoTraDialogWindow Create(ElvoTraDialogResults aDialogResults, ElvoTraDialogIcon aDialogIcon, DialogHelper.FocusKind aFocusKind)
        {
            var newDialogWindow = new ElvoTraDialogWindow(aDialogResults, aFocusKind);
            var viewModel = new ElvoTraDialogVM { DialogIcon = aDialogIcon };
            newDialogWindow.DataContext = viewModel;
            return newDialogWindow;
        }

        /// <summary>
        /// Static, so subscribers are notified for every dialog instance; ShowModal raises one just
        /// before ShowDialog and the other just after it returns.
        /// </summary>
        public static event Action<ElvoTraDialogWindow> OnDialogShowModal;
        public static event Action<ElvoTraDialogWindow> OnDialogCloseModal;

        /// <summary>
        /// Starts as the preselected result, so ShowModal returns that result if the window closes
        /// without a button, Escape or a close request setting another one.
        /// </summary>
        private ElvoTraDialogResult currentResult;
        private readonly ElvoTraDialogResults dialogResults;
        private readonly DialogHelper.FocusKind focusKind;
        /// <summary>
        /// Holds the buttons in the order of Results, with each button's Tag holding its result;
        /// FocusLeft and FocusRight move through this order.
        /// </summary>
        private readonly List<GamepadButtonView> buttonList;

        private ElvoTraDialogWindow (ElvoTraDialogResults aDialogResults, DialogHelper.FocusKind aFocusKind)
        {
            InitializeComponent();
            dialogResults = aDialogResults;
            focusKind = aFocusKind;
            // Lets the results object close the dialog from outside; the handler is removed again
            // on Closed so a closed window is no longer called.
            dialogResults.OnCloseRequest += useResultAndClose;
            currentResult = aDialogResults.PreSelectedResult;

            // Events
            WindowHelper.HideMinimizeButton(this); // needs to be done after window is created
            disableCloseIfNecessary(aDialogResults); // needs to be done after window is created
            registerEscapeKey();

            // Content setup
            buttonList = createResultButtons(dialogResults);
            buttonList.ForEach(x => x.Click += resultButton_Click);
            buttonList.ForEach(x => DialogView.ButtonItemsControl.Items.Add(x));
            // Focus is set only once the content has rendered, so the buttons and content exist
            // and can take focus.
            ContentRendered += (s, e) => focusButtonOrContent();
            Closed += (s, e) => dialogResults.OnCloseRequest -= useResultAndClose;
        }

        private void disableCloseIfNecessary(ElvoTraDialogResults aDialogResults)
        {
            // With two or more results, the window buttons are hidden and Alt+F4 is disabled
            // through WindowHelper; a single-result dialog keeps them.
            if (aDialogResults.Results.Length > 1)
            {
                WindowHelper.HideAllWindowButtons(this);
                WindowHelper.DisableAltF4(this);
            }
        }

        private void registerEscapeKey()
        {
            // PreviewKeyDown tunnels, so the window sees Escape before the focused control. Escape
            // picks Cancel if it is offered, else OK when it is the only result, else nothing:
            // [OK][Cancel] gives Cancel, [OK] gives OK, [Yes][No] leaves the dialog open.
            PreviewKeyDown += (s, e) => 
            {
                if (e.Key == Key.Escape)
                {
                    ElvoTraDialogResult dialogResultToEscape = null;
                    if (dialogResults.Results.Contains(ElvoTraDialogResult.Cancel))
                    {
                        dialogResultToEscape = ElvoTraDialogResult.Cancel;
                    }
                    else if (dialogResults.Results.Count() == 1 && dialogResults.Results[0] == ElvoTraDialogResult.OK)
                    {
                        dialogResultToEscape = ElvoTraDialogResult.OK;
                    }

                    if (dialogResultToEscape != null)
                    {
                        useResultAndClose(dialogResultToEscape);
                    }
                }
            };
        }

        /// <summary>
        /// Every button starts with no gamepad button assigned; UseGamepadIcons may assign one
        /// later. Caption and tooltip come from the result itself.
        /// </summary>
        private static List<GamepadButtonView> createResultButtons(ElvoTraDialogResults aDialogResults)
        {
            var buttonList = new List<GamepadButtonView>();
            foreach (ElvoTraDialogResult result in aDialogResults.Results)
            {
                var resultButton = new GamepadButtonView();
                resultButton.Margin = new Thickness(10, 0, 10, 0);
                resultButton.MinWidth = 80;
                resultButton.GamepadButton = GamepadButtonKind.None;
                resultButton.Tag = result;
                resultButton.Content = result.ResultCaption;
                resultButton.ToolTip = result.ToolTipOrNull;
                buttonList.Add(resultButton);
            }
            return buttonList;
        }

        public ElvoTraDialogResult ShowModal(FrameworkElement aUIElement)
        {
            // A dialog that has no owner yet is owned by the currently active window.
            if (Owner == null)
            {
                WindowHelper.SetOwnerToActiveWindow(this);
            }
            // The content is placed just before the blocking ShowDialog call, which returns only
            // after Close.
            DialogView.MainContent.Child = aUIElement;
            OnDialogShowModal?.Invoke(this);            
            ShowDialog();
            OnDialogCloseModal?.Invoke(this);
            DialogView.MainContent.Child = null; // release UIElement for reuse
            return currentResult;
        }

        /// <summary>
        /// Moves focus one button to the right and stops at the last one: with three buttons and
        /// index 2 focused, i + 1 is 3, which equals Count, so index 2 is kept. If no button has
        /// focus, the first button is focused.
        /// </summary>
        public void FocusRight()
        {
            var focusedIndex = -1;
            for (var i = 0; i < buttonList.Count; ++i)
            {
                if (buttonList[i].IsFocused)
                {
                    focusedIndex = i + 1;
                    if (focusedIndex == buttonList.Count)
                    {
                        focusedIndex = buttonList.Count - 1;
                    }

                    break;
                }
            }

            if (focusedIndex != -1)
            {
                buttonList[focusedIndex].Focus();
            }
            else
            {
                buttonList[0].Focus();
            }
        }

        /// <summary>
        /// Mirror of FocusRight: moves one button to the left and stops at index 0; if no button
        /// has focus, the first button is focused.
        /// </summary>
        public void FocusLeft()
        {
            var focusedIndex = -1;
            for (var i = 0; i < buttonList.Count; ++i)
            {
                if (buttonList[i].IsFocused)
                {
                    focusedIndex = i - 1;
                    if (focusedIndex == -1)
                    {
                        focusedIndex = 0;
                    }

                    break;
                }
            }

            if (focusedIndex != -1)
            {
                buttonList[focusedIndex].Focus();
            }
            else
            {
                buttonList[0].Focus();
            }
        }

        /// <summary>
        /// Clicks the focused button through the Invoke pattern of its automation peer, which
        /// raises Click and so runs resultButton_Click; nothing happens when no button has focus.
        /// </summary>
        public void PressEnter()
        {
            var focusedIndex = -1;
            for (var i = 0; i < buttonList.Count; ++i)
            {
                if (buttonList[i].IsFocused)
                {
                    focusedIndex = i;
                    break;
                }
            }

            if (focusedIndex != -1)
            {
                var peer = new ButtonAutomationPeer(buttonList[focusedIndex]);
                var invokeProvider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                invokeProvider.Invoke();
            }
        }

        /// <summary>
        /// Invokes every button whose assigned gamepad button matches, in the same way PressEnter
        /// invokes a button.
        /// </summary>
        public void GamepadPressed(GamepadButtonKind aGamepadButton)
        {
            foreach (var button in buttonList)
            {
                if (button.GamepadButton == aGamepadButton)
                {
                    var peer = new ButtonAutomationPeer(button);
                    var invokeProvider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                    invokeProvider.Invoke();
                }
            }
        }

        /// <summary>
        /// Reports whether any button has a gamepad button assigned, for example after
        /// UseGamepadIcons has run; it is false before the button list exists.
        /// </summary>
        public bool IsGamepadButtonAssigned()
        {
            if (buttonList == null)
            {
                return false;
            }

            foreach (var button in buttonList)
            {
                if (button.GamepadButton != GamepadButtonKind.None)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first pass checks that every result is Yes, OK, No or Cancel; buttons whose Tag is
        /// not a result are skipped, and any other result stops the pass so that nothing is
        /// assigned. The second pass maps Yes and OK to A, and No and Cancel to B.
        /// </summary>
        public void UseGamepadIcons()
        {
            var isAtLeastOneButtonAssigned = true;
            var hasNoButton = false;
            var hasCancelButton = false;
            foreach (var button in buttonList)
            {
                var result = button.Tag as ElvoTraDialogResult;
                if (result == null)
                {
                    continue;
                }

                if (result == ElvoTraDialogResult.Yes || result == ElvoTraDialogResult.OK)
                {
                    continue;
                }
                else if (result == ElvoTraDialogResult.No)
                {
                    hasNoButton = true;
                }
                else if (result == ElvoTraDialogResult.Cancel)
                {
                    hasCancelButton = true;
                }
                else
                {
                    isAtLeastOneButtonAssigned = false;
                    break;
                }
            }

            if (isAtLeastOneButtonAssigned)
            {
                foreach (var button in buttonList)
                {
                    var result = (ElvoTraDialogResult)button.Tag;
                    if (result == ElvoTraDialogResult.Yes || result == ElvoTraDialogResult.OK)
                    {
                        button.GamepadButton = GamepadButtonKind.A;
                    }
                    else if (result == ElvoTraDialogResult.No || result == ElvoTraDialogResult.Cancel)
                    {
                        // check for special case where [No][Cancel] is exactly two options e.g. on close-saving question
                        if (hasNoButton && hasCancelButton)
                        {
                            if (result == ElvoTraDialogResult.Cancel)
                            {
                                button.GamepadButton = GamepadButtonKind.B;
                            }
                        }
                        else
                        {
                            button.GamepadButton = GamepadButtonKind.B;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Focuses the preselected result's button when the focus kind is Buttons or a button
        /// already holds focus; otherwise focus goes to the first focusable element in the window,
        /// which can be inside the content.
        /// </summary>
        private void focusButtonOrContent()
        {
            if (focusKind == DialogHelper.FocusKind.Buttons || isAnyButtonFocused())
            {
                setFocusToPreselectedResultButton();
            }
            else
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        }

        /// <summary>
        /// Matches PreSelectedResult against each button's Tag; if no button matches, focus is left
        /// unchanged.
        /// </summary>
        private void setFocusToPreselectedResultButton()
        {
            for (var i = 0; i < buttonList.Count; ++i)
            {
                if (dialogResults.PreSelectedResult == (ElvoTraDialogResult)buttonList[i].Tag)
                {
                    buttonList[i].Focus();
                    break;
                }
            }
        }

        private bool isAnyButtonFocused()
        {
            // When keyboard focus is outside this window, no button can be focused, so the loop is
            // skipped.
            if (!IsKeyboardFocusWithin)
            {
                return false;
            }

            for (var i = 0; i < buttonList.Count; ++i)
            {
                if (buttonList[i].IsFocused)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A result of type ElvoTraDialogResultClickWithoutClose only sends its click notification
        /// and leaves the dialog open; any other result becomes the dialog result and closes the
        /// window.
        /// </summary>
        private void resultButton_Click(object sender, RoutedEventArgs e)
        {
            var clickedButton = sender as Button;
            var result = (ElvoTraDialogResult)clickedButton.Tag;
            if (result is ElvoTraDialogResultClickWithoutClose withoutClose)
            {
                withoutClose.SendOnClick();
            }
            else
            {
                useResultAndClose(result);
            }
        }

        private void useResultAndClose(ElvoTraDialogResult aResult)
        {
            // Stored before Close, so ShowModal returns this value once ShowDialog comes back.
            currentResult = aResult;
            Close();
        }
    }
}
