/*
 * Keeps a Configuration and its ConfigurationEditorVM in step. createVM wires the VM's events and
 * commands to private handlers. Edits in the entry VM are written into the selected entry, and a
 * choice in the selection list replaces Configuration.SelectedEntry. The changing handlers refresh
 * the VM and then raise OnChanged. Examples are read from a ZIP file as .txt scripts with matching
 * .png images, and can be appended to or overwrite the selected entry's script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using ElvoTra.Base;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.Report
{
	public class ConfigurationEditor
	{
		public event Action OnChanged;

		public Configuration Configuration { get; } 
		public ConfigurationEditorVM VM { get; private set; }

		public ConfigurationEntry SelectedConfigurationEntry { get { return Configuration.SelectedEntry; } }
	
		/// <summary>
		/// VM must be assigned before updateVM runs, because updateVM reads it to fill the
		/// selection list and the entry VM.
		/// </summary>
		public ConfigurationEditor(Configuration aConfiguration)
		{
			this.Configuration = aConfiguration;
			this.VM = createVM();
			updateVM();
		}

		private ConfigurationEditorVM createVM()
		{
			var aVM = new ConfigurationEditorVM();
			
			aVM.SelectedConfigurationEntryVM.OnChanged += selectedConfigurationEntryVM_OnChanged;
			aVM.SelectedConfiguration.OnParameterChanged += selectedConfiguration_OnParameterChanged;
			aVM.AddNewConfigurationCommand = new ActionCommand(() => { addNewConfiguration(); });
			// Delete is enabled only while more than one entry exists, so the command cannot
			// remove the last entry.
			aVM.DeleteConfigurationCommand = new ActionCommand(() => { deleteConfiguration(); }, () => {return Configuration.Entries.Count > 1; });

			aVM.ExamplesVM.UsePossibleFilterVariableCommand = new ActionCommand<string>( (string aFilterVariable) => {addFilterVariableToText(aFilterVariable); });
			aVM.ExamplesVM.ShowExamplesCommand = new ActionCommand(() => {showExamples(); });
			aVM.ExamplesVM.ExampleOverwriteCommand = new ActionCommand(() => {exampleOverwrite(aVM.ExamplesVM.SelectedExample); },()=> { return aVM.ExamplesVM.SelectedExample != null; });
			aVM.ExamplesVM.ExampleAppendCommand = new ActionCommand(() => {exampleAppend(aVM.ExamplesVM.SelectedExample); }, () => { return aVM.ExamplesVM.SelectedExample != null; });
			return aVM;
		}

		/// <summary>
		/// Finds the selected entry's index by reference (-1 if it is not in Entries), rebuilds the
		/// caption list in Entries order, and sets the index silently. The handler is detached
		/// meanwhile so that changes to the possible values cannot trigger a reselection.
		/// </summary>
		private void updateVM()
		{
			int aIndex = -1;
			for(int i = 0; i < Configuration.Entries.Count; i++)
			{
				var aEntry = Configuration.Entries[i];
				if(ReferenceEquals(Configuration.SelectedEntry, aEntry))
					aIndex = i;
			}

			VM.SelectedConfiguration.OnParameterChanged -= selectedConfiguration_OnParameterChanged;
			VM.SelectedConfiguration.SetPossibleValues(Configuration.Entries.Select(x=>x.Caption).ToList(), x => x);
			VM.SelectedConfiguration.ValueIndexSilent = aIndex;
			VM.SelectedConfiguration.OnParameterChanged += selectedConfiguration_OnParameterChanged;

			updateSelectedVM();
		}

		private void updateSelectedVM()
		{
			VM.SelectedConfigurationEntryVM.UpdateVMFromEntry(Configuration.SelectedEntry);
		}

		private void addFilterVariableToText(string aFilterVariable)
		{
			VM.SelectedConfigurationEntryVM.InsertText(aFilterVariable);
		}

		private void selectedConfigurationEntryVM_OnChanged()
		{
			var aEntry = Configuration.SelectedEntry;
			// A null name falls back to "New Configuration"; updateVM then rebuilds the captions
			// so a renamed entry shows its new name in the list.
			aEntry.Caption = VM.SelectedConfigurationEntryVM.ConfigurationName.Value ?? "New Configuration";
			aEntry.ScriptText = VM.SelectedConfigurationEntryVM.CategoryText;

			updateVM();
			OnChanged?.Invoke();
		}

		private void selectedConfiguration_OnParameterChanged()
		{
			// ValueIndex indexes Entries directly, which relies on updateVM having built the
			// caption list in the same order.
			Configuration.SelectedEntry = Configuration.Entries[VM.SelectedConfiguration.ValueIndex];
			updateSelectedVM();
			OnChanged?.Invoke();
		}

		private void addNewConfiguration()
		{
			Configuration.AddNewEmptyConfigurationEntry();
			Configuration.SelectedEntry = Configuration.Entries.Last();
			updateVM();
			OnChanged?.Invoke();
		}

		internal void SetPossibleFilterVariables(IEnumerable<ExpressionParserVariable> aFilterVariables)
		{
			VM.ExamplesVM.PossibleFilterVariables = aFilterVariables.Select(x => x.Name.String).ToList();
		}

		/// <summary>
		/// After removal, the entry that moved into the freed slot is selected, or the new last
		/// one. Example: deleting index 2 of 3 entries gives Min(2, 1) = 1. If nothing remains, it
		/// returns without refreshing the VM or raising OnChanged.
		/// </summary>
		private void deleteConfiguration()
		{
			if(DialogHelper.ShowOKCancel("Really delete this configuration?", "ElvoTra Question", ElvoTraDialogIcon.Warning, ElvoTraDialogResult.OK).IsNoOrCancel())
				return;

			int aIndex = Configuration.Entries.IndexOf(Configuration.SelectedEntry);
			Configuration.Entries.Remove(Configuration.SelectedEntry);
			aIndex = Math.Min(aIndex, Configuration.Entries.Count-1);

			if(aIndex < 0)
				return;

			var aNewEntry = Configuration.Entries[aIndex];
			Configuration.SelectedEntry = aNewEntry;
			updateVM();
			OnChanged?.Invoke();
		}

		/// <summary>
		/// For each .txt entry, every line is read, and files with fewer than two lines are
		/// skipped. The caption is the file name, the description is the first line, and the script
		/// is all lines joined with newlines, the first line included. A .png with the same base
		/// name supplies the image. The popup opens only when at least one example was found, and
		/// any failure is shown in an information dialog.
		/// </summary>
		private void showExamples()
		{
			try
			{
				var aExamples = new List<ExampleScriptVM>();
				string aZipFile = ElvoTraDirectories.Instance.TrueMatch.ParticleScoutExampleReportsZIPFile;
				using(System.IO.Compression.ZipArchive aArchive = System.IO.Compression.ZipFile.OpenRead(aZipFile))
				{
					var aTxtEntries = aArchive.Entries.Where(x => System.IO.Path.GetExtension(x.Name).EqualsIgnoreCase(".txt")).ToList() ;
					foreach(var aTxtEntry in aTxtEntries)
					{
						string aCaption = null, aDescription = null, aScriptText = null;
						BitmapImage aBitmapImage = null;
						using(var aTxtEntryStream = aTxtEntry.Open())
						{
							var aReader = new System.IO.StreamReader(aTxtEntryStream);
							var aStringBuilder = new List<string>();
							while(true)
							{
								string aLine = aReader.ReadLine();
								if(aLine == null) break;
								aStringBuilder.Add(aLine);
							}

							if(aStringBuilder.Count < 2)
								continue;
							aCaption = System.IO.Path.GetFileNameWithoutExtension(aTxtEntry.Name);
							aDescription =aStringBuilder[0];
							// The first character of the description line is dropped. An empty
							// first line makes Substring throw, and the catch below then ends
							// loading for all examples.
							aDescription = aDescription.Substring(1).Trim();
							aScriptText = string.Join("\n", aStringBuilder);
						}

						var aPNGEntryName = System.IO.Path.GetFileNameWithoutExtension(aTxtEntry.Name) + ".png";
						var aPNGEntry = aArchive.Entries.SingleOrNull(x => x.Name == aPNGEntryName);
						if (aPNGEntry != null)
						{
							aBitmapImage = ZIPHelper.GetImageFromZIPEntry(aPNGEntry);
						}
					
						aExamples.Add(new ExampleScriptVM() { Caption = aCaption, Description = aDescription, ScriptText = aScriptText, Image = aBitmapImage });
					}
				}

				VM.ExamplesVM.Examples = aExamples;
				VM.ExamplesVM.SelectedExample = VM.ExamplesVM.Examples.FirstOrNull();

				if (aExamples.Count > 0)
					VM.ExamplesVM.ExamplesPopupOpen = true;
				else
					DialogHelper.ShowInformation("No examples found in File \"" + aZipFile + "\"", "ElvoTra Information");

			}
			catch(Exception ex)
			{
				DialogHelper.ShowInformation("Could not load ParticleScout Report Examples:\n\n" + ex.Message, ex.ToString());
			}
		}

		private void exampleAppend(ExampleScriptVM aSelectedExample)
		{
			// Inserting before the first "</ElvoTra" keeps the example inside the root element.
			// Without that tag, the text is appended at the end with no separator.
			int aIndex = Configuration.SelectedEntry.ScriptText.IndexOf("</ElvoTra");
			if(aIndex != -1)
			{
				Configuration.SelectedEntry.ScriptText = Configuration.SelectedEntry.ScriptText.Insert(aIndex,"\n\n" + aSelectedExample.ScriptText + "\n\n");
			}
			else
			{
				Configuration.SelectedEntry.ScriptText += aSelectedExample.ScriptText ;
			}

			updateVM();
			OnChanged?.Invoke();
		}

		private void exampleOverwrite(ExampleScriptVM aSelectedExample)
		{
			if (DialogHelper.ShowOKCancel("Really overwrite your current configuration ?", "ElvoTra Question", ElvoTraDialogIcon.Warning).IsNoOrCancel())
				return;

			// After confirmation, the whole script is replaced by the example wrapped in a new
			// ElvoTra root element.
			Configuration.SelectedEntry.ScriptText = "<ElvoTra>\n\n" + aSelectedExample.ScriptText + "\n\n</ElvoTra>";
	
			updateVM();
			OnChanged?.Invoke();
		}
	}
}
