/*
 * View model for the search options. The constructor builds each search parameter with its
 * caption, limits and description, wires change handlers, then loads the persisted values.
 * saveAsDefaults and loadDefaults map these parameters to and from the SearchOptions section of
 * the shared default configuration, then defer to the base class for the preprocessing settings.
 * Changes are reported through doOptionsChanged for five parameters: minimum overlap, minimum HQI,
 * caption text, sort mode and OptimizeHQI. UseDisplayColumnOrder is the exception: it writes
 * itself straight back into the configuration. GetDummy returns an instance built over a fresh
 * configuration.
 */
using System.Runtime.CompilerServices;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.TrueMatch
{
	public class DatabaseSearchOptionsVM : PreProcessingOptionsVM
	{
		public DatabaseSearchOptionsVM(DefaultApplicationOptionsConfiguration aDefaultApplicationOptionsConfiguration) 
			: base(aDefaultApplicationOptionsConfiguration)
		{
			// Unlike the add options, this RangeMask is created without setting AllowOnlyOneRange.
			SearchMaskVM = new MaskAndDefaultVM(new RangeMask(), "Search");
			SortSearchSpectraMode = new EnumParameter<SortSearchSpectraKind>("Column Sort Mode", SortSearchSpectraKind.NoSort);
			OptimizeHQI = new BoolParameter("Optimize HQI", defaultValue: false);
			MultiComponentSubtractMode = new BoolParameter("Subtract 2nd Spectrum", defaultValue: false)
			{
				Description = "Subtracts the 2nd spectrum in multi component search. Enhances the HQI importancy of the other database spectra."
			};
			ShowResultNumbers = new BoolParameter("Show Result Numbers", defaultValue: false);
			SearchResultFilterCaptionText = new StringParameter("Search Caption");
			UseDisplayColumnOrder = new BoolParameter("Use Display Column Order");

			HQIAlgorithm = new EnumParameter<HQIKind>("HQI Algorithm") { Value = HQIKind.Peaks };
			Preprocessing = new EnumParameter<SearchPreprocessingKind>("Database Preprocessing") { Value = SearchPreprocessingKind.ShapeSubBG };
			NumberOfResults = new IntParameter("Number of Results", 1, 100, 10);
			UseShiftCorrection = new BoolParameter("Use Shift Correction", defaultValue: true);
			MinimumOverlap = new FloatParameter("Minimum Overlap [1/cm]", 0, 10000, 0)
			{
				LargeIncrement = 100,
				SmallIncrement = 10,
				StringFormat = "F0",
			};
			MinimumOverlap.Description = "Database Spectra that have a smaller overlap with the search spectrum will be ignored";
			// Changes to HQIAlgorithm, Preprocessing, NumberOfResults, UseShiftCorrection,
			// MultiComponentSubtractMode and ShowResultNumbers are not routed to doOptionsChanged.
			// They only take effect when read or saved.
			MinimumOverlap.OnParameterChanged += () => doOptionsChanged(MinimumOverlap);
			MinimumHQI = new FloatParameter("Minimum HQI")
			{
				Value = 0,
				LargeIncrement = 5,
				SmallIncrement = 1,
				StringFormat = "F0",
			};
			MinimumHQI.Description = "Results with a lower HQI will be ignored";
			MinimumHQI.OnParameterChanged += () => doOptionsChanged(MinimumHQI);
			// This parameter mirrors every change into the configuration at once. That is why
			// saveAsDefaults has no line for it, while loadDefaults still reads it back.
			UseDisplayColumnOrder.OnParameterChangedAlsoIfSilent += _ => defaultApplicationOptionsConfiguration.SearchOptions.UseDisplayColumnOrder = UseDisplayColumnOrder.Value;
			SearchResultFilterCaptionText.OnParameterChanged += () => doOptionsChanged(SearchResultFilterCaptionText);
			SortSearchSpectraMode.OnParameterChanged += () => doOptionsChanged(SortSearchSpectraMode);
			OptimizeHQI.OnParameterChanged += () => doOptionsChanged(OptimizeHQI);

			// Handlers are attached before loadDefaults, which assigns through ValueSilent.
			// Defaults are loaded before SearchMaskVM.UseDefault so that the mask picks up the
			// configured search region.
			loadDefaults();
			SearchMaskVM.UseDefault();
		}

		public MaskAndDefaultVM				SearchMaskVM					{ get; }

		public EnumParameter<SortSearchSpectraKind>	SortSearchSpectraMode	{ get; }

		public BoolParameter				OptimizeHQI						{ get; }

		public BoolParameter				MultiComponentSubtractMode		{ get; }

		public BoolParameter				ShowResultNumbers				{ get; }
		
		public StringParameter				SearchResultFilterCaptionText	{ get; }

		public BoolParameter				UseDisplayColumnOrder			{ get; }

		/// <summary>
		/// Persists twelve values. UseDisplayColumnOrder is kept in sync by its own handler.
		/// SearchResultFilterCaptionText is neither saved here nor loaded in loadDefaults, so it
		/// keeps its constructed value across instances.
		/// </summary>
		protected override void saveAsDefaults()
		{
			defaultApplicationOptionsConfiguration.SearchOptions.SearchRegionStart	= SearchMaskVM.DefaultRange.ValueMin.Value;
			defaultApplicationOptionsConfiguration.SearchOptions.SearchRegionStop	= SearchMaskVM.DefaultRange.ValueMax.Value;
			defaultApplicationOptionsConfiguration.SearchOptions.MinimumHQI			= MinimumHQI.Value;
			defaultApplicationOptionsConfiguration.SearchOptions.MinimumOverlap		= MinimumOverlap.Value;
			defaultApplicationOptionsConfiguration.SearchOptions.NumberOfResults	= NumberOfResults.Value;
			defaultApplicationOptionsConfiguration.SearchOptions.SortSearchSpectraKind = SortSearchSpectraMode.Value;
			defaultApplicationOptionsConfiguration.SearchOptions.SearchHQIKind		= HQIAlgorithm.Value;
			defaultApplicationOptionsConfiguration.SearchOptions.SearchPreprocessingKind = Preprocessing.Value;
			defaultApplicationOptionsConfiguration.SearchOptions.UseShiftCorrection	= UseShiftCorrection.Value;
			defaultApplicationOptionsConfiguration.SearchOptions.ShowResultNumbers	= ShowResultNumbers.Value;
			defaultApplicationOptionsConfiguration.SearchOptions.OptimizeHQI		= OptimizeHQI.Value;
			defaultApplicationOptionsConfiguration.SearchOptions.MultiComponentSubtractMode = MultiComponentSubtractMode.Value;

			base.saveAsDefaults();
		}

		/// <summary>
		/// Every value is assigned through ValueSilent, and the base class loads its own settings
		/// last. Any field added to saveAsDefaults needs a matching line here, or it is saved but
		/// never restored.
		/// </summary>
		protected override void loadDefaults()
		{
			SearchMaskVM.DefaultRange.ValueMin.ValueSilent		= defaultApplicationOptionsConfiguration.SearchOptions.SearchRegionStart;
			SearchMaskVM.DefaultRange.ValueMax.ValueSilent		= defaultApplicationOptionsConfiguration.SearchOptions.SearchRegionStop;
			MinimumHQI.ValueSilent					= defaultApplicationOptionsConfiguration.SearchOptions.MinimumHQI;
			MinimumOverlap.ValueSilent				= defaultApplicationOptionsConfiguration.SearchOptions.MinimumOverlap;
			NumberOfResults.ValueSilent				= defaultApplicationOptionsConfiguration.SearchOptions.NumberOfResults;
			SortSearchSpectraMode.ValueSilent		= defaultApplicationOptionsConfiguration.SearchOptions.SortSearchSpectraKind;
			HQIAlgorithm.ValueSilent				= defaultApplicationOptionsConfiguration.SearchOptions.SearchHQIKind;
			Preprocessing.ValueSilent				= defaultApplicationOptionsConfiguration.SearchOptions.SearchPreprocessingKind;
			UseShiftCorrection.ValueSilent			= defaultApplicationOptionsConfiguration.SearchOptions.UseShiftCorrection;
			ShowResultNumbers.ValueSilent			= defaultApplicationOptionsConfiguration.SearchOptions.ShowResultNumbers;
			UseDisplayColumnOrder.ValueSilent		= defaultApplicationOptionsConfiguration.SearchOptions.UseDisplayColumnOrder;
			OptimizeHQI.ValueSilent					= defaultApplicationOptionsConfiguration.SearchOptions.OptimizeHQI;
			MultiComponentSubtractMode.ValueSilent	= defaultApplicationOptionsConfiguration.SearchOptions.MultiComponentSubtractMode;

			base.loadDefaults();
		}

		public EnumParameter<HQIKind>		HQIAlgorithm							{ get; }
		public EnumParameter<SearchPreprocessingKind>		Preprocessing			{ get; }
		public IntParameter					NumberOfResults							{ get; }
		public BoolParameter				UseShiftCorrection						{ get; }
		public FloatParameter				MinimumHQI								{ get; private set; }
		public FloatParameter				MinimumOverlap							{ get; private set; }

		/// <summary>
		/// The nested initializer SearchOptions = { ... } has no new, so it sets MinimumOverlap on
		/// the SearchOptions object the configuration already holds instead of replacing that
		/// object. All other search options keep the configuration's defaults.
		/// </summary>
		public static DatabaseSearchOptionsVM GetDummy()
		{
            return new DatabaseSearchOptionsVM(new DefaultApplicationOptionsConfiguration {
                SearchOptions = {
                    MinimumOverlap = 50
                }
            });
		}
	}
}
