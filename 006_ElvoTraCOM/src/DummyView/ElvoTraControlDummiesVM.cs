/*
 * Keeps a list of named WPF controls, and AddDummy wraps each control with its name in an entry.
 * The derived class fills the list with two sample labels in its constructor.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using ElvoTra.Base;

namespace ElvoTra.COM.DummyView
{
    public class ElvoTraControlDummiesVM : VMBase
    {
        public void AddDummy(string name, Control view) => Dummies.Add(new ElvoTraControlDummyEntryVM(name, view));

        /// <summary>
        /// The property is get-only, but the list itself can still change; AddDummy appends to it
        /// and allows duplicate names.
        /// </summary>
        public List<ElvoTraControlDummyEntryVM> Dummies { get; } = new List<ElvoTraControlDummyEntryVM>();
    }

    public class ElvoTraControlDummiesDummyVM : ElvoTraControlDummiesVM
    {
        public ElvoTraControlDummiesDummyVM()
        {
            AddDummy("Dummy 1", new Label() { Content = "Test Content 1" });
            AddDummy("Dummy 2", new Label() { Content = "Test Content 2" });
        }
    }
}
