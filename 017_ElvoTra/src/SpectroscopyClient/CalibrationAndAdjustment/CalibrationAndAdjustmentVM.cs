/*
 * View model of the combined window. It holds the two tab view models and the UHTS setup command.
 * TabIndex takes a new value and notifies at once, then asks OnTryChangeTabIndex with the previous
 * index. If the handler refuses, the old index is restored later through the dispatcher.
 */
using System;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.SpectroscopyClient.GratingAdjustment;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;

namespace ElvoTra.SpectroscopyClient.CalibrationAndAdjustment
{
	public class CalibrationAndAdjustmentVM : VMBase
	{
		private int tabIndex;

		public int TabIndex
		{
			get => this.tabIndex;
			set
			{
				if (this.tabIndex == value)
					return;
				int aOldTabIndex = this.tabIndex;
				this.tabIndex = value;
				this.PropChanged(nameof (TabIndex));
				Func<int, bool> tryChangeTabIndex = this.OnTryChangeTabIndex;
				// With no subscriber, every change is accepted.
				if (tryChangeTabIndex == null || tryChangeTabIndex(aOldTabIndex))
					return;
				// The revert is queued on the dispatcher, so its notification comes after the
				// current binding update has finished and the tab control returns to the old tab.
				Application.Current.Dispatcher.BeginInvoke((Action) (() =>
				{
					this.tabIndex = aOldTabIndex;
					this.Changed(nameof (TabIndex));
				}));
			}
		}

		public event Func<int, bool> OnTryChangeTabIndex;

		public ActionCommand ShowUHTSEEPROMSetupCommand { get; set; }

		public GratingAdjustmentVM GratingAdjustmentVM { get; set; }

		public SpectrographCalibrationVM SpectrographCalibrationVM { get; set; }
	}
}
