using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ElvoTra.ParticleScout.Report.XmlIntelliSenseHelper;

namespace ElvoTra.ParticleScout.Report
{
	/// <summary>
	/// Interaction logic for ConfigurationEditorView.xaml
	/// </summary>
	public partial class ConfigurationEditorView : UserControl
	{
		public ConfigurationEditorView()
		{
			// Loads the XAML; the named buttons stay null until this runs.
			InitializeComponent();
			// The script editor with the schema's completion; its text is the selected configuration's
			// script, taken over when the editor loses the focus.
			new AvalonEditIntelliSenseHelper(ScriptEditor);
			DataContextChanged += (s, e) =>
			{
				if (entryOrNull != null)
					entryOrNull.PropertyChanged -= entry_PropertyChanged;
				entryOrNull = (DataContext as ConfigurationEditorVM)?.SelectedConfigurationEntryVM;
				if (entryOrNull != null)
					entryOrNull.PropertyChanged += entry_PropertyChanged;
				ScriptEditor.Text = entryOrNull?.CategoryText ?? "";
			};
			ScriptEditor.LostFocus += (s, e) =>
			{
				if (entryOrNull == null)
					return;
				entryOrNull.CaretIndex = ScriptEditor.CaretOffset;
				entryOrNull.CategoryText = ScriptEditor.Text;
			};
		}

		private ConfigurationEntryVM entryOrNull;

		private void entry_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ConfigurationEntryVM.CategoryText) && ScriptEditor.Text != entryOrNull.CategoryText)
				ScriptEditor.Text = entryOrNull.CategoryText;
		}
	}
}
