/*
 * Pairs a display name with a WPF control; the constructor sets both, and both are exposed
 * read-only.
 */
using System.Windows.Controls;
using ElvoTra.Base;


namespace ElvoTra.COM.DummyView
{
    public class ElvoTraControlDummyEntryVM : VMBase
    {
        public ElvoTraControlDummyEntryVM(string name, Control view)
        {
            Name = name;
            View = view;
        }
        public string Name { get; }
        public Control View { get; }
    }
}
