/*
 * Implements IWITecControlParameters on top of a COM client. Each Get*Parameter call builds a
 * fresh wrapper bound to the client and the optional poller, and ReleaseParameter disposes it.
 * Parameter discovery runs on a worker task. It lists the top-level subsystem names, then lists
 * each subsystem's entries, splits each "type:name" string and keeps only the entries whose type
 * is recognised. Write access in the descriptions follows the subsystem name, not the
 * per-parameter status-prefix rule that the wrappers use.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.COM.Client;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;

public class ElvoTraControlParameters : IWITecControlParameters
{
    private readonly IWITecControlCOMClient comClient;
    private readonly ICOMParameterPoller? parameterPoller;

    [ExcludeFromCodeCoverage]
    public ElvoTraControlParameters(IWITecControlCOMClient aElvoTraControlCOMAccessor, ICOMParameterPoller? aParameterPoller = null)
    {
        this.comClient = aElvoTraControlCOMAccessor;
        this.parameterPoller = aParameterPoller;
    }


    [ExcludeFromCodeCoverage]
    Task<List<ElvoTraControlParameterDescription>> IWITecControlParameters.GetAllParameterDescriptions(CancellationToken ct)
    {
        // Cancellation is observed when the task starts and between top-level names only. Listing
        // the entries of a single subsystem cannot be interrupted.
        return Task.Run(() => this.getAllParameterDescriptions(ct), ct);
    }

    [ExcludeFromCodeCoverage]
    ICOMIntParameter IWITecControlParameters.GetIntParameter(string aParameter)
    {
        return new COMIntParameter(aParameter, this.comClient, this.parameterPoller);
    }

    [ExcludeFromCodeCoverage]
    ICOMBoolParameter IWITecControlParameters.GetBoolParameter(string aParameter)
    {
        return new COMBoolParameter(aParameter, this.comClient, this.parameterPoller);
    }

    [ExcludeFromCodeCoverage]
    ICOMFloatParameter IWITecControlParameters.GetFloatParameter(string aParameter)
    {
        return new COMFloatParameter(aParameter, this.comClient, this.parameterPoller);
    }

    [ExcludeFromCodeCoverage]
    ICOMStringParameter IWITecControlParameters.GetStringParameter(string aParameter)
    {
        return new COMStringParameter(aParameter, this.comClient, this.parameterPoller);
    }

    [ExcludeFromCodeCoverage]
    ICOMEnumParameter IWITecControlParameters.GetEnumParameter(string aParameter)
    {
        return new COMEnumParameter(aParameter, this.comClient, this.parameterPoller);
    }

    [ExcludeFromCodeCoverage]
    ICOMTriggerParameter IWITecControlParameters.GetTriggerParameter(string aParameter)
    {
        // Trigger wrappers never receive the poller.
        return new COMTriggerParameter(aParameter, this.comClient);
    }

    [ExcludeFromCodeCoverage]
    void IWITecControlParameters.ReleaseParameter(ICOMParameter aParameter)
    {
        // Objects that do not implement IDisposable are ignored, so releasing one of them does
        // nothing.
        if (aParameter is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }

    [ExcludeFromCodeCoverage]
    private List<ElvoTraControlParameterDescription> getAllParameterDescriptions(CancellationToken ct)
    {
        // Flattens the per-subsystem lists in subsystem order. ToList forces the lazy SelectMany
        // to run inside the worker task.
        return this.getAllSubSystemNames(ct).SelectMany(x => this.getSubsystemParameterList(x)).ToList();
    }

    private List<string> getAllSubSystemNames(CancellationToken ct)
    {
        List<string> subSystems = [];
        // A null name lists the top-level subsystems.
        var list = this.comClient.GetSubSystemsList(null, 0);
        var count = list.GetNumberOfSystems();
        for (int i = 0; i < count; ++i)
        {
            ct.ThrowIfCancellationRequested();
            var name = list.GetSubSystemName(i);
            subSystems.Add(name);
        }

        return subSystems;
    }

    [ExcludeFromCodeCoverage]
    private List<ElvoTraControlParameterDescription> getSubsystemParameterList(string name)
    {
        List<ElvoTraControlParameterDescription> result = [];
        // This is an exact, case-sensitive match, so only the subsystem named "Status" yields
        // read-only entries.
        var isStatusSubsystem = name == "Status";
        var list = this.comClient.GetSubSystemsList(name, 10);
        var count = list.GetNumberOfSystems();
        for (int i = 0; i < count; ++i)
        {
            var parameterDescription = list.GetSubSystemName(i);
            var (typeString, parameterName) = this.getTypeAndName(parameterDescription);
            var type = this.stringToParameterType(typeString);
            // Entries with an unrecognised type string are skipped silently.
            if (type.HasValue)
            {
                result.Add(new ElvoTraControlParameterDescription()
                {
                    ParameterName = parameterName,
                    ParameterType = type.Value,
                    WriteAccess = !isStatusSubsystem,
                });
            }
        }

        return result;
    }

    private (string, string) getTypeAndName(string parameterDescription)
    {
        // Splits at the first colon only. For example, "float:A|B" gives ("float", "A|B") and
        // "string:A:B" gives ("string", "A:B"). A description without a colon makes the index-1
        // access throw.
        var splittedString = parameterDescription.Split(new[] { ':' }, 2);
        var type = splittedString[0];
        var name = splittedString[1];
        return (type, name);
    }


    /// <summary>
    /// Maps the six known type names case-insensitively, so "INT" and "Int" both give Int. Any
    /// other string returns null.
    /// </summary>
    private ElvoTraParameterType? stringToParameterType(string aTypeString)
    {
        if (aTypeString.EqualsIgnoreCase("int"))
        {
            return ElvoTraParameterType.Int;
        }

        if (aTypeString.EqualsIgnoreCase("bool"))
        {
            return ElvoTraParameterType.Bool;
        }

        if (aTypeString.EqualsIgnoreCase("float"))
        {
            return ElvoTraParameterType.Float;
        }

        if (aTypeString.EqualsIgnoreCase("trigger"))
        {
            return ElvoTraParameterType.Trigger;
        }

        if (aTypeString.EqualsIgnoreCase("string"))
        {
            return ElvoTraParameterType.String;
        }

        if (aTypeString.EqualsIgnoreCase("enum"))
        {
            return ElvoTraParameterType.Enum;
        }

        return null;
    }
}
