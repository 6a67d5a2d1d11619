/*
 * Defines the client's typed view of control parameters. ElvoTraParameterType lists the parameter
 * kinds, and ElvoTraControlParameterDescription pairs a name with its kind and a write-access
 * flag. ICOMParameter holds what every parameter shares: its name, a status flag, write access and
 * a change event. One derived interface per kind adds get and set, and the int and float kinds
 * also give a (min, max) range. ICOMParameterPoller attaches a change callback to a parameter and
 * returns an IDisposable.
 */
using System;
using System.Collections.Generic;using System.Runtime.InteropServices;
using ElvoTra.Base;

namespace ElvoTra.COM.Client
{
	public enum ElvoTraParameterType
	{	
		Bool,
		String,
		Float,
		Int,
		Enum,
		Trigger
	}

	public struct ElvoTraControlParameterDescription
	{
		public string ParameterName;
		public ElvoTraParameterType ParameterType;
		public bool WriteAccess;
	}

	// Parameter interfaces!
	public interface ICOMParameterPoller
	{
		IDisposable RegisterOnParameterChanged(ICOMParameter aParameter, Action aParameterChangedCallback);
	}

	public interface ICOMParameter
	{
		string GetParameterName();
		bool IsStatusParameter();
		bool HasWriteAccess();
		event Action OnParameterChanged;
	}

	public interface ICOMStringParameter : ICOMParameter
	{
		string GetValue();
		void SetValue(string aValue);
	}

	public interface ICOMIntParameter : ICOMParameter
	{
		int GetValue();
		void SetValue(int aValue);
		(int min, int max) GetRange();
	}

	public interface ICOMFloatParameter : ICOMParameter
	{
		double GetValue();
		void SetValue(double aValue);
		(double min, double max) GetRange();
	}

	public interface ICOMBoolParameter : ICOMParameter
	{
		bool GetValue();
		void SetValue(bool aValue);
	}

	public interface ICOMEnumParameter : ICOMParameter
	{
		/// <summary>
		/// Enum values are read and set as int indices, the same form IBUCSEnum uses for its
		/// GetValue result and SetValueNumeric.
		/// </summary>
		int GetValue();
		void SetValue(int aValue);		
		List<ElvoTraControlEnumValue> GetAvailableValuesOrNull();		
	}

	public interface ICOMTriggerParameter : ICOMParameter
	{
		void ExecuteTrigger();
	}
}
