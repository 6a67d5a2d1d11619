/*
 * Code-behind for a WPF user control whose layout is defined in XAML.
 */
using System.Windows.Controls;

namespace ElvoTra.ParticleScout.Microplate;

/// <summary>
///     Interaction logic for MicroplateDialogView.xaml
/// </summary>
public partial class MicroplateDialogView : UserControl
{
    #region Constructors/Destructor/Finalizer

    /// <summary>
    /// InitializeComponent builds the XAML-defined content, so named child elements exist only
    /// after this call.
    /// </summary>
    public MicroplateDialogView() { InitializeComponent(); }


    #endregion
}
