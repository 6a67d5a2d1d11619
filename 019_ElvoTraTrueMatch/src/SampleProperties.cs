/*
 * Connects the property editor VM with a shared configuration of property keys and with the
 * selected sample. updateProperties rebuilds the list from the configured keys, then merges in the
 * sample's string, int and double properties: it fills the values of configured keys and appends
 * keys that are not configured. AddProperty and RemoveProperty change the configuration object
 * itself, so the change shows for every sample. Applying writes the checked properties, deletes
 * the unchecked ones the sample already has, commits, updates the sample's filter data and reloads
 * the list.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Edits the custom properties of the selected sample. The editor offers the configured
    /// property keys plus those the sample already has; Apply writes every property marked
    /// UseProperty into the sample and removes the sample's other properties that are unmarked.
    /// </summary>
    public class SampleProperties
    {
        /// <summary>
        /// This object is shared with its owner and changed in place by AddProperty and
        /// RemoveProperty.
        /// </summary>
        private readonly EditSamplePropertiesConfig configuration;
        private SampleEntry selectedSampleOrNull;
        /// <summary>
        /// This flag gates the Apply command and is mirrored to the VM so the view can follow it.
        /// </summary>
        private bool isModifiable;

        public SampleProperties(EditSamplePropertiesConfig aConfiguration)
        {
            configuration = aConfiguration;
            // Add is enabled only for a key that is not blank; Apply needs a modifiable database
            // and a selected sample. The lambdas read VM only when they run, by which time it is
            // assigned.
            VM = new SamplePropertiesVM
            {
                AddPropertyCommand = new ActionCommand(() => AddProperty(VM.NewPropertyKey.Value, VM.NewPropertyKind.Value), () => !string.IsNullOrWhiteSpace(VM.NewPropertyKey.Value)),
                RemovePropertyCommand = new ActionCommand<SamplePropertyVM>(RemoveProperty),
                ApplyCommand = new ActionCommand(ApplyToSelectedSample, () => isModifiable && selectedSampleOrNull != null)
            };
            // No sample is selected yet, so the list holds only the configured keys.
            updateProperties();
        }

        public SamplePropertiesVM VM { get; }

        public void SetSelectedSample(SampleEntry aSampleOrNull)
        {
            selectedSampleOrNull = aSampleOrNull;
            // A new selection rebuilds the list, so edits that were not applied are dropped.
            updateProperties();
        }

        public void SetIsModifiable(bool aIsModifiable)
        {
            isModifiable = aIsModifiable;
            VM.IsModifiable = aIsModifiable;
        }

        /// <summary>
        /// Adds the key to the configuration, so it is offered for every sample from now on.
        /// </summary>
        public void AddProperty(string aKey, SamplePropertyKind aKind)
        {
            aKey = aKey?.Trim();
            // The key is trimmed before the check, so " pH " and "pH" count as one key. The
            // comparison is case-sensitive and only checks configured keys.
            if (string.IsNullOrEmpty(aKey) || configuration.Properties.Any(x => x.Key == aKey))
                return;
            configuration.Properties.Add(new SamplePropertyConfig { Key = aKey, PropertyKind = aKind });
            updateProperties();
        }

        public void RemoveProperty(SamplePropertyVM aProperty)
        {
            // Only the configuration and the shown list change. The sample's own property stays,
            // and the next rebuild shows it again if the sample has it.
            configuration.Properties.RemoveAll(x => x.Key == aProperty.Key);
            VM.Properties = VM.Properties.Where(x => x != aProperty).ToList();
        }

        public void ApplyToSelectedSample()
        {
            if (selectedSampleOrNull == null)
                return;

            var modifier = selectedSampleOrNull.RamanDatabaseSample.GetModifiableInterface().GetPropertyModifier();
            // The keys are read before the loop, so a delete is only issued for properties the
            // sample really has.
            var existingKeys = modifier.GetPropertyKeys().ToList();
            foreach (var property in VM.Properties)
            {
                // A property that is neither checked nor present on the sample is skipped.
                if (property.UseProperty)
                    modifier.SetProperty(property.Key, getValue(property.Value));
                else if (existingKeys.Contains(property.Key))
                    modifier.DeleteProperty(property.Key);
            }
            modifier.CommitChanges();
            Logger.Log("Changed properties of sample \"" + selectedSampleOrNull.SampleName + "\"");
            // The filter data is refreshed first, then the list is rebuilt from the stored values.
            selectedSampleOrNull.UpdateSamplePropertiesForFiltering();
            updateProperties();
        }

        private void updateProperties()
        {
            var properties = configuration.Properties.Select(x => new SampleProperty(x)).ToList();
            var reader = selectedSampleOrNull?.RamanDatabaseSample.GetPropertyReader();
            if (reader != null)
            {
                foreach (var pair in reader.GetPropertiesAsObjects())
                {
                    // Values of other types are left out of the list, so Apply neither sets nor
                    // deletes them.
                    if (!(pair.Value is string || pair.Value is int || pair.Value is double))
                        continue;
                    // For a configured key, the value and kind come from the sample; for any other
                    // key, a new entry is appended.
                    var property = properties.FirstOrDefault(x => x.Configuration.Key == pair.Key);
                    if (property == null)
                        properties.Add(SampleProperty.CreateByKeyAndValue(pair.Key, pair.Value));
                    else
                        property.SetValueAndKindByObject(pair.Value);
                }
            }
            VM.Properties = properties.Select(x => x.VM).ToList();
        }

        private static object getValue(Parameter aParameter)
        {
            switch (aParameter)
            {
                // A null string is written as an empty string. Parameter types other than these
                // three give null.
                case StringParameter s: return s.Value ?? "";
                case IntParameter i: return i.Value;
                case DoubleParameter d: return d.Value;
                default: return null;
            }
        }
    }

    public class SamplePropertiesVM : VMBase
    {
        private List<SamplePropertyVM> properties = new List<SamplePropertyVM>();
        private bool isModifiable;

        public List<SamplePropertyVM> Properties
        {
            get => properties;
            // Callers assign a new list each time rather than changing it, and each assignment
            // raises the change notification.
            set { properties = value; PropChanged(); }
        }

        public bool IsModifiable
        {
            get => isModifiable;
            // A notification is raised only when the value actually changes.
            set { if (isModifiable != value) { isModifiable = value; PropChanged(); } }
        }

        public StringParameter NewPropertyKey { get; } = new StringParameter("New Property");
        public EnumParameter<SamplePropertyKind> NewPropertyKind { get; } = new EnumParameter<SamplePropertyKind>("Property Kind", SamplePropertyKind.String);

        public ActionCommand AddPropertyCommand { get; set; }
        public ActionCommand<SamplePropertyVM> RemovePropertyCommand { get; set; }
        public ActionCommand ApplyCommand { get; set; }
    }
}
