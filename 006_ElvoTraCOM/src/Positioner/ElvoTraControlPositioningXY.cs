/*
 * Exposes four sample-positioning commands of the COM parameter tree through
 * IWITecControlPositioningXY: setting the listen mode, zeroing XY in software space, going to the
 * calibration position and resetting the coordinate system. The constructor looks up one enum
 * parameter and three trigger parameters once and records whether the lookups succeeded, which
 * IsAvailable reports. Each command locks only the parameter it touches, runs the write or trigger
 * on the thread pool and releases the lock when that work ends.
 */
using System.Threading.Tasks;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Positioner
{
    public class ElvoTraControlPositioningXY : IWITecControlPositioningXY
    {
        private readonly IWITecControlParameters parameters;
        private readonly IWITecControlParameterLocker parameterLocker;
        private bool isAvailable;
        private ICOMTriggerParameter resetSWXY;
        private ICOMEnumParameter listenMode;
        private ICOMTriggerParameter goToCalibrationPosition;
        private ICOMTriggerParameter resetCoordinateSystem;

        public ElvoTraControlPositioningXY(IWITecControlParameters aParameters, IWITecControlParameterLocker aParameterLocker)
        {
            parameters = aParameters;
            parameterLocker = aParameterLocker;
            initParameters(aParameters);
        }

        private void initParameters(IWITecControlParameters aParameters)
        {
            // The four lookups run in order, and any COMParameterNotAvailableException ends the
            // block, so isAvailable is true only when every lookup succeeded.
            try
            {
                resetSWXY = parameters.GetTriggerParameter("UserParameters|SamplePositioning|SetZeroXY");
                listenMode = parameters.GetEnumParameter("UserParameters|SamplePositioning|Listen");
                goToCalibrationPosition = parameters.GetTriggerParameter("UserParameters|SamplePositioning|CalibrationPosition");
                resetCoordinateSystem = parameters.GetTriggerParameter("UserParameters|SamplePositioning|ResetCoordinateSystem");
                isAvailable = true;
            }
            catch (COMParameterNotAvailableException)
            {
                isAvailable = false;
            }
        }

        bool IWITecControlPositioningXY.IsAvailable()
        {
            return isAvailable;
        }

        Task IWITecControlPositioningXY.SetListenModeXY(ListenPositionerXYMode mode)
        {
            return executeAsyncLocked(() =>
            {
                listenMode.SetValue((int)mode);
            }, listenMode);
        }

        Task IWITecControlPositioningXY.SetZeroXYSoftwareSpace()
        {
            return executeAsyncLocked(() => resetSWXY.ExecuteTrigger(), resetSWXY);
        }

        Task IWITecControlPositioningXY.GoToCalibrationPosition()
        {
            return executeAsyncLocked(() => goToCalibrationPosition.ExecuteTrigger(), goToCalibrationPosition);
        }

        Task IWITecControlPositioningXY.ResetCoordinateSystem()
        {
            return executeAsyncLocked(() => resetCoordinateSystem.ExecuteTrigger(), resetCoordinateSystem);
        }

        private async Task executeAsyncLocked(System.Action aAction, ICOMParameter parameter)
        {
            // The lock token is disposed only after the awaited task has finished, including when
            // the action throws, so the parameter stays locked for the whole write or trigger.
            using (parameterLocker.LockParameter(parameter))
            {
                await Task.Run(aAction);
            }
        }
    }
}
