/*
 * Offline implementation of IWITecControlParameters that never contacts a COM server. It returns a
 * fixed list of seven parameter descriptions and hands out small in-memory parameter objects. The
 * int, float, enum and string objects remember the last value passed to SetValue. The bool object
 * always reads true, and the trigger object does nothing. Every object reports itself as both a
 * status parameter and writable, and none of them raises OnParameterChanged.
 */
namespace ElvoTra.COM.Client;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public class ElvoTraControlParametersDummy : IWITecControlParameters
{
    /// <summary>
    /// A new list is built on each call, so callers may modify it. WriteAccess is left at its
    /// default in every entry.
    /// </summary>
    public static List<ElvoTraControlParameterDescription> GetAllParameterDescriptions()
    {
        var parameterList = new List<ElvoTraControlParameterDescription>();

        // Local helper that closes over parameterList, so entries are appended in call order.
        void AddParameter(ElvoTraParameterType aType, string aName)
        {
            parameterList.Add(
                new ElvoTraControlParameterDescription()
                {
                    ParameterType = aType,
                    ParameterName = aName,
                });
        }

        AddParameter(ElvoTraParameterType.Enum, "UserParameters|SequencerScanImage|ConsecutiveMode");
        AddParameter(ElvoTraParameterType.Int, "UserParameters|AutoSaveProject|FileNumber");
        AddParameter(ElvoTraParameterType.Float, "UserParameters|AutoSaveProject|FloatParameter");
        AddParameter(ElvoTraParameterType.String, "UserParameters|AutoSaveProject|FileName");
        AddParameter(ElvoTraParameterType.Bool, "UserParameters|AutoSaveProject|BoolParameter");
        AddParameter(ElvoTraParameterType.Trigger, "UserParameters|SequencerScanImage|Start");
        AddParameter(ElvoTraParameterType.Trigger, "MultiComm|MicroscopeControl|Video|AcquireVideoImage");
        return parameterList;
    }

    public async Task<List<ElvoTraControlParameterDescription>> GetAllParameterDescriptions(CancellationToken ct)
    {
        // The short delay makes the call asynchronous and lets the token cancel it before the list
        // is built.
        await Task.Delay(10, ct);
        return GetAllParameterDescriptions();
    }

    public ICOMBoolParameter GetBoolParameter(string aParameter)
    {
        return new BoolParameterDummy(aParameter);
    }

    public ICOMEnumParameter GetEnumParameter(string aParameter)
    {
        return new EnumParameterDummy(aParameter);
    }

    public ICOMFloatParameter GetFloatParameter(string aParameter)
    {
        return new FloatParameterDummy(aParameter);
    }

    public ICOMIntParameter GetIntParameter(string aParameter)
    {
        return new IntParameterDummy(aParameter);
    }

    public ICOMStringParameter GetStringParameter(string aParameter)
    {
        return new StringParameterDummy(aParameter);
    }

    public ICOMTriggerParameter GetTriggerParameter(string aParameter)
    {
        return new TriggerParameterDummy(aParameter);
    }

    /// <summary>
    /// There is nothing to release, because these objects hold no server interfaces.
    /// </summary>
    public void ReleaseParameter(ICOMParameter aParameter)
    {
    }
}

/// <summary>
/// Reads always return true, and writes are discarded.
/// </summary>
public class BoolParameterDummy : ICOMBoolParameter
{
    private readonly string ParameterName;

    public event Action? OnParameterChanged;

    public BoolParameterDummy(string aParameterName)
    {
        this.ParameterName = aParameterName;
    }

    public string GetParameterName()
    {
        return this.ParameterName;
    }

    public bool GetValue()
    {
        return true;
    }

    public bool HasWriteAccess()
    {
        return true;
    }

    public bool IsStatusParameter()
    {
        return true;
    }

    public void SetValue(bool aValue)
    {
    }
}

/// <summary>
/// Keeps the last value written, starting at 0.
/// </summary>
public class EnumParameterDummy : ICOMEnumParameter
{
    private readonly string ParameterName;
    private int value;

    public event Action? OnParameterChanged;

    public EnumParameterDummy(string aParameterName)
    {
        this.ParameterName = aParameterName;
    }

    public List<ElvoTraControlEnumValue> GetAvailableValuesOrNull()
    {
        // Returns an empty list rather than null, so callers see an enum with no choices.
        return new List<ElvoTraControlEnumValue>();
    }

    public string GetParameterName()
    {
        return this.ParameterName;
    }

    public int GetValue()
    {
        return this.value;
    }

    public bool HasWriteAccess()
    {
        return true;
    }

    public bool IsStatusParameter()
    {
        return true;
    }

    /// <summary>
    /// Stores any integer without checking it against the available values.
    /// </summary>
    public void SetValue(int aValue)
    {
        this.value = aValue;
    }
}

/// <summary>
/// Keeps the last double written, starting at 0. Its fixed 0..10 range is not enforced by SetValue,
/// so 42.5 is stored as is.
/// </summary>
public class FloatParameterDummy : ICOMFloatParameter
{
    private readonly string ParameterName;
    private double value;

    public event Action? OnParameterChanged;

    public FloatParameterDummy(string aParameterName)
    {
        this.ParameterName = aParameterName;
    }

    public string GetParameterName()
    {
        return this.ParameterName;
    }

    public (double min, double max) GetRange()
    {
        return (0, 10);
    }

    public double GetValue()
    {
        return this.value;
    }

    public bool HasWriteAccess()
    {
        return true;
    }

    public bool IsStatusParameter()
    {
        return true;
    }

    public void SetValue(double aValue)
    {
        this.value = aValue;
    }
}

/// <summary>
/// Keeps the last integer written, starting at 0, and reports a fixed 0..10 range that SetValue
/// does not check.
/// </summary>
public class IntParameterDummy : ICOMIntParameter
{
    private readonly string ParameterName;
    private int value;

    public event Action? OnParameterChanged;

    public IntParameterDummy(string aParameterName)
    {
        this.ParameterName = aParameterName;
    }

    public string GetParameterName()
    {
        return this.ParameterName;
    }

    public (int min, int max) GetRange()
    {
        return (0, 10);
    }

    public int GetValue()
    {
        return this.value;
    }

    public bool HasWriteAccess()
    {
        return true;
    }

    public bool IsStatusParameter()
    {
        return true;
    }

    public void SetValue(int aValue)
    {
        this.value = aValue;
    }
}

/// <summary>
/// Keeps the last string written; GetValue returns null until SetValue has been called.
/// </summary>
public class StringParameterDummy : ICOMStringParameter
{
    private readonly string ParameterName;
    private string value;

    public event Action? OnParameterChanged;

    public StringParameterDummy(string aParameterName)
    {
        this.ParameterName = aParameterName;
    }

    public string GetParameterName()
    {
        return this.ParameterName;
    }

    public string GetValue()
    {
        return this.value;
    }

    public bool HasWriteAccess()
    {
        return true;
    }

    public bool IsStatusParameter()
    {
        return true;
    }

    public void SetValue(string aValue)
    {
        this.value = aValue;
    }
}

/// <summary>
/// ExecuteTrigger has no effect.
/// </summary>
public class TriggerParameterDummy : ICOMTriggerParameter
{
    private readonly string ParameterName;

    public event Action? OnParameterChanged;

    public TriggerParameterDummy(string aParameterName)
    {
        this.ParameterName = aParameterName;
    }

    public void ExecuteTrigger()
    {
    }

    public string GetParameterName()
    {
        return this.ParameterName;
    }

    public bool HasWriteAccess()
    {
        return true;
    }

    public bool IsStatusParameter()
    {
        return true;
    }
}
