/*
 * Options view model for adding spectra to the database. It extends the shared preprocessing
 * options with one single-range add mask. loadDefaults and saveAsDefaults carry that mask's
 * default range to and from AddRegionStart/AddRegionStop in the shared default configuration.
 */
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.TrueMatch
{
	public class DatabaseAddOptionsVM : PreProcessingOptionsVM
	{
		public MaskAndDefaultVM AddMaskVM		{ get; } = new MaskAndDefaultVM(new RangeMask {AllowOnlyOneRange = true}, "Add");

		public DatabaseAddOptionsVM(DefaultApplicationOptionsConfiguration aDefaultApplicationOptionsConfiguration) : base(aDefaultApplicationOptionsConfiguration)
		{
			// Defaults are loaded before UseDefault is called, so the mask starts from the
			// configured add region and not from the range it was constructed with.
			loadDefaults();
			AddMaskVM.UseDefault();
		}

		protected override void saveAsDefaults()
		{
			defaultApplicationOptionsConfiguration.AddRegionStart = AddMaskVM.DefaultRange.ValueMin.Value;
			defaultApplicationOptionsConfiguration.AddRegionStop  = AddMaskVM.DefaultRange.ValueMax.Value;
			
			base.saveAsDefaults();
		}

		protected override void loadDefaults()
		{
			AddMaskVM.DefaultRange.ValueMin.ValueSilent  = defaultApplicationOptionsConfiguration.AddRegionStart;
			AddMaskVM.DefaultRange.ValueMax.ValueSilent = defaultApplicationOptionsConfiguration.AddRegionStop;

			base.loadDefaults();
		}
	}
}
