/*
 * Provides a shared gamepad connection flag that raises an event when it changes, plus a Button
 * subclass that carries a gamepad button kind and a secondary flag.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace ElvoTra.Base
{
    public class GamepadButtonViewManager
    {
        public static GamepadButtonViewManager Instance { get; } = new GamepadButtonViewManager();
        private bool isPluggedIn;

        public event Action OnPluggedInChanged;

        /// <summary>
        /// The event fires only on a real change, so setting the same value again is silent. The
        /// event carries no value, so subscribers read IsPluggedIn themselves.
        /// </summary>
        public bool IsPluggedIn
        {
            get { return isPluggedIn; }
            set
            {
                if (isPluggedIn != value)
                {
                    isPluggedIn = value;
                    OnPluggedInChanged?.Invoke();
                }
            }
        }
    }

    public partial class GamepadButtonView : Button
    {
        /// <summary>
        /// Defaults to A and false. Neither property has a change callback in this class.
        /// </summary>
        public static readonly DependencyProperty GamepadButtonProperty = DependencyProperty.Register("GamepadButton", typeof(GamepadButtonKind), typeof(GamepadButtonView), new PropertyMetadata(GamepadButtonKind.A));
        public static readonly DependencyProperty IsSecondaryProperty = DependencyProperty.Register("IsSecondary", typeof(bool), typeof(GamepadButtonView), new PropertyMetadata(false));

        public GamepadButtonView()
        {
            InitializeComponent();
        }

        public GamepadButtonKind GamepadButton
        {
            get { return (GamepadButtonKind)GetValue(GamepadButtonProperty); }
            set { SetValue(GamepadButtonProperty, value); }
        }

        public bool IsSecondary
        {
            get { return (bool)GetValue(IsSecondaryProperty); }
            set { SetValue(IsSecondaryProperty, value); }
        }
    }
}
