/*
 * Shared base for the typed COM parameter wrappers. It holds the COM client and the parameter
 * name, and it decides from the name whether the parameter is a read-only status parameter. It
 * fetches and releases server interfaces by that name on behalf of the subclasses. It also turns
 * subscriptions to OnParameterChanged into a single registration with the optional poller. That
 * registration is made for the first handler and disposed when the last handler leaves.
 */
namespace ElvoTra.COM.Client;

using System;
using System.Diagnostics.CodeAnalysis;
using BasicUniversalCOMServerLib;
using ElvoTra.Base;

[ExcludeFromCodeCoverage]
internal class COMParameterBase : ICOMParameter
{
    /// <summary>
    /// This is null when no poller was supplied, and subscribing to OnParameterChanged then throws.
    /// </summary>
    private readonly ICOMParameterPoller? parameterPoller;
    protected IWITecControlCOMClient comAccessor;
    /// <summary>
    /// Registration handle from the poller; it is non-null only while at least one handler is
    /// subscribed.
    /// </summary>
    private IDisposable? unregister;

    public COMParameterBase(IWITecControlCOMClient aCOMClient, string aParameterName, ICOMParameterPoller? aParameterPoller)
    {
        this.comAccessor = aCOMClient;
        this.ParameterName = aParameterName;
        // This must follow the name assignment, because the status check reads ParameterName.
        this.IsStatusParameter = this.isStatusContainer();
        this.parameterPoller = aParameterPoller;
    }

    protected string ParameterName { get; private set; }

    protected bool IsStatusParameter { get; private set; }

    protected bool HasWriteAccess => !this.IsStatusParameter;

    protected void throwIfNoWriteAccess()
    {
        if (this.IsStatusParameter)
        {
            throw new COMParameterHasNoWriteAccessException(this.ParameterName);
        }
    }

    protected IBUCSStatusContainer getStatusContainer()
    {
        var statusContainer = this.comAccessor.GetSubSystemDefaultInterface<IBUCSStatusContainer>(this.ParameterName);

        // Unlike getSubSystemDefaultInterface, this method turns a null result into an exception.
        if (statusContainer == null)
        {
            throw new COMParameterNotAvailableException("Parameter Not Available: " + this.ParameterName);
        }

        return statusContainer;
    }

    protected T getSubSystemDefaultInterface<T>()
    {
        try
        {
            return this.comAccessor.GetSubSystemDefaultInterface<T>(this.ParameterName);
        }
        catch (Exception ex)
        {
            // Any failure is rewrapped with the parameter name, keeping the original as the inner
            // exception. A null result is not checked and passes through unchanged.
            throw new COMParameterNotAvailableException("Parameter Not Available: " + this.ParameterName, ex);
        }
    }

    protected void releaseSubSystem(object subSystem)
    {
        this.comAccessor.ReleaseSubSystemInterface(subSystem);
    }

    private bool isStatusContainer()
    {
        // This is a case-insensitive prefix test. "StatusParameters|X" and "status" count as
        // status parameters, but "UserParameters|Status" does not.
        return this.ParameterName.StartsWithIgnoreCase("status");
    }

    #region ICOMParameter

    string ICOMParameter.GetParameterName()
    {
        return this.ParameterName;
    }

    bool ICOMParameter.IsStatusParameter()
    {
        return this.IsStatusParameter;
    }

    bool ICOMParameter.HasWriteAccess()
    {
        return this.HasWriteAccess;
    }

    private event Action? onParameterChanged;

    event Action? ICOMParameter.OnParameterChanged
    {
        add
        {
            // The poller is checked before the handler is added, so a failed subscription leaves
            // no handler behind.
            if (this.parameterPoller == null)
            {
                if (this is ICOMTriggerParameter)
                {
                    throw new COMParameterPollerNotAvailableException($"OnParameterChanged event not available for Trigger Parameter {this.ParameterName}");
                }
                else
                {
                    throw new COMParameterPollerNotAvailableException($"OnParameterChanged event not available for {this.ParameterName}\nYou have to register ICOMParameterPoller");
                }
            }

            var isFirstRegistration = this.onParameterChanged == null;
            this.onParameterChanged += value;

            if (isFirstRegistration)
            {
                // The poller receives a lambda that reads the event field on each call, so
                // handlers added later are invoked without a new registration.
                this.unregister = this.parameterPoller.RegisterOnParameterChanged(this, () => this.onParameterChanged?.Invoke());
            }
        }

        remove
        {
            this.onParameterChanged -= value;

            // Once the last handler is gone, the poller registration is disposed. Removing a
            // handler from an empty event just clears a handle that is already null.
            if (this.onParameterChanged == null)
            {
                this.unregister?.Dispose();
                this.unregister = null;
            }
        }
    }

    #endregion
}
