/*
 * Wraps one on/off parameter of the COM server. The constructor binds either a status container or
 * a bool modifier, depending on IsStatusParameter, and GetValue reads from whichever one was
 * bound. SetValue checks write access before writing through the modifier, and Dispose releases
 * whichever interface was obtained.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ElvoTra.Base;
using BasicUniversalCOMServerLib;

namespace ElvoTra.COM.Client
{
    [ExcludeFromCodeCoverage]
    class COMBoolParameter : COMParameterBase, ICOMBoolParameter
    {
        private readonly IBUCSBool modifier;
        private readonly IBUCSStatusContainer statusContainer;

        public COMBoolParameter(string aParameterName, IWITecControlCOMClient aCOMClient, ICOMParameterPoller aParameterPoller = null) : base(aCOMClient, aParameterName, aParameterPoller)
        {
            if (IsStatusParameter)
            {
                statusContainer = getStatusContainer();
            }
            else
            {
                modifier = getSubSystemDefaultInterface<IBUCSBool>();
            }
        }

        public bool GetValue()
        {
            if(statusContainer != null)
            {
                // Update runs on every read, before the single value is fetched from the
                // container.
                statusContainer.Update();
                statusContainer.GetSingleValueAsInt(out var val);
                // Status values arrive as an int, and any nonzero value counts as true. For
                // example, 2 yields true and 0 yields false.
                return val != 0;
            }

            return modifier.GetValue();
        }

        public void SetValue(bool aValue)
        {
            throwIfNoWriteAccess();
            modifier.SetValue(aValue);
        }

        #region IDisposable
        public void Dispose()
        {
            if (modifier != null)
            {
                releaseSubSystem(modifier);
            }
            if (statusContainer != null)
            {
                releaseSubSystem(statusContainer);
            }
        }
        #endregion
    }
}
