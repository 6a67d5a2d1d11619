/*
 * Turns configured web-search templates into clickable entries. Each template's $VALUE$
 * placeholder is replaced by the search string, forbidden URL characters are then replaced, and
 * each entry's command opens the resulting URL through ProcessHelper.
 */
using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
	public class WebSearchEntryVM : VMBase
	{
		public WebSearchEntryVM(string aCaption, string aURL)
		{
			Caption				= aCaption;
			URL					= aURL;
			OpenWebSearchCommand	= new ActionCommand(() => openWebSearch());
		}

		public string				Caption					{ get; }
		public string				URL						{ get; }

		public ActionCommand		OpenWebSearchCommand	{ get; }

		void openWebSearch()
		{
			ProcessHelper.StartProcessAndBringToFront(URL);
		}
	}

	public class WebSearchVM : VMBase
	{
		public static WebSearchVM CreateVMOrNull(List<WebSearchSetting> aWebSearchConfigOrNull, string aSearchString)
		{
			// A null or empty configuration yields no view model at all, so callers must handle
			// null.
			if (aWebSearchConfigOrNull == null || aWebSearchConfigOrNull.Count == 0) return null;
			
			var webSearchEntries = new List<WebSearchEntryVM>();
			WebSearchEntryVM defaultWebSearchEntry = null;
			foreach (var webSearchSetting in aWebSearchConfigOrNull)
			{
				// Substitution happens before the character cleanup, so characters from the search
				// string are cleaned too. For example, "…?q=$VALUE$" with "abc" becomes "…?q=abc".
				var url = webSearchSetting.URLToParse.Replace(@"$VALUE$", aSearchString);

				url = StringHelper.ReplaceForbiddenCharactersFromHTTPURL(url);

				var webSearchEntry = new WebSearchEntryVM(webSearchSetting.Caption, url);
				webSearchEntries.Add(webSearchEntry);
				if (webSearchSetting.IsDefault)
					defaultWebSearchEntry = webSearchEntry;
			}

			// If several settings are marked IsDefault, the last one wins. If none is, the first
			// entry becomes the default.
			defaultWebSearchEntry = defaultWebSearchEntry ?? webSearchEntries.FirstOrNull();

			return new WebSearchVM(defaultWebSearchEntry, webSearchEntries);
		}

		public WebSearchVM(WebSearchEntryVM aDefaultWebSearchEntry, List<WebSearchEntryVM> aWebSearchEntries)
		{
			DefaultWebSearchEntry = aDefaultWebSearchEntry;
			WebSearchEntries = aWebSearchEntries;
		}

		public WebSearchEntryVM			DefaultWebSearchEntry	{ get; }

		public List<WebSearchEntryVM>	WebSearchEntries		{ get; }
	}
}
