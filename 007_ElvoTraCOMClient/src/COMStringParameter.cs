/*
 * Wraps one named string parameter. It takes the status container for status-named parameters and
 * the string interface for all others, and releases whichever one it took on Dispose.
 */
namespace ElvoTra.COM.Client;

using System.Diagnostics.CodeAnalysis;
using BasicUniversalCOMServerLib;

[ExcludeFromCodeCoverage]
internal class COMStringParameter : COMParameterBase, ICOMStringParameter
{
    private readonly IBUCSString? modifier;
    private readonly IBUCSStatusContainer? statusContainer;

    public COMStringParameter(string aParameterName, IWITecControlCOMClient aCOMClient, ICOMParameterPoller? aParameterPoller = null)
        : base(aCOMClient, aParameterName, aParameterPoller)
    {
        if (this.IsStatusParameter)
        {
            this.statusContainer = this.getStatusContainer();
        }
        else
        {
            this.modifier = this.getSubSystemDefaultInterface<IBUCSString>();
        }
    }

    public string GetValue()
    {
        if (this.statusContainer != null)
        {
            // Status parameters are refreshed with Update before each read.
            this.statusContainer.Update();
            this.statusContainer.GetSingleValueAsString(out var value);
            return value;
        }

        return this.modifier!.GetValue();
    }

    public void SetValue(string aValue)
    {
        // This throws for status parameters before modifier, which is null for them, is
        // dereferenced. Strings get no range check.
        this.throwIfNoWriteAccess();
        this.modifier!.SetValue(aValue);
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
