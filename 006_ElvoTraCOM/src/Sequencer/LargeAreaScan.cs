/*
 * Drives the large scale imaging sequencer in area, stack or depth mode, following the same
 * pattern as ImageScan. Each run locks a mode-specific list and then the shared geometry and
 * resolution lock, writes the mode and settings, sets the center, and awaits the start trigger
 * inside both locks. Unlike ImageScan, area runs never touch alpha or beta and always write the
 * full XYZ center. Stack and depth runs write their settings with no UseSettings check. Every
 * result is marked to ignore warnings.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer
{
    public class LargeAreaScan : ILargeAreaScan
    {
        private readonly IActiveSequencer activeSequencer;
        private readonly IWITecControlParameters comParameters;
        private readonly IWITecControlParameterLocker parameterLocker;
        private readonly GeometryAndResolutionSetter geometryAndResolutionSetter;
        private readonly ICOMEnumParameter scanModeCOM;
        private readonly ICOMFloatParameter depthInMicronsCOM;
        private readonly ICOMIntParameter layersPerScanCOM;
        private readonly ICOMFloatParameter integrationTimeCOM; 

        public LargeAreaScan(IActiveSequencer aActiveSequencer, IWITecControlParameters aComParameters, IWITecControlParameterLocker aParameterLocker)
        {
            // Bound to the "SequencerLargeScaleImaging" node, so width, for example, resolves to
            // "UserParameters|SequencerLargeScaleImaging|Geometry|Width".
            geometryAndResolutionSetter = new GeometryAndResolutionSetter(aComParameters, aParameterLocker, "SequencerLargeScaleImaging");
            activeSequencer = aActiveSequencer;
            comParameters = aComParameters;
            parameterLocker = aParameterLocker;
            scanModeCOM = aComParameters.GetEnumParameter("UserParameters|SequencerLargeScaleImaging|ScanMethod");
            depthInMicronsCOM = aComParameters.GetFloatParameter("UserParameters|SequencerLargeScaleImaging|Geometry|Depth");
            layersPerScanCOM = aComParameters.GetIntParameter("UserParameters|SequencerLargeScaleImaging|LayersPerScan");
            // Integration time here is the SmoothScanIntegrationTime parameter, not the
            // TraceIntegrationTime used by ImageScan.
            integrationTimeCOM = aComParameters.GetFloatParameter("UserParameters|SequencerLargeScaleImaging|SmoothScanIntegrationTime");
        }

        /// <summary>
        /// Without settings, only the mode and center are written; geometry, resolution and
        /// integration time stay as they were.
        /// </summary>
        public Task<SequencerExecutionResult> RunLargeAreaScanArea(CenterPositionSettings aCenterPosition, CancellationToken ct)
        {
            return runLargeAreaScanArea(aCenterPosition, ct);
        }

        public Task<SequencerExecutionResult> RunLargeAreaScanArea(CenterPositionSettings aCenterPosition, AreaScanSettings aSettings, CancellationToken ct)
        {
            return runLargeAreaScanArea(aCenterPosition, ct, aSettings);
        }

        /// <summary>
        /// Async, so the using blocks are left only when the sequencer finishes. The locks are
        /// therefore held until then, as in ImageScan.
        /// </summary>
        private async Task<SequencerExecutionResult> runLargeAreaScanArea(CenterPositionSettings aCenterPosition, CancellationToken ct, AreaScanSettings aSettingsOrNull = null)
        {
            var parameterToLock = new List<ICOMParameter> { scanModeCOM, integrationTimeCOM};
            using (parameterLocker.LockParameters(parameterToLock))
            {
                using (geometryAndResolutionSetter.LockAllParameter())
                {
                    // Uses LargeAreaScanModes, not ImageScanModes: Area is 1 here and 0 there.
                    scanModeCOM.SetValue((int)LargeAreaScanModes.Area);
                    setAreaScanSettingsIfNotNull(aSettingsOrNull);

                    // There is no Z-by-feedback option, so CenterZ is always overwritten.
                    geometryAndResolutionSetter.SetCenterPositionXYZ(aCenterPosition);
                    return await runLargeAreaSequencer(ct);
                }
            }
        }

        public async Task<SequencerExecutionResult> RunLargeAreaScanStack(CenterPositionSettings aCenterPosition, StackScanSettings aSettings, CancellationToken ct)
        {
            // No overwrite-data parameter is resolved or locked for this sequencer.
            var parameterToLock = new List<ICOMParameter> { scanModeCOM, depthInMicronsCOM, layersPerScanCOM, integrationTimeCOM };
            using (parameterLocker.LockParameters(parameterToLock))
            {
                using (geometryAndResolutionSetter.LockAllParameter())
                {
                    scanModeCOM.SetValue((int)LargeAreaScanModes.Stack);
                    
                    // aSettings and aSettings.AreaScanSettings must be non-null, or a
                    // NullReferenceException is thrown after the mode is written but before the
                    // sequencer starts; a null GeometryAndResolutionSettings only skips geometry
                    // and resolution.
                    setGeometryAndResolutionIfNotNull(aSettings.AreaScanSettings.GeometryAndResolutionSettings);
                    // Always applied: depth, layers and integration time are overwritten even when
                    // aSettings.UseSettings is false, unlike in ImageScan.
                    setStackScanSettings(aSettings);

                    geometryAndResolutionSetter.SetCenterPositionXYZ(aCenterPosition);
                    return await runLargeAreaSequencer(ct);
                }
            }
        }

        public async Task<SequencerExecutionResult> RunLargeAreaScanDepth(CenterPositionSettings aCenterPosition, DepthScanSettings aSettings, CancellationToken ct)
        {
            var parameterToLock = new List<ICOMParameter> { scanModeCOM, depthInMicronsCOM, integrationTimeCOM };
            using (parameterLocker.LockParameters(parameterToLock))
            {
                using (geometryAndResolutionSetter.LockAllParameter())
                {
                    scanModeCOM.SetValue((int)LargeAreaScanModes.Depth);

                    // Height is not written; only width and gamma change.
                    geometryAndResolutionSetter.SetGeometry(aSettings.WidthInMicrons, aSettings.GammaInDegrees);
                    // LinesPerImage takes DepthInPixels, e.g. 300 wide by 40 deep gives
                    // PointsPerLine 300 and LinesPerImage 40.
                    geometryAndResolutionSetter.SetResolution(new ScanResolutionSettings(aSettings.ScanResolution.WidthInPixels, aSettings.ScanResolution.DepthInPixels));
                    setDepthScanSettings(aSettings);

                    geometryAndResolutionSetter.SetCenterPositionXYZ(aCenterPosition);
                    return await runLargeAreaSequencer(ct);
                }
            }
        }

        /// <summary>
        /// Null writes nothing. Otherwise integration time is always written, and geometry and
        /// resolution only if present.
        /// </summary>
        private void setAreaScanSettingsIfNotNull(AreaScanSettings aSettingsOrNull)
        {
            if (aSettingsOrNull != null)
            {
                setGeometryAndResolutionIfNotNull(aSettingsOrNull.GeometryAndResolutionSettings);
                integrationTimeCOM.SetValue(aSettingsOrNull.IntegrationTime);
            }
        }

        /// <summary>
        /// Writes geometry before resolution, and nothing when the settings are null.
        /// </summary>
        private void setGeometryAndResolutionIfNotNull(GeometryAndResolutionSettings aSettingsOrNull)
        {
            if (aSettingsOrNull != null)
            {
                geometryAndResolutionSetter.SetGeometry(aSettingsOrNull.ScanGeometry);
                geometryAndResolutionSetter.SetResolution(aSettingsOrNull.ScanResolution);    
            }
        }

        private void setStackScanSettings(StackScanSettings aSettings)
        {
            depthInMicronsCOM.SetValue(aSettings.DepthInMicrons);
            layersPerScanCOM.SetValue(aSettings.LayersPerScan);
            integrationTimeCOM.SetValue(aSettings.AreaScanSettings.IntegrationTime);
        }

        private void setDepthScanSettings(DepthScanSettings aSettings)
        {
            depthInMicronsCOM.SetValue(aSettings.DepthInMicrons);
            integrationTimeCOM.SetValue(aSettings.IntegrationTime);
        }

        private async Task<SequencerExecutionResult> runLargeAreaSequencer(CancellationToken ct)
        {
            var exeDeps = new ExecuteSequencerDependencies(activeSequencer, comParameters, parameterLocker);
            // The Start trigger lock is taken inside the caller's parameter locks and released
            // when the sequencer finishes, before those outer locks are released.
            var result = await ExecuteSequencer.RunSequencerWithLock("UserParameters|SequencerLargeScaleImaging|Start", exeDeps, ct);
            result.SetIgnoreWarning(true);
            return result;
        }
    }
}
