/*
 * Drives the image scan sequencer in area, stack or depth mode by writing its user parameters and
 * then firing its start trigger. Each public run locks a mode-specific parameter list and then the
 * shared geometry and resolution lock. It writes the scan mode and settings and awaits the
 * sequencer inside both using blocks, so the locks are held until the run ends. The start trigger
 * itself is locked inside ExecuteSequencer, and every returned result is marked to ignore
 * warnings.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer
{
    public class ImageScan : IImageScan
    {
        private readonly IActiveSequencer activeSequencer;
        private readonly IWITecControlParameters comParameters;
        private readonly IWITecControlParameterLocker parameterLocker;
        private readonly GeometryAndResolutionSetter geometryAndResolutionSetter;
        private readonly ICOMEnumParameter scanModeCOM; 
        private readonly ICOMFloatParameter depthInMicronsCOM; 
        private readonly ICOMIntParameter layersPerScanCOM; 
        private readonly ICOMFloatParameter integrationTimeCOM;
        private readonly ICOMBoolParameter overwriteDataCOM;
        private readonly ICOMFloatParameter alphaCOM;
        private readonly ICOMFloatParameter betaCOM;

        public ImageScan(IActiveSequencer aActiveSequencer, IWITecControlParameters aComParameters, IWITecControlParameterLocker aParameterLocker)
        {
            // The geometry helper is bound to the same "SequencerScanImage" node as the parameters
            // resolved directly below.
            geometryAndResolutionSetter = new GeometryAndResolutionSetter(aComParameters, aParameterLocker, "SequencerScanImage");
            activeSequencer = aActiveSequencer;
            comParameters = aComParameters;
            parameterLocker = aParameterLocker;
            scanModeCOM = aComParameters.GetEnumParameter("UserParameters|SequencerScanImage|ConsecutiveMode");
            depthInMicronsCOM = aComParameters.GetFloatParameter("UserParameters|SequencerScanImage|Geometry|Depth");
            layersPerScanCOM = aComParameters.GetIntParameter("UserParameters|SequencerScanImage|LayersPerScan");
            integrationTimeCOM = aComParameters.GetFloatParameter("UserParameters|SequencerScanImage|TraceIntegrationTime");
            overwriteDataCOM = aComParameters.GetBoolParameter("UserParameters|SequencerScanImage|OverwriteData");
            alphaCOM = aComParameters.GetFloatParameter("UserParameters|SequencerScanImage|Geometry|Alpha");
            betaCOM = aComParameters.GetFloatParameter("UserParameters|SequencerScanImage|Geometry|Beta");
        }

        /// <summary>
        /// Without settings, only the mode, alpha, beta and center are written; geometry,
        /// resolution and integration time keep whatever values the sequencer already has.
        /// </summary>
        public Task<SequencerExecutionResult> RunImageScanArea(CenterPositionSettings aCenterPosition, bool aIsZByFeedback, CancellationToken ct)
        {
            return runImageScanArea(aCenterPosition, aIsZByFeedback, ct);
        }

        public Task<SequencerExecutionResult> RunImageScanArea(CenterPositionSettings aCenterPosition, AreaScanSettings aSettings, bool aIsZByFeedback, CancellationToken ct)
        {
            return runImageScanArea(aCenterPosition, aIsZByFeedback, ct, aSettings);
        }

        private async Task<SequencerExecutionResult> runImageScanArea(CenterPositionSettings aCenterPosition, bool aIsZByFeedback, CancellationToken ct, AreaScanSettings aSettingsOrNull = null)
        {
            // Alpha and beta are in this list because the area run zeroes them; depth, layers and
            // overwrite-data are not locked, since this path never writes them.
            var parameterToLock = new List<ICOMParameter> { scanModeCOM, integrationTimeCOM, alphaCOM, betaCOM };
            using (parameterLocker.LockParameters(parameterToLock))
            {
                using (geometryAndResolutionSetter.LockAllParameter())
                {
                    // Uses ImageScanModes, not LargeAreaScanModes; the two tables give different
                    // numbers for the same mode, e.g. Stack is 4 here and 3 there.
                    scanModeCOM.SetValue((int)ImageScanModes.Area);
                    setGeometryAlphaAndBetaToZero();
                    setAreaScanSettingsIfNotNull(aSettingsOrNull);
                    setImageScanAreaCenterPosition(aCenterPosition, aIsZByFeedback);
                    return await runImageScanSequencer(ct);
                }
            }
        }

        /// <summary>
        /// Any exception from either write is caught and discarded, so the area scan goes on; if
        /// setting alpha throws, beta is not written either.
        /// </summary>
        private void setGeometryAlphaAndBetaToZero()
        {
            try
            {
                alphaCOM.SetValue(0.0);
                betaCOM.SetValue(0.0);
            }
            catch (Exception)
            {
            }
        }

        private void setImageScanAreaCenterPosition(CenterPositionSettings aCenterPosition, bool aIsZByFeedback)
        {
            // With Z by feedback, CenterZ is not written and keeps its earlier value.
            if (aIsZByFeedback)
            {
                geometryAndResolutionSetter.SetCenterPositionXY(aCenterPosition.X, aCenterPosition.Y);
            }
            else
            {
                geometryAndResolutionSetter.SetCenterPositionXYZ(aCenterPosition);
            }
        }

        public async Task<SequencerExecutionResult> RunImageScanStack(CenterPositionSettings aCenterPosition, StackScanSettings aSettings, CancellationToken ct)
        {
            // Overwrite-data is locked because stack mode writes it; alpha and beta are neither
            // locked nor reset here, unlike in the area run.
            var parameterToLock = new List<ICOMParameter> { scanModeCOM, depthInMicronsCOM, layersPerScanCOM, integrationTimeCOM, overwriteDataCOM };
            using (parameterLocker.LockParameters(parameterToLock))
            {
                using (geometryAndResolutionSetter.LockAllParameter())
                {
                    scanModeCOM.SetValue((int)ImageScanModes.Stack);
                    overwriteDataCOM.SetValue(false); // We want to follow the use preferences

                    // aSettings and aSettings.AreaScanSettings must be non-null or a
                    // NullReferenceException is thrown after the mode has been written; a null
                    // GeometryAndResolutionSettings only skips geometry and resolution.
                    setGeometryAndResolutionIfNotNull(aSettings.AreaScanSettings.GeometryAndResolutionSettings);
                    setStackScanSettingsIfNeeded(aSettings);

                    // The center, including Z, is written after the settings; stack runs have no
                    // Z-by-feedback option.
                    geometryAndResolutionSetter.SetCenterPositionXYZ(aCenterPosition);
                    return await runImageScanSequencer(ct);
                }
            }
        }

        public async Task<SequencerExecutionResult> RunImageScanDepth(CenterPositionSettings aCenterPosition, DepthScanSettings aSettings, CancellationToken ct)
        {
            var parameterToLock = new List<ICOMParameter> { scanModeCOM, depthInMicronsCOM, integrationTimeCOM };
            using (parameterLocker.LockParameters(parameterToLock))
            {
                using (geometryAndResolutionSetter.LockAllParameter())
                {
                    scanModeCOM.SetValue((int)ImageScanModes.Depth);

                    // Height is not written in depth mode; only width and gamma change.
                    geometryAndResolutionSetter.SetGeometry(aSettings.WidthInMicrons, aSettings.GammaInDegrees);
                    // The vertical pixel count is taken from DepthInPixels: for 200 wide by 50
                    // deep, PointsPerLine becomes 200 and LinesPerImage becomes 50.
                    geometryAndResolutionSetter.SetResolution(new ScanResolutionSettings(aSettings.ScanResolution.WidthInPixels, aSettings.ScanResolution.DepthInPixels));
                    setDepthScanSettingsIfNeeded(aSettings);

                    geometryAndResolutionSetter.SetCenterPositionXYZ(aCenterPosition);
                    return await runImageScanSequencer(ct);
                }
            }
        }

        /// <summary>
        /// Null settings write nothing. Otherwise geometry and resolution are written if present,
        /// and integration time is always written.
        /// </summary>
        private void setAreaScanSettingsIfNotNull(AreaScanSettings aSettings)
        {
            if (aSettings != null)
            {
                setGeometryAndResolutionIfNotNull(aSettings.GeometryAndResolutionSettings);
                integrationTimeCOM.SetValue(aSettings.IntegrationTime);
            }
        }

        private void setGeometryAndResolutionIfNotNull(GeometryAndResolutionSettings aSettingsOrNull)
        {
            if (aSettingsOrNull != null)
            {
                geometryAndResolutionSetter.SetGeometry(aSettingsOrNull.ScanGeometry);
                geometryAndResolutionSetter.SetResolution(aSettingsOrNull.ScanResolution);
            }
        }

        /// <summary>
        /// With UseSettings false, depth, layers and integration time keep their current values,
        /// but the caller still writes the mode, geometry, resolution and center.
        /// </summary>
        private void setStackScanSettingsIfNeeded(StackScanSettings aSettings)
        {
            if (aSettings.UseSettings == false)
            {
                return;
            }

            depthInMicronsCOM.SetValue(aSettings.DepthInMicrons);
            layersPerScanCOM.SetValue(aSettings.LayersPerScan);
            integrationTimeCOM.SetValue(aSettings.AreaScanSettings.IntegrationTime);
        }

        /// <summary>
        /// Same gate as in the stack case: with UseSettings false, depth and integration time are
        /// left as they are.
        /// </summary>
        private void setDepthScanSettingsIfNeeded(DepthScanSettings aSettings)
        {   
            if (aSettings.UseSettings == false)
            {
                return;
            }

            depthInMicronsCOM.SetValue(aSettings.DepthInMicrons);
            integrationTimeCOM.SetValue(aSettings.IntegrationTime);
        }

        private async Task<SequencerExecutionResult> runImageScanSequencer(CancellationToken ct)
        {
            var exeDeps = new ExecuteSequencerDependencies(activeSequencer, comParameters, parameterLocker);
            // A new dependencies object is built for each run; the start trigger is resolved and
            // locked inside RunSequencerWithLock, nested within the locks the caller already
            // holds.
            var result = await ExecuteSequencer.RunSequencerWithLock("UserParameters|SequencerScanImage|Start", exeDeps, ct);
            result.SetIgnoreWarning(true);
            return result;
        }
    }
}
