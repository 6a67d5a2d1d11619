/*
 * A plain property bag holds the text shown by the About view. A subclass's constructor fills
 * every property with fixed sample values, for use where a view model instance is needed without
 * real application data.
 */
namespace ElvoTra.Base
{
	public class ElvoTraAboutVM
	{
		public string ApplicationName { get; set; }
		public string ApplicationCopyright { get; set; }
		public string ApplicationShortVersion { get; set; }
		public string ApplicationBuildVersion { get; set; }
		public string ApplicationBuildFlags { get; set; }
		public string AdditionalInfos { get; set; }
	}

	public class DummyElvoTraAboutVM : ElvoTraAboutVM
	{
		public DummyElvoTraAboutVM()
		{
			ApplicationName = "Particle Scout";
			ApplicationCopyright = "Copyright 2020 ElvoTra GmbH";
			ApplicationShortVersion = "6.0";
			ApplicationBuildVersion = "6.0.22.104";
			ApplicationBuildFlags = "Develop Beta Debug";
			AdditionalInfos = "Third Party Licenses:\n\nPDFSharp";
		}
	}
}
