/*
 * Holds the bindable state of an HDF5 export: three labelled object selections for spectra,
 * bitmaps and topography, plus a list of component entries.
 */
using System.Collections.ObjectModel;
using ElvoTra.Base;


namespace ElvoTra.ExportManagerApp
{
	class HDF5ExportVM : VMBase
	{
		public ObjectSelectionVM SpectraVM { get; } = new ObjectSelectionVM("Selected as Spectra");
		public ObjectSelectionVM OverviewBitmapsVM { get; } = new ObjectSelectionVM("Selected as Bitmap(s)");
		public ObjectSelectionVM TopographyImageVM { get; } = new ObjectSelectionVM("Selected as Topography");

		/// <summary>
		/// The three commands have no initializer, so they stay null until set through these
		/// setters.
		/// </summary>
		public ActionCommand AddComponentCommand { get; set; }
		public ActionCommand AddMultipleComponentsCommand { get; set; }
		public ActionCommand ExportCommand { get; set; }
		public ObservableCollection<HDF5ComponentVM> ComponentVMs { get; } = new ObservableCollection<HDF5ComponentVM>();
	}
}
