/*
 * Holds an application-wide enabled flag that starts true, and raises OnIsEnabledChanged only when
 * a set actually changes the value.
 */
using System;

namespace ElvoTra.Base
{
    public class AppEnableDisable : IAppEnableDisable
    {
        public event Action OnIsEnabledChanged;

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    OnIsEnabledChanged?.Invoke();
                }
            }
        }


        private bool isEnabled = true;
    }
}
