using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    /// <summary>
    /// Base of all view models: raises PropertyChanged for the named property, or for the calling
    /// property when no name is given.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class VMBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void PropChanged([CallerMemberName] string aPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(aPropertyName));
        }

        public void Changed(string aPropertyName) => PropChanged(aPropertyName);

        /// <summary>Runs aAction after each change of the named property.</summary>
        public void CallOnChanged(string aPropertyName, System.Action aAction) => PropertyChanged += (s, e) => { if (e.PropertyName == aPropertyName && e.PropertyName != silentPropertyName) aAction(); };

        private string silentPropertyName;

        /// <summary>Sets the named property; the view hears of it, the CallOnChanged actions don't.</summary>
        public void SetPropertySilent(string aPropertyName, object aValue)
        {
            silentPropertyName = aPropertyName;
            try { GetType().GetProperty(aPropertyName).SetValue(this, aValue); }
            finally { silentPropertyName = null; }
        }
    }
}
