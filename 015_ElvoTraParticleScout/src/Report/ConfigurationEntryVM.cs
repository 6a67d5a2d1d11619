using System;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report
{
    /// <summary>
    /// The name and script of the selected report configuration; edits raise <see cref="OnChanged"/>,
    /// updates from the entry do not.
    /// </summary>
    public class ConfigurationEntryVM : VMBase
    {
        private string categoryText = "";
        private bool updating;
        private bool updatingReport;
        private string settingsErrorText;

        public ConfigurationEntryVM()
        {
            ConfigurationName.OnParameterChanged += changed;
        }

        public event Action OnChanged;

        /// <summary>
        /// True while the report is calculated from the script.
        /// </summary>
        public bool Updating { get => updatingReport; set { updatingReport = value; PropChanged(); } }

        /// <summary>
        /// The error of the last report calculation, null without error.
        /// </summary>
        public string SettingsErrorText { get => settingsErrorText; set { settingsErrorText = value; PropChanged(); } }

        public StringParameter ConfigurationName { get; } = new StringParameter("Name");

        /// <summary>
        /// The caret position in <see cref="CategoryText"/>, where <see cref="InsertText"/> inserts.
        /// </summary>
        public int CaretIndex { get; set; }

        public string CategoryText
        {
            get => categoryText;
            set
            {
                if (categoryText == value)
                    return;
                categoryText = value ?? "";
                PropChanged();
                changed();
            }
        }

        public void UpdateVMFromEntry(ConfigurationEntry aEntryOrNull)
        {
            updating = true;
            try
            {
                ConfigurationName.Value = aEntryOrNull?.Caption;
                CategoryText = aEntryOrNull?.ScriptText ?? "";
            }
            finally
            {
                updating = false;
            }
        }

        public void InsertText(string aText)
        {
            int index = Math.Max(0, Math.Min(CaretIndex, categoryText.Length));
            CategoryText = categoryText.Insert(index, aText);
            CaretIndex = index + aText.Length;
        }

        private void changed()
        {
            if (!updating)
                OnChanged?.Invoke();
        }
    }
}
