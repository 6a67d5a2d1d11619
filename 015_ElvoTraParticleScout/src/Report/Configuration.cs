/*
 * Holds the persisted report configurations: a list of named entries, each with an XML script
 * text, plus a reference to the selected entry. The ElvoTraSave attributes give the types and
 * fields fixed identifiers for persistence. A newly constructed Configuration holds one example
 * entry, and that entry is selected.
 */
using System.Collections.Generic;
using System.Linq;

using ctl = System.Collections.Generic;
using ml = System.Xml.Linq;

using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Report.XmlClasses;

namespace ElvoTra.ParticleScout.Report
{
	[ElvoTraSave("E10FD2E1-CA9B-4BC5-99A7-4A5F35A7D3A2")]
	public class Configuration
	{
		[ElvoTraSave("9B780BE2-13EC-469A-8FA7-3010E906CCA2")]
		public List<ConfigurationEntry> Entries = new List<ConfigurationEntry>();

		[ElvoTraSave("0A2C80DB-1DBC-4831-A80F-C07548F774AF")]
		public ConfigurationEntry SelectedEntry;
		
		/// <summary>
		/// The default script groups particles dynamically by Material and sorts by Total Area. It
		/// defines two categories: summed area shown with two decimals, and a plain particle count.
		/// It requests table, pie and bar output.
		/// </summary>
		private static readonly string defaultConfigurationScript = "<ElvoTra>\n\n" +
			"<Data GroupCategoryName='Material'\n      SortCategory='Total Area'>\n\n" +
			"  <DynamicGroup NameExpression='Material'/>\n\n" +
			"  <Category Name='Total Area'    StringFormat='F2'  Count='Sum(Area)'  Color='#B3B3B3' />\n" +
			"  <Category Name='Num Particles' Color='#B3E3B3' />\n\n" +
			"  <Table />\n" +
			"  <Pie />\n" +
			"  <Bars />\n" +
			"</Data>\n\n</ElvoTra>";

		public Configuration()
		{
			AddNewExampleConfigurationEntry();
			SelectedEntry = Entries.First();
		}

		/// <summary>
		/// The caption number is the entry count after adding: with 2 entries, the new one is
		/// "Configuration 3". Captions can repeat after deletions.
		/// </summary>
		public void AddNewExampleConfigurationEntry()
		{
			Entries.Add(new ConfigurationEntry() { Caption = "Configuration " + (Entries.Count+1), ScriptText = defaultConfigurationScript });
		}

		/// <summary>
		/// Uses the same caption rule, but ScriptText stays empty.
		/// </summary>
		public void AddNewEmptyConfigurationEntry()
		{
			Entries.Add(new ConfigurationEntry() { Caption = "Configuration " + (Entries.Count+1) });
		}
	}

	[ElvoTraSave("0FA12A9F-C45C-4140-86E7-04DC753E0887")]
	public class ConfigurationEntry
	{
		[ElvoTraSave("AB4D1DFC-19C3-46A4-B20A-92FB6615FF1B")]
		public string Caption = "New Configuration";

		[ElvoTraSave("EA5A97E8-8E26-4703-9350-66C4501354D7")]
		public string ScriptText = "";

		public override string ToString()
		{
			return Caption;
		}

	}
}
