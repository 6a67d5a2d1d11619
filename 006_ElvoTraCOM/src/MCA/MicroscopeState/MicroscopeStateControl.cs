/*
 * Switches the microscope beam path between a Raman and a Video state by firing trigger
 * parameters, and reads the current state back from a string parameter. Lock claims both triggers
 * through the shared parameter locker and keeps the returned token; Unlock disposes that token.
 * All parameters are fetched in the constructor, and Lock, the setters and GetState rely on them.
 */
namespace ElvoTra.COM.MCA.MicroscopeState
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ElvoTra.Base;
    using ElvoTra.COM.Client;

    public class MicroscopeStateControl : IMicroscopeStateControl
    {
        private readonly IWITecControlParameters comParameters;
        private readonly IWITecControlParameterLocker parameterLocker;
        private IDisposable token;
        private ICOMTriggerParameter setStateRaman;
        private ICOMTriggerParameter setStateVideo;
        private ICOMStringParameter getState;

        public MicroscopeStateControl(IWITecControlParameters aComParameters, IWITecControlParameterLocker aParameterLocker)
        {
            comParameters = aComParameters;
            parameterLocker = aParameterLocker;
            initializeParameters();
        }

        bool IMicroscopeStateControl.Lock()
        {
            try
            {
                // A ParameterLockerException from the locker becomes a false result; any other
                // exception propagates.
                lockParameters();
            }
            catch (ParameterLockerException)
            {
                return false;
            }

            return true;
        }

        void IMicroscopeStateControl.Unlock()
        {
            token?.Dispose();
        }

        async Task IMicroscopeStateControl.SetRamanState()
        {
            Logger.LogInvoke();
            setStateRaman.ExecuteTrigger();
            // The task completes a fixed 100 ms after the trigger, without reading the state back.
            await Task.Delay(100);
            Logger.LogFinished();
        }

        async Task IMicroscopeStateControl.SetVideoState()
        {
            Logger.LogInvoke();
            setStateVideo.ExecuteTrigger();
            await Task.Delay(100);
            Logger.LogFinished();
        }

        MicroscopeState IMicroscopeStateControl.GetState()
        {
            var value = getState.GetValue();

            // The comparisons are exact and case-sensitive; any other string, including null, maps
            // to MicroscopeState.Other.
            if (value == "Raman")
            {
                return MicroscopeState.Raman;
            }

            if (value == "Video")
            {
                return MicroscopeState.Video;
            }

            return MicroscopeState.Other;
        }

        private void initializeParameters()
        {
            setStateRaman = comParameters.GetTriggerParameter("MultiComm|MicroscopeControl|BeamPath|SetStateRaman");
            setStateVideo = comParameters.GetTriggerParameter("MultiComm|MicroscopeControl|BeamPath|SetStateVideo");
            getState = comParameters.GetStringParameter("MultiComm|MicroscopeControl|BeamPath|State");
        }

        private void lockParameters()
        {
            // Only the two triggers are locked; the state string is read without a lock.
            var parameterList = new List<ICOMParameter>();
            parameterList.Add(setStateRaman);
            parameterList.Add(setStateVideo);
            token = parameterLocker.LockParameters(parameterList);
        }
    }
}
