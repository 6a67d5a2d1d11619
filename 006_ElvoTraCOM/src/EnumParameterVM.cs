/*
 * Shows an enum COM parameter as a list of named values, with a selected entry kept in step with
 * the integer value. Selecting an entry writes its index through Value, and reading the value back
 * picks the entry with that index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public class EnumValueVM
    {
        public string EnumString { get; set; }
        public int Index { get; set; }
    }

    public class EnumParameterVM : ParameterVMBase<int>
    {
        private readonly ICOMEnumParameter enumParameter;

        private EnumValueVM selectedEnumValue;

        public EnumValueVM SelectedEnumValue
        {
            get => selectedEnumValue;
            set
            {
                if (selectedEnumValue != value)
                {
                    selectedEnumValue = value;
                    // Assigning Value starts the base class's write and the re-read that follows
                    // it.
                    Value = selectedEnumValue.Index;
                    PropChanged("SelectedEnumValue");
                }
            }
        }

        public List<EnumValueVM> EnumValues { get; private set; }

        public EnumParameterVM(ICOMEnumParameter aEnumParameter, IWITecControlParameterLocker aLocker) : base(aLocker,
            aEnumParameter)
        {
            enumParameter = aEnumParameter;
        }

        public void Initialize()
        {
            // When no value list is available, EnumValues stays null and the parameter works with
            // bare indexes.
            List<ElvoTraControlEnumValue> availableValues = enumParameter.GetAvailableValuesOrNull();
            if (availableValues != null)
            {
                EnumValues = new List<EnumValueVM>();
                availableValues.ForEach(x =>
                {
                    EnumValues.Add(new EnumValueVM() {EnumString = x.Name, Index = x.Index});
                });
            }
        }

        protected override int getValue()
        {
            var index = enumParameter.GetValue();
            if (EnumValues != null)
            {
                // Writes the field rather than the property, so showing a read value does not
                // write it back. Single throws if the index matches no entry or several; the base
                // onUpdate catches that.
                selectedEnumValue = EnumValues.Single(x => x.Index == index);
                Changed("SelectedEnumValue");
            }

            return index;
        }

        protected override Task setValue(int value)
        {
            return Task.Run(() => { enumParameter.SetValue(value); });
        }
    }
}
