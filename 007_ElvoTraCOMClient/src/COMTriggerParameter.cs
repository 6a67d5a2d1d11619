/*
 * Wraps one named trigger parameter: it fetches the trigger interface once and fires it on
 * request, mapping one COM failure code to a disabled-trigger exception.
 */
namespace ElvoTra.COM.Client;

using System.Diagnostics.CodeAnalysis;
using BasicUniversalCOMServerLib;

[ExcludeFromCodeCoverage]
internal class COMTriggerParameter : COMParameterBase, ICOMTriggerParameter
{
    private readonly IBUCSTrigger modifier;

    public COMTriggerParameter(string aParameterName, IWITecControlCOMClient aCOMClient)
        : base(aCOMClient, aParameterName, null)
    {
        this.modifier = this.getSubSystemDefaultInterface<IBUCSTrigger>();
    }

    public void ExecuteTrigger()
    {
        try
        {
            this.modifier.OperateTrigger();
        }
        catch (System.Runtime.InteropServices.COMException ex) when (ex.HResult == -2147467259)
        {
            throw new TriggerParameterDisabledException($"Could not trigger the parameter {this.ParameterName}. Reason: Parameter is disabled");
        }
    }

    public void Dispose()
    {
        if (this.modifier != null)
        {
            this.releaseSubSystem(this.modifier);
        }
    }
}
