#pragma warning disable 1591

namespace ElvoTra.ParticleScout.TrueMatch {

public partial class ChooseResultView : System.Windows.Controls.UserControl {

public ChooseResultView() {
    InitializeComponent();
}
}
}
