/*
 * Lets a user edit the ConfigString and DisplayKind of a property display. Any change to either
 * raises OnChange so the owner can copy the values back. SetDefaultCommand replaces the text with
 * DefaultConfigString, or with an empty string when that is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Edits a PropertyDisplayConfiguration; OnChange tells the owner to copy the values back.
    /// </summary>
    public class PropertyDisplayVM : VMBase
    {
        private string configString = "";

        public PropertyDisplayVM()
        {
            DisplayKind.OnParameterChanged += () => OnChange?.Invoke();
            SetDefaultCommand = new ActionCommand(() => ConfigString = DefaultConfigString ?? "");
        }

        public EnumParameter<PropertyDataKind> DisplayKind { get; } = new EnumParameter<PropertyDataKind>("Display", PropertyDataKind.All);

        public string ConfigString
        {
            get => configString;
            set
            {
                // An equal value raises no events. A null value is stored as an empty string.
                if (configString == value)
                    return;
                configString = value ?? "";
                PropChanged();
                OnChange?.Invoke();
            }
        }

        public string DefaultConfigString { get; set; }

        public ActionCommand SetDefaultCommand { get; }

        public event Action OnChange;

        /// <summary>
        /// One entry per non-empty line, its columns split at ';' and trimmed.
        /// </summary>
        public List<string[]> ParseConfigString()
        {
            // Splits on '\n'; Trim removes the '\r' of CRLF text. For example, "Name; Value\n\n
            // Color " gives [["Name","Value"], ["Color"]].
            return configString.Split('\n')
                .Select(x => x.Trim())
                .Where(x => x.Length > 0)
                .Select(x => x.Split(';').Select(c => c.Trim()).ToArray())
                .ToList();
        }
    }
}
