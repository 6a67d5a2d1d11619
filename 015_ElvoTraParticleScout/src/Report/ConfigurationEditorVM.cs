/*
 * View model for the configuration editor: the add and delete commands, the selection list, the
 * selected entry's view model and the examples view model.
 */
using System.Windows;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report
{
	public class ConfigurationEditorVM : VMBase
	{
		public Base.ActionCommand AddNewConfigurationCommand { get; set; }
		public Base.ActionCommand DeleteConfigurationCommand { get; set; }

		private bool isUserPopupOpen = false;
		public bool IsUserPopupOpen
		{
			get { return isUserPopupOpen; }
			set
			{
				// A notification is raised only when the popup flag actually changes, so setting
				// the same value again stays silent.
				if(isUserPopupOpen != value)
				{
					isUserPopupOpen = value;
					PropChanged(nameof(IsUserPopupOpen));
				}
			}
		}

		public Base.ListParameter<string> SelectedConfiguration { get; } = new Base.ListParameter<string>("Selected Configuration");

		public ConfigurationEntryVM SelectedConfigurationEntryVM { get; } = new ConfigurationEntryVM();

		public ExamplesVM ExamplesVM { get; } = new ExamplesVM();
	}
}
