using System.Windows.Controls;

namespace ElvoTra.ParticleScout.ParticleManager
{
	/// <summary>
	/// Interaction logic for ParticleManagerActionsView.xaml
	/// </summary>
	public partial class ParticleManagerActionsView : UserControl
	{
		public ParticleManagerActionsView() : base()
		{
			// Must run first so the named action buttons exist before any code in this view uses
			// them.
			this.InitializeComponent();
		}
	}
}
