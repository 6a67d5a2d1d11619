/*
 * Decides where the component models come from. If ElvoTraControl is not running, it uses
 * simulated dummies when a developer flag allows it, or returns null. If it is running, it
 * connects through a Connector and builds live COM-backed models. Base components must succeed, or
 * the whole connection is dropped. Each optional component that lacks its COM parameters simply
 * becomes null. The class owns the connector and keeps the dummies VM so a dummy control panel can
 * be shown later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElvoTra.Base;
using ElvoTra.COM;
using ElvoTra.COM.Client;
using ElvoTra.COM.DummyView;
using ElvoTra.COM.MCA.Laser;
using ElvoTra.COM.MCA.MicroscopeState;
using ElvoTra.COM.Positioner;
using ElvoTra.COM.ScanTable;
using ElvoTra.COM.Sequencer;
using ElvoTra.COM.Sequencer.Autofocus;
using ElvoTra.COM.Sequencer.SingleSpectrum;

namespace ElvoTra.ParticleScout.ElvoTraControl
{
    /// <summary>
    /// Builds the component models from a live ElvoTraControl connection, or from simulated
    /// dummies, and owns the connector.
    /// </summary>
    public class ModelsCreator : IDisposable 
    {
        private Connector elvotraControlConnector;
        private ElvoTraControlDummiesVM dummiesVM;
        
        /// <summary>
        /// Returns null in three cases: no ElvoTraControl and no dummies, a failed or cancelled
        /// connection, or base components that cannot be created. A non-null result always holds
        /// the four base components.
        /// </summary>
        public ElvoTraControlModels GetElvoTraControlInterfaces()
        {
            // With ElvoTraControl absent, dummies are used only when the developer flag allows
            // it; otherwise the caller gets null and runs without hardware.
            if (!COM.Connector.IsElvoTraControlRunning())
            {
                if (DeveloperFlags.ParticleScout.UseDummiesIfElvoTraControlNotAvailable)
                {
                    (var dummyModels, dummiesVM) = createElvoTraControlDummyModels(DeveloperFlags.ParticleScout.UseHardwareDummyDelay);
                    return dummyModels;
                }

                Logger.LogWithCall("ElvoTraControl is not available");
                return null;
            }
            
            Logger.LogWithCall("ElvoTraControl is running, try to connect");
            // Calling this again replaces the previous connection, and that connection is disposed
            // first so its COM client is released.
            if (elvotraControlConnector != null)
                elvotraControlConnector.Dispose();
            elvotraControlConnector = new Connector(Logger.Instance);

            var interfaces = elvotraControlConnector.ConnectWithProgress();
            if (interfaces == null)
                return null;

            ElvoTraControlModels models;

            try
            {
                ElvoTraControlAvailableComponents components = new ElvoTraControlAvailableComponents(interfaces.Parameters);

                // Any exception here comes from a base component. Optional components catch their
                // own missing-parameter errors inside createOrReturnNullIfException.
                models = createElvoTraControlModels(interfaces);

                Logger.LogWithCall("ElvoTraControl connection established. Components availability: " + models.GetAvailableComponentsString());
            }
            catch (Exception e)
            {
                DialogHelper.ShowWarning("ElvoTraControl is available, but unable to get required base components.\n\nStarting without using ElvoTraControl\n\nError: " + e.Message , "ElvoTra Warning");
                
                // Drops the connection that was just opened, because models without base
                // components are unusable. Clearing the field keeps Dispose from running twice on
                // it.
                elvotraControlConnector.Dispose();
                elvotraControlConnector = null;
                return null;
            }
            
            return models;
        }

        public bool HasDummies()
        {
            // True only after the dummy path of GetElvoTraControlInterfaces has run.
            return dummiesVM != null;
        }

        public Control GetDummiesView()
        {
            // Builds a new view on every call. If dummies were never created, the DataContext is
            // null.
            return new ElvoTraControlDummiesView()
            {
                DataContext = dummiesVM
            };
        }

        /// <summary>
        /// Builds one dummy for each component, with optional simulated hardware delay, and returns
        /// a VM that holds views of the dummies for manual control.
        /// </summary>
        private static (ElvoTraControlModels, ElvoTraControlDummiesVM) createElvoTraControlDummyModels(bool aSimulateDelay)
        {
            var singleSpectrumDummy = new SingleSpectrumSequencerDummy2();

            var samplePositionerDummyVM = new SamplePositionerDummy(aSimulateDelay);
            var spectralAutoFocusDummyVM = new SpectralAutofocusDummy(aSimulateDelay);
            // Uses the developer flag directly instead of aSimulateDelay; the two come from the
            // same flag in GetElvoTraControlInterfaces.
            var scanTableDummyVM = new ElvoTraControlScanTableDummyVM(null, null, DeveloperFlags.ParticleScout.UseHardwareDummyDelay);
            var scanTableDummy = new ScanTableDummy(scanTableDummyVM);
            var laserControlDummyVM = new LaserControlDummy();
            var zStepperDummyVM = new ZStepperDummy(aSimulateDelay);

            var activeSequencerDummyVM = new ActiveSequencerDummyVM();

            var microscopeStateDummyVM = new MicroscopeStateControlDummy(aSimulateDelay);

            var manualTrueSurfaceVM = new ManualTrueSurfaceDummy(aSimulateDelay);
            
            ElvoTraControlDummiesVM dummiesVM = new ElvoTraControlDummiesVM();
            var enableDisableVM = new DummyEnableDisableSequencerVM();

            // Only these seven dummies get a panel entry. The single-spectrum and microscope-state
            // dummies have no view here.
            dummiesVM.AddDummy("Sample Positioner", new SamplePositionerDummyView() { DataContext = samplePositionerDummyVM });
            dummiesVM.AddDummy("ZStepper", new ZStepperDummyView() { DataContext = zStepperDummyVM });
            dummiesVM.AddDummy("Spectral Autofocus", new SpectralAutofocusDummyView() { DataContext = spectralAutoFocusDummyVM });
            dummiesVM.AddDummy("Scan Table", new ScanTableDummyView() { DataContext = scanTableDummyVM });
            dummiesVM.AddDummy("Laser", new LaserControlDummyView() { DataContext = laserControlDummyVM });
            dummiesVM.AddDummy("Active Sequencer", new ActiveSequencerDummyView() { DataContext = activeSequencerDummyVM });
            dummiesVM.AddDummy("Manual TrueSurface", new ManualTrueSurfaceDummyView() { DataContext = manualTrueSurfaceVM });

            // Null is passed for the enable/disable sequencer, so consumers of
            // EnableDisableSequencer must allow null in dummy mode.
            var models = new ElvoTraControlModels(microscopeStateDummyVM, null, activeSequencerDummyVM, laserControlDummyVM, samplePositionerDummyVM, zStepperDummyVM, scanTableDummy, spectralAutoFocusDummyVM, singleSpectrumDummy, manualTrueSurfaceVM);
            return (models, dummiesVM);
        }

        private static ElvoTraControlModels createElvoTraControlModels(ElvoTraControlInterfaces elvotraControlInterfaces)
        {
            var parameters = elvotraControlInterfaces.Parameters;
            var parameterLocker = elvotraControlInterfaces.ParameterLocker;
            var adminActions = elvotraControlInterfaces.AdminActions;

            // Created once and given to the autofocus and single-spectrum components, so all of
            // them share one active-sequencer instance.
            var activeSequencer = new ActiveSequencer(parameters, parameterLocker);
            
            // The first four components are built directly, so any failure propagates to the
            // caller's catch. The last six go through createOrReturnNullIfException and become
            // null when ElvoTraControl lacks their parameters.
            return new ElvoTraControlModels(
                new MicroscopeStateControl(parameters, parameterLocker),
                new EnableDisableSequencer(adminActions),
                activeSequencer,
                new LaserControl(parameters, parameterLocker),

                createOrReturnNullIfException(() => new SamplePositioner(parameters, parameterLocker)),
                createOrReturnNullIfException(() => new ZStepper(parameters, parameterLocker)),
                createOrReturnNullIfException(() => new ElvoTraControlScanTable(parameters, parameterLocker)),
                createOrReturnNullIfException(() => new SpectralAutofocus(parameters, parameterLocker, activeSequencer)),
                createOrReturnNullIfException(() => new SingleSpectrumSequencer(parameters, parameterLocker, activeSequencer)),
                createOrReturnNullIfException(() => new ElvoTraControlManualTrueSurface(parameters, parameterLocker))
            );
        }

        /// <summary>
        /// Only COMParameterNotAvailableException is turned into a logged warning and null. Any
        /// other exception still propagates and aborts model creation.
        /// </summary>
        private static T createOrReturnNullIfException<T>(Func<T> aAction) where T : class
        {
            try
            {
                return aAction();
            }
            catch (COMParameterNotAvailableException e)
            {
                Base.Logger.Log(e.ToString(), LogLevel.Warning);
                return null;
            }
        }

        public void Dispose()
        {
            // Releases the connector's COM client. Dummies need no cleanup here.
            elvotraControlConnector?.Dispose();
        }
    }
}
