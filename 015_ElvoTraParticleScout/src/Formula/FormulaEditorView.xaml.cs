/*
 * Code-behind for a WPF user control that exposes one double dependency property,
 * MaxFormulaUIParametersHeight, defaulting to positive infinity; the constructor only loads the
 * XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Formula
{
    public partial class FormulaEditorView : UserControl
    {
        /// <summary>
        /// Registering as a dependency property lets XAML bind, style or animate the value.
        /// </summary>
        public static readonly DependencyProperty MaxFormulaUIParametersHeightProperty =
            DependencyProperty.Register(nameof(MaxFormulaUIParametersHeight), typeof(double), typeof(FormulaEditorView), new PropertyMetadata(double.PositiveInfinity));
        /// <summary>
        /// CLR wrapper with no state of its own; it reads and writes through the registered
        /// property.
        /// </summary>
        public double MaxFormulaUIParametersHeight
        {
            get => (double)GetValue(MaxFormulaUIParametersHeightProperty);
            set => SetValue(MaxFormulaUIParametersHeightProperty, value);
        }

        public FormulaEditorView()
        {
            this.InitializeComponent();
        }
    }
}
