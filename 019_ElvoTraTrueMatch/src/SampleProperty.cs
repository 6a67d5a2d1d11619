/*
 * Represents a sample property as a persisted key and kind (string, int or double), plus a view
 * model whose Value parameter always has the type matching that kind. Changing the kind rebuilds
 * the Value parameter and moves the change handler onto the new one. Edits to the value mark the
 * property as used. CreateByKeyAndValue infers the kind from the runtime type of the value, and
 * any other type throws.
 */
using System;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
	/// <summary>
	/// Represents a sample property with a given value.
	/// </summary>
	public class SampleProperty
	{
		/// <summary>
		/// Creates a sample property by the given key and value.
		/// </summary>
		public static SampleProperty CreateByKeyAndValue(string aKey, object aValue)
		{
			// The kind is inferred here and set again by SetValueAndKindByObject, so a value of 3
			// yields an Int config, an IntParameter and its value 3.
			var result = new SampleProperty(new SamplePropertyConfig()
			{
				Key = aKey,
				PropertyKind = getPropertyKindFromValue(aValue)
			});
			result.SetValueAndKindByObject(aValue);
			return result;
		}

		public SampleProperty(SamplePropertyConfig aConfiguration)
		{
			Configuration = aConfiguration;
			VM = new SamplePropertyVM(this);
			VM.PropertyKind.OnParameterChanged += () => propertyKindChanged();
			VM.PropertyKind.Value = aConfiguration.PropertyKind; //Don't set the configuration directly, otherwise it will be null until the VM is finished
			// Builds the Value parameter for the current kind directly, so it matches the kind
			// even if the assignment above did not trigger propertyKindChanged.
			setParameterKindByCurrentKind();
		}

		public SamplePropertyVM VM { get; }

		public SamplePropertyConfig Configuration { get; }

		private void propertyKindChanged()
		{
			// The parameter is rebuilt before the config is updated, so any earlier value is
			// discarded when the kind changes.
			setParameterKindByCurrentKind();
			Configuration.PropertyKind = VM.PropertyKind.Value;
		}

		private void valueChanged()
		{
			// Any value edit turns the property on, so it is included without a separate tick by
			// the user.
			VM.UseProperty = true;
		}

		private static SamplePropertyKind getPropertyKindFromValue(object aValue)
		{
			if (aValue is string)
				return SamplePropertyKind.String;
			else if (aValue is int)
				return SamplePropertyKind.Int;
			else if (aValue is double)
				return SamplePropertyKind.Double;
			else
				throw new Exception();

		}

		private static Parameter createParameterByKind(SamplePropertyKind aKind)
		{
			if (aKind == SamplePropertyKind.String)
				return new StringParameter("Value");
			else if (aKind == SamplePropertyKind.Int)
				return new IntParameter("Value");
			else if (aKind == SamplePropertyKind.Double)
				return new DoubleParameter("Value");
			else
				throw new Exception();
		}

		public void SetValueAndKindByObject(object aValue)
		{
			var kind = getPropertyKindFromValue(aValue);

			//Avoid overriding the kind by the set value
			if (VM.PropertyKind.Value != kind)
				VM.PropertyKind.Value = kind;

			// Each cast is valid only because the kind was switched first, which replaced VM.Value
			// with a parameter of the matching type.
			if (aValue is string)
				((StringParameter)VM.Value).Value = (string)aValue;
		    else if (aValue is int)
                ((IntParameter)VM.Value).Value = (int)aValue;
            else if (aValue is double)
                ((DoubleParameter)VM.Value).Value = (double)aValue;
            else
				throw new Exception();
		}

		private void setParameterKindByCurrentKind()
		{
			//Deregister event
			if (VM.Value != null)
				VM.Value.OnParameterChanged -= valueChanged;

			// Unsubscribing the old parameter first keeps a discarded parameter from still
			// switching UseProperty on.
			VM.Value = createParameterByKind(VM.PropertyKind.Value);

			//Register event
			VM.Value.OnParameterChanged += valueChanged;
		}
	}

	[ElvoTraSave("31DBF9B5-F0A4-4E18-A0B9-77D673A101D6", Version = 3)]
	public class SamplePropertyConfig
	{
		[ElvoTraSave("DB74E007-F95D-47B8-BD72-DEE0ACD353C3")]
		public string Key = "";

		[ElvoTraSave("F02D8AF6-0B07-485A-B475-0FF45AE391EA")]
		public SamplePropertyKind PropertyKind;
	}

	public class SamplePropertyVM : VMBase
	{
		public SamplePropertyVM(SampleProperty aSampleProperty)
		{
			SampleProperty = aSampleProperty;
			// The key is copied once here; later changes to Configuration.Key do not reach the VM.
			Key = aSampleProperty.Configuration.Key;
		}

		public SampleProperty SampleProperty { get; }

		/// <summary>
		/// Indicates whether this property will be used for creation of a library.
		/// It is chosen by the user in the GUI.
		/// </summary>
		private bool useProperty = false;
		/// <summary>
		/// Besides the user's choice, SampleProperty sets this to true whenever the value parameter
		/// changes.
		/// </summary>
		public bool UseProperty
		{
			get => useProperty;
			set
			{
				if (useProperty != value)
				{
					useProperty = value;
					PropChanged();
				}
			}
		}

		public string Key { get; }

		public EnumParameter<SamplePropertyKind> PropertyKind { get; } = new EnumParameter<SamplePropertyKind>("Property Kind", SamplePropertyKind.String);

		/// <summary>
		/// The placeholder is replaced by SampleProperty's constructor before use.
		/// </summary>
		private Parameter value = new StringParameter("Dummy");
		public Parameter Value
		{
			get => value;
			set
			{
				if (this.value != value)
				{
					this.value = value;
					PropChanged();
				}
			}
		}

	}
}
