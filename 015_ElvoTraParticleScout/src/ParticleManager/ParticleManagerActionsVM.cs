/*
 * View model that holds the commands behind the particle manager's action buttons, plus their
 * visibility flag.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.ParticleManager
{
	public class ParticleManagerActionsVM : VMBase
	{
		private ActionCommand showMeasurementCommand;
		private bool isVisible;

		public ActionCommand ShowFindParticlesCommand { get; set; }

		/// <summary>
		/// Raises a property change only when a different command is set, so bound views refresh
		/// only on a real change.
		/// </summary>
		public ActionCommand ShowMeasurementCommand
		{
			get => this.showMeasurementCommand;
			set
			{
				if (this.showMeasurementCommand != value)
				{
					this.showMeasurementCommand = value;
					this.PropChanged();
				}
			}
		}

		public ActionCommand ShowTrueMatchCommand { get; set; }
		public ActionCommand ShowReportCommand { get; set; }
		public ActionCommand CalculateSpectrumPropertiesCommand { get; set; }
		public ActionCommand DefineCustomMaterialCommand { get; set; }
		public ActionCommand DeleteSelectedParticlesCommand { get; set; }
		public ActionCommand DeleteSelectedSpectraCommand { get; set; }
		public ActionCommand DeleteSelectedMaterialCommand { get; set; }

		/// <summary>
		/// Like ShowMeasurementCommand, raises a change only when the value differs.
		/// </summary>
		public bool IsVisible
		{
			get => this.isVisible;
			set
			{
				if (this.isVisible != value)
				{
					this.isVisible = value;
					this.PropChanged();
				}
			}
		}
	}
}
