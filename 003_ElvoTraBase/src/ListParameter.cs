/*
 * Keeps one choice from a list of candidate objects as a parameter, storing it as an index into an
 * observable collection of object and display-name pairs. Setting Value finds the matching item
 * and routes through the ValueIndex setter, which drops out-of-range or unchanged indexes, asks an
 * optional veto handler, then raises property notifications and parameter-changed callbacks. A
 * silent counter lets callers change the selection without the ordinary changed callback.
 * Replacing or editing the collection resets or seeds the index so it stays inside the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace ElvoTra.Base
{
    public class ListParameter<T> : Parameter where T : class
    {
        /// <summary>
        /// Depth of nested silent setters; while above zero the ordinary changed callback is
        /// skipped, and a counter rather than a flag keeps nested silent sets correct.
        /// </summary>
        private int isSilentCount;
        /// <summary>
        /// -1 means nothing is selected; otherwise a position in PossibleValues.
        /// </summary>
        private int valueIndex;
        public ObservableCollection<ListOrEnumParameterItem<T>> PossibleValues { get; private set; } = new ObservableCollection<ListOrEnumParameterItem<T>>();
        public ListParameter(string aName)
            : base(aName)
        {
            this.initPossibleValues(new ListOrEnumParameterItem<T>[0]);
        }
        public ListParameter(string aName, IEnumerable<T> aValues, Func<T, string> aGetDisplayNameFunc, T aValue)
            : base(aName)
        {
            this.SetPossibleValues(aValues, aGetDisplayNameFunc);
            this.Value = aValue;
        }
        public void SetPossibleValues(IEnumerable<T> aValues, Func<T, string> aGetDisplayNameFunc)
        {
            List<ListOrEnumParameterItem<T>> values = aValues.Select(x => new ListOrEnumParameterItem<T>(x, aGetDisplayNameFunc(x))).ToList();
            this.initPossibleValues(values);
        }
        private void initPossibleValues(IEnumerable<ListOrEnumParameterItem<T>> aItems)
        {
            // The old collection is unhooked before being replaced so later edits to it no longer
            // move the selection, and the index is reset because old positions mean nothing in the
            // new list.
            this.PossibleValues.CollectionChanged -= this.possibleValues_CollectionChanged;
            this.PossibleValues.Clear();
            this.valueIndex = -1;
            this.PossibleValues = new ObservableCollection<ListOrEnumParameterItem<T>>(aItems);
            this.PossibleValues.CollectionChanged += this.possibleValues_CollectionChanged;
            this.PropChanged("PossibleValues");
        }
        /// <summary>
        /// Adding items to a list with no selection selects the first one through ValueIndex, so
        /// callbacks fire; emptying the list sets -1 and only raises notifications.
        /// </summary>
        private void possibleValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.valueIndex == -1 && this.PossibleValues.Count > 0)
            {
                this.ValueIndex = 0;
            }
            if (this.PossibleValues.Count == 0)
            {
                this.valueIndex = -1;
                this.PropChanged("Value");
                this.PropChanged("ValueIndex");
            }
        }
        public int NumValues { get { return this.PossibleValues.Count; } }
        public IEnumerable<T> PossibleValueObjects => this.PossibleValues.Select(x => x.Object).ToList();
        public int ValueIndexSilent
        {
            set
            {
                try
                {
                    this.isSilentCount++;
                    this.ValueIndex = value;
                }
                finally
                {
                    this.isSilentCount--;
                }
            }
        }
        public T ValueSilent
        {
            set
            {
                try
                {
                    this.isSilentCount++;
                    this.Value = value;
                }
                finally
                {
                    this.isSilentCount--;
                }
            }
        }
        /// <summary>
        /// A handler returning false vetoes the new index; with no subscriber every change is
        /// allowed, and with several only the last handler's result counts.
        /// </summary>
        public event Func<int, bool> OnIsNewValueAllowed;
        private bool doOnIsNewValueAllowed(int aNewValue)
        {
            if (this.OnIsNewValueAllowed == null) return true;
            return this.OnIsNewValueAllowed(aNewValue);
        }
        public int ValueIndex
        {
            get { return this.valueIndex; }
            set
            {
                var newValue = value;
                if (newValue == this.valueIndex || newValue < 0 || newValue >= this.PossibleValues.Count)
                {
                    return;
                }
                if (this.doOnIsNewValueAllowed(newValue) == false)
                {
                    // On a veto the field briefly takes the new index and is restored on a later
                    // dispatcher pass with a change notice, so a bound control snaps back; e.g.
                    // index 1, request 3 refused: reads 3 now, 1 after the dispatcher runs.
                    // Application.Current must exist.
                    int temp = this.valueIndex;
                    this.valueIndex = newValue;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.valueIndex = temp;
                        this.Changed("ValueIndex");
                    }));
                    return;
                }
                this.valueIndex = newValue;
                this.PropChanged("ValueIndex");
                this.PropChanged("Value");
                // The always-called callback is told whether the change is silent; the ordinary
                // callback runs only when no silent setter is active.
                this.doOnParameterChangedAlsoIfSilent(this.isSilentCount > 0);
                if (this.isSilentCount <= 0)
                {
                    this.doOnParameterChanged();
                }
            }
        }
        public T Value
        {
            get
            {
                if (this.valueIndex >= 0 && this.valueIndex < this.PossibleValues.Count)
                {
                    return this.PossibleValues[this.valueIndex].Object;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null) return; // null value for comboboxes is a common mistake in the setting code with hardly any meaning therefore we ignore it.
                // First equal item wins when objects repeat; a value absent from the list leaves
                // the selection unchanged.
                foreach (ListOrEnumParameterItem<T> item in this.PossibleValues)
                {
                    if (EqualityComparer<T>.Default.Equals(item.Object, value) || (item.Object != null && item.Object.Equals(value)))
                    {
                        this.ValueIndex = this.PossibleValues.IndexOf(item);
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// ToString returns the display name so list controls show it instead of the object.
    /// </summary>
    public class ListOrEnumParameterItem<T>
    {
        public ListOrEnumParameterItem(T aObject, string aDisplayName) { this.Object = aObject; this.DisplayName = aDisplayName; }
        public override string ToString()
        {
            return this.DisplayName;
        }
        public T Object { get; }
        public string DisplayName { get; }
    }
}
