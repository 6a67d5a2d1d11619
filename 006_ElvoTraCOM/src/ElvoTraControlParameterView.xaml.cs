/*
 * WPF user control whose second constructor first builds the XAML layout and then sets the given
 * view model for binding.
 */
using System.Windows.Controls;
using ElvoTra.Base;

namespace ElvoTra.COM
{
    public partial class ElvoTraControlParameterView : UserControl
    {
        public ElvoTraControlParameterView()
        {
            InitializeComponent();
        }

        public ElvoTraControlParameterView(ElvoTraControlParameterViewVM vm) : this()
        {
            // Runs after InitializeComponent through this(), so the XAML bindings resolve against
            // vm.
            this.DataContext = vm;
        }
    }
}
