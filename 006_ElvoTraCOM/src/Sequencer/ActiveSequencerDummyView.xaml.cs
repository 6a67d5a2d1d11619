namespace ElvoTra.COM.Sequencer
{
	/// <summary>
	/// Interaction logic for ActiveSequencerDummyView.xaml
	/// </summary>
	public partial class ActiveSequencerDummyView
	{
		/// <summary>
		/// InitializeComponent loads the XAML markup; without it the control stays unbuilt.
		/// </summary>
		public ActiveSequencerDummyView() => InitializeComponent();
	}
}
