using System.Windows.Controls;

namespace ElvoTra.ParticleScout.ParticleManager
{
	public partial class ParticleManagerView : UserControl
	{
		/// <summary>
		/// Builds the toggle buttons declared in the XAML; named elements stay null until
		/// InitializeComponent runs.
		/// </summary>
		public ParticleManagerView()
		{
			InitializeComponent();
		}
	}
}
