/*
 * Drives a two-series plot that compares a search spectrum with a database spectrum, plus one
 * metadata panel for each. Setting either spectrum property updates its plot series and its
 * metadata panel together. The database manager supplies the default options (export settings,
 * panel configurations, web search configuration) and the metadata provider. Each panel's
 * list-all-properties request shows the available keys in an information dialog. Dispose detaches
 * those two handlers.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
	public class SpectrumViewerVM : VMBase, IDisposable
	{
		readonly IDefaultOptionsProvider				defaultOptionsProvider;
		readonly IEnumerable<string>					searchSpectrumMetaKeysOrNull;
		readonly IMetaDataProvider						metaDataProvider;

		EquidistantRamanSpectrum						searchSpectrumOrNull;
		EquidistantRamanSpectrum						databaseSpectrumOrNull;
		readonly SearchAndDatabaseDisplaySpectrum		sciChartObjects;

		public SpectrumViewerVM(DatabaseManager aDatabaseManager,
								IEnumerable<string> aSearchSpectrumMetaKeysOrNull = null)
		{
			defaultOptionsProvider			= aDatabaseManager;
			metaDataProvider				= aDatabaseManager.MetaDataProvider;
			searchSpectrumMetaKeysOrNull	= aSearchSpectrumMetaKeysOrNull;
			GraphViewerVM					= new GraphViewerVM();
			GraphViewerVM.InitialYAxisMode	= YAxisMode.Overlay;
			GraphViewerVM.ExportGraphOptions = defaultOptionsProvider.DefaultOptions.ExportGraphOptions;
			GraphViewerVM.ExportLicensed = DatabaseManager.IsTrueMatchLicensed;
			GraphViewerVM.SetIgnoreZoomRangeAndHideRayleigh();
			// The search series is added to the graph first and the database series second. Both
			// come from the red-and-blue pair, and the spectrum setters below fill them.
			sciChartObjects					= SearchAndDatabaseDisplaySpectrum.CreateRedAndBlue();
			GraphViewerVM.DataSeriesList.Add(sciChartObjects.SearchSpectrum);
			GraphViewerVM.DataSeriesList.Add(sciChartObjects.DatabaseSpectrum);
			DatabaseMetaDataVM				= createDatabaseMetaDataVM();
			SearchSpectrumMetaDataVM		= createSearchSpectrumMetaDataVM();
		}

		MetaDataDisplayVM createDatabaseMetaDataVM()
		{
			// Becomes the database panel's DefaultConfigString. The search-spectrum panel below
			// gets no default string.
			const string defaultConfig = "Chemical_Name_2 ; _ \nDatabase\ncas_number      ; CAS Number\nsum_formula     ; Sum Formula\ndb_category     ; Category";

			var metaDataDisplayVM = new MetaDataDisplayVM("Database Sample Properties", defaultOptionsProvider.DefaultOptions.DatabasePropertyDisplayConfig, defaultOptionsProvider.DefaultOptions.WebSearchConfig)
			{
				Configuration = { DefaultConfigString = defaultConfig }
			};
			metaDataDisplayVM.OnListAllProperties += databaseMetaDataVM_OnListAllProperties;
			return metaDataDisplayVM;
		}

		MetaDataDisplayVM createSearchSpectrumMetaDataVM()
		{
			var metaDataDisplayVM = new MetaDataDisplayVM("Search Spectrum Properties", defaultOptionsProvider.DefaultOptions.SearchSpectrumPropertyDisplayConfig, defaultOptionsProvider.DefaultOptions.WebSearchConfig);
			metaDataDisplayVM.OnListAllProperties += searchSpectrumMetaDataVM_OnListAllProperties;
			return metaDataDisplayVM;
		}

		void searchSpectrumMetaDataVM_OnListAllProperties()
		{
			// With no keys passed to the constructor, the request is ignored and no dialog
			// appears.
			if (searchSpectrumMetaKeysOrNull == null) return;

			var keyList = StringHelper.StringListToString(searchSpectrumMetaKeysOrNull, "\r\n");
			DialogHelper.ShowInformation("Possible Keys:\n\n" + keyList, "ElvoTra Information");
		}

		void databaseMetaDataVM_OnListAllProperties()
		{
			Logger.LogWithCall();

			string propertiesString = "";
			// A cancelled load is swallowed and leaves propertiesString empty. The empty check
			// after the task then suppresses the dialog.
			ProgressHelper.ShowRunTask("Loading ...", aProgress =>
				{
					var cts = aProgress.GetOrCreateCTS();
					try
					{
						var propertiesList = metaDataProvider.GetAllMetaDataProperties(aProgress.Percentage, cts.Token);
						propertiesString = StringHelper.StringListToString(propertiesList, "\r\n");
					}
					catch (OperationCanceledException)
					{
					}
				});

			if (propertiesString == "") return;

			// db_category is appended after the provider's keys, separated by a blank line, so it
			// always appears in a non-empty list.
			const string dbCategoryKey = "\n\ndb_category ; DB Category\n";
			propertiesString += dbCategoryKey;
			DialogHelper.ShowInformation("Possible Keys:\n\n" + propertiesString, "ElvoTra Information");
		}

		/// <summary>
		/// Only the two panel event handlers are detached. The graph viewer and the spectra are
		/// left as they are.
		/// </summary>
		public void Dispose()
		{
			DatabaseMetaDataVM.OnListAllProperties -= databaseMetaDataVM_OnListAllProperties;
			SearchSpectrumMetaDataVM.OnListAllProperties -= searchSpectrumMetaDataVM_OnListAllProperties;
		}

		public EquidistantRamanSpectrum SearchSpectrumOrNull
		{
			get { return searchSpectrumOrNull; }
			set
			{
				// Assigning a value that != treats as equal does nothing: no property notification
				// and no series or panel update. Assigning null clears both the plot series
				// (through ?.) and the panel.
				if (searchSpectrumOrNull != value)
				{
					searchSpectrumOrNull = value;
					PropChanged(nameof(SearchSpectrumOrNull));

					sciChartObjects.SearchSpectrum.Spectrum = searchSpectrumOrNull?.ToSpectrumWithCaption();
					SearchSpectrumMetaDataVM.SpectrumOrNull = searchSpectrumOrNull;
				}
			}
		}

		public EquidistantRamanSpectrum DatabaseSpectrumOrNull
		{
			get { return databaseSpectrumOrNull; }
			set
			{
				if (databaseSpectrumOrNull != value)
				{
					databaseSpectrumOrNull = value;
					PropChanged(nameof(DatabaseSpectrumOrNull));

					sciChartObjects.DatabaseSpectrum.Spectrum = databaseSpectrumOrNull?.ToSpectrumWithCaption();
					DatabaseMetaDataVM.SpectrumOrNull = databaseSpectrumOrNull;
				}
			}
		}

		public bool ShowSearchSpectrumMetaData
		{
			// The flag lives in the shared default options, not in this view model. A change
			// therefore persists with those options and is seen by anything else that reads them.
			get => defaultOptionsProvider.DefaultOptions.ShowSearchSpectrumProperties;
			set
			{
				if (defaultOptionsProvider.DefaultOptions.ShowSearchSpectrumProperties != value)
				{
					defaultOptionsProvider.DefaultOptions.ShowSearchSpectrumProperties = value;
					PropChanged(nameof(ShowSearchSpectrumMetaData));
				}
			}
		}

		public MetaDataDisplayVM		DatabaseMetaDataVM			{ get; private set; }

		public MetaDataDisplayVM		SearchSpectrumMetaDataVM	{ get; private set; }

		public GraphViewerVM			GraphViewerVM				{ get; }
	}
}
