/*
 * Wraps one named integer parameter of the COM server. The constructor takes one of two paths: it
 * fetches a status container when the name marks a status parameter, and otherwise it fetches the
 * value, min/max and has-limits interfaces. Later methods choose their path by which of these
 * fields are non-null. Reads refresh the status container before returning a value. Writes are
 * checked for write access and then for range before anything reaches the server. Dispose hands
 * the acquired value or status interface back to the client.
 */
namespace ElvoTra.COM.Client;

using System;
using System.Diagnostics.CodeAnalysis;
using BasicUniversalCOMServerLib;

[ExcludeFromCodeCoverage]
internal class COMIntParameter : COMParameterBase, ICOMIntParameter
{
    private readonly IBUCSInt? modifier;
    private readonly IBUCSIntMinMaxValues? range;
    private readonly IBUCSStatusContainer? statusContainer;
    private readonly IBUCSSingleValueHasLimits? hasLimits;

    public COMIntParameter(string aParameterName, IWITecControlCOMClient aCOMClient, ICOMParameterPoller? aParameterPoller = null)
        : base(aCOMClient, aParameterName, aParameterPoller)
    {
        if (this.IsStatusParameter)
        {
            this.statusContainer = getStatusContainer();
        }
        else
        {
            this.modifier = getSubSystemDefaultInterface<IBUCSInt>();
            this.range = getSubSystemDefaultInterface<IBUCSIntMinMaxValues>();
            this.hasLimits = getSubSystemDefaultInterface<IBUCSSingleValueHasLimits>();
        }
    }

    public int GetValue()
    {
        if (this.statusContainer != null)
        {
            // Update runs before each read, so the container's value is refreshed rather than read
            // as last stored.
            this.statusContainer.Update();
            this.statusContainer.GetSingleValueAsInt(out var value);
            return value;
        }

        return this.modifier!.GetValue();
    }

    public void SetValue(int aValue)
    {
        // The order matters: for a status parameter, modifier is null, so the access check must
        // throw before the null-forgiving call below runs.
        this.throwIfNoWriteAccess();
        this.throwIfValueOutOfRange(aValue);
        this.modifier!.SetValue(aValue);
    }

    private void throwIfValueOutOfRange(int aValue)
    {
        if (this.range != null)
        {
            var rangeMin = this.getRangeMinimum();
            var rangeMax = this.getRangeMaximum();
            // Both bounds are inclusive. With limits 0 and 100, a value of 100 passes, while 101
            // throws with a message naming the parameter and "[0 - 100]".
            if (aValue < rangeMin || aValue > rangeMax)
            {
                var allowedRange = $"[{rangeMin} - {rangeMax}]";
                throw new COMParameterOutOfRangeException($"{this.ParameterName}, value: {aValue} out of allowed range {allowedRange}");
            }
        }
    }

    private int getRangeMinimum()
    {
        var minimum = this.range!.GetMinimum();
        // A side without a limit widens to the int extreme, so that side never rejects a value.
        // For example, a minimum of 5 with HasMinimum false gives int.MinValue. This code expects
        // hasLimits to be present whenever range is.
        if (!this.hasLimits!.HasMinimum())
        {
            minimum = int.MinValue;
        }

        return minimum;
    }

    private int getRangeMaximum()
    {
        var maximum = this.range!.GetMaximum();
        if (!this.hasLimits!.HasMaximum())
        {
            maximum = int.MaxValue;
        }

        return maximum;
    }

    public (int min, int max) GetRange()
    {
        if (this.range != null)
        {
            var min = this.getRangeMinimum();
            var max = this.getRangeMaximum();
            return (min, max);
        }

        // This is returned when no range interface was obtained, as for status parameters.
        return (0, 0);
    }

    public void Dispose()
    {
        if (this.modifier != null)
        {
            this.releaseSubSystem(this.modifier);
        }

        if (this.statusContainer != null)
        {
            this.releaseSubSystem(this.statusContainer);
        }
    }
}

/// <summary>
/// COMParameterBase throws this when OnParameterChanged is subscribed while no poller was supplied.
/// </summary>
internal class COMParameterPollerNotAvailableException(string message) : Exception(message);

/// <summary>
/// SetValue throws this before any value is sent to the server.
/// </summary>
public class COMParameterOutOfRangeException(string message) : Exception(message);
