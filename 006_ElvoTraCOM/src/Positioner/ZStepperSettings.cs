/*
 * Exposes the Z stepper travel settings through control parameters. Getters read values directly,
 * while every change goes through executeAsyncLockedLocked. That method refuses to act while any
 * sequencer is active, locks the affected parameter, and runs the write or trigger on the thread
 * pool. The lock is held until that work finishes, and SetParamterNotPossibleException reports the
 * sequencer case.
 */
using System;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Positioner
{
    public class ElvoTraControlZStepperSettings : IZStepperSettings
    {
        private readonly IWITecControlParameters parameters;
        private readonly IWITecControlParameterLocker parameterLocker;
        private readonly ICOMBoolParameter isAnySequencerActive;
        
        private readonly ICOMFloatParameter extendedZStepperTravelRange;
        private readonly ICOMFloatParameter maximumZStepperTravel;
        private readonly ICOMTriggerParameter defaultZStepperTravel;
        private readonly ICOMTriggerParameter extendedZStepperTravel;
        private readonly ICOMTriggerParameter resetSWZCounter;

        public ElvoTraControlZStepperSettings(IWITecControlParameters aParameters, IWITecControlParameterLocker aParameterLocker)
        {
            parameters = aParameters;
            parameterLocker = aParameterLocker;
            
            extendedZStepperTravelRange = parameters.GetFloatParameter("UserParameters|HardwareConstraints|ExtendedZStepperTravel");
            maximumZStepperTravel = parameters.GetFloatParameter("UserParameters|HardwareConstraints|MaximumZStepperTravel");
            defaultZStepperTravel = parameters.GetTriggerParameter("UserParameters|HardwareConstraints|SetDefaultZStepperTravel");
            extendedZStepperTravel = parameters.GetTriggerParameter("UserParameters|HardwareConstraints|SetExtendedZStepperTravel");
            resetSWZCounter = parameters.GetTriggerParameter("UserParameters|ScanTable|ResetSWZCounter");
            isAnySequencerActive = parameters.GetBoolParameter("Status|Software|Sequencers|IsASequencerActive");
        }

        DoubleRange IZStepperSettings.GetExtendedZStepperTravelLimits()
        {
            // The tuple's first and second items become the DoubleRange bounds in that order.
            var range = extendedZStepperTravelRange.GetRange();

            return new DoubleRange(range.Item1, range.Item2);
        }

        double IZStepperSettings.GetExtendedZStepperTravelRange()
        {
            return extendedZStepperTravelRange.GetValue();
        }
        
        Task IZStepperSettings.SetExtendedZStepperTravelRange(double microns)
        {
            // The value is narrowed to float for the parameter, so the stored value can differ
            // slightly from the double passed in.
            return executeAsyncLockedLocked(delegate { extendedZStepperTravelRange.SetValue((float) microns); }, extendedZStepperTravelRange);
        }
        
        double IZStepperSettings.GetMaximumZStepperTravelRange()
        {
            return maximumZStepperTravel.GetValue();
        }

        Task IZStepperSettings.UseDefaultZStepperTravelRange()
        {
            return executeAsyncLockedLocked(delegate { defaultZStepperTravel.ExecuteTrigger(); }, defaultZStepperTravel);
        }

        Task IZStepperSettings.UseExtendedZStepperTravelRange()
        {
            return executeAsyncLockedLocked(delegate { extendedZStepperTravel.ExecuteTrigger(); }, extendedZStepperTravel);
        }

        Task IZStepperSettings.ResetSWZCounter()
        {
            return executeAsyncLockedLocked(delegate { resetSWZCounter.ExecuteTrigger(); }, resetSWZCounter);
        }

        private async Task executeAsyncLockedLocked(Action aAction, ICOMParameter parameter)
        {
            // Because the method is async, this exception and any lock failure are stored in the
            // returned task and surface when the caller awaits it, not at the call itself.
            if (isAnySequencerActive.GetValue())
            {
                throw new SetParamterNotPossibleException("Can not execute this command as a Sequencer is active.");
            }

            // Disposing the token after the await releases the lock only once the action has
            // completed or thrown.
            using (parameterLocker.LockParameter(parameter))
            {
                // Task.Run moves the parameter call off the caller's thread, and its exceptions
                // rethrow here inside the lock scope.
                await Task.Run(aAction);
            }
        }
    }

    /// <summary>
    /// Signals that a travel setting cannot be changed, with the reason as its message.
    /// </summary>
    public class SetParamterNotPossibleException : Exception
    {
        public SetParamterNotPossibleException(string message) : base(message)
        {
        }
    }
}
