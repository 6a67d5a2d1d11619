/*
 * Owns the ParticleScout main window and one view per work area, and binds each view to a view
 * model supplied by the caller. NavigateTo maps a NavigationTarget to its view and places that
 * view in the main content area. It then updates the view models' IsVisible flags and notifies the
 * particle-manager and find-particles integrators when their view is not the one shown. The
 * measurement view is bound later, through SetMeasurementVM.
 */
using System;
using ElvoTra.Base;
using ElvoTra.ParticleScout.FindParticles;
using ElvoTra.ParticleScout.Measurement;
using ElvoTra.ParticleScout.ParticleManager;
using ElvoTra.ParticleScout.Report;
using ElvoTra.ParticleScout.TrueMatch;

namespace ElvoTra.ParticleScout
{
    class MainViewManager
    {
        public ParticleScoutMainVM MainVM { get; } = new ParticleScoutMainVM();

        public MainView MainView { get; } = new MainView();

        readonly FindParticlesView findParticlesView = new FindParticlesView();
        readonly ParticleManagerView particleManagerView = new ParticleManagerView();
        /// <summary>
        /// No DataContext is set in the constructor; SetMeasurementVM supplies it.
        /// </summary>
        readonly MeasurementView measurementView = new MeasurementView();
        readonly TrueMatchView trueMatchView = new TrueMatchView();
        readonly ReportView reportView = new ReportView();

        readonly ParticleManagerIntegrator particleManager;
        readonly FindParticlesIntegrator findParticlesIntegrator;

        /// <summary>
        /// Null before the first navigation and after navigating to NavigationTarget.Nothing.
        /// </summary>
        object currentView;

        public MainViewManager(ParticleManagerIntegrator aParticleManager, FindParticlesIntegrator aFindParticlesIntegrator, TrueMatchModel aTrueMatchModel, ReportIntegrator aReportIntegrator)
        {
            particleManager = aParticleManager;
            findParticlesIntegrator = aFindParticlesIntegrator;

            particleManagerView.DataContext = particleManager.VM;
            findParticlesView.DataContext = findParticlesIntegrator.VM;
            trueMatchView.DataContext = aTrueMatchModel.VM;
            reportView.DataContext = aReportIntegrator.VM; 

            MainView.DataContext = MainVM;
            // Gives the view model a back-reference to its own window.
            MainVM.MainView = MainView;
        }

        void setCurrentView(object aView)
        {
            currentView = aView;

            var currViewName = "<null>";
            if (currentView != null)
                currViewName = currentView.GetType().Name;

            Logger.Log("ParticleScout CurrentView = " + currViewName, LogLevel.Debug);

            MainView.MainContentControl.Content = currentView;

            // Visibility flags are updated after the new content is assigned, and the NavigateAway
            // calls follow. Each integrator is told on every navigation whose target is not its
            // view, even if that view was not shown before, so NavigateAway must tolerate repeated
            // calls.
            updateVMIsVisible();

            if (currentView != particleManagerView)
                particleManager.NavigateAway();

            if (currentView != findParticlesView)
                findParticlesIntegrator.NavigateAway();
        }

        private void updateVMIsVisible()
        {
            MainVM.TrueMatchVM.IsVisible = currentView == trueMatchView;
            MainVM.ParticleManagerActionsVM.IsVisible = currentView == particleManagerView;

            // The measurement view model can still be absent, so it is skipped until it exists.
            if (MainVM.MeasurementVMOrNull != null)
                MainVM.MeasurementVMOrNull.IsVisible = currentView == measurementView;
        }

        internal void SetMeasurementVM(MeasurementVM aMeasurementVM)
        {
            measurementView.DataContext = aMeasurementVM;
        }

        internal bool IsNavigated(NavigationTarget aTarget)
        {
            var target = navigationTargetToView(aTarget);
            // Uses a reference comparison. Before any navigation, currentView is null, so
            // IsNavigated(Nothing) returns true.
            return currentView == target;
        }

        internal void NavigateTo(NavigationTarget aTarget)
        {
            var target = navigationTargetToView(aTarget);
            setCurrentView(target);
        }

        private object navigationTargetToView(NavigationTarget aTarget)
        {
            switch (aTarget)
            {
                case NavigationTarget.Nothing:
                    return null;
                case NavigationTarget.FindParticles:
                    return findParticlesView;
                case NavigationTarget.ParticleManager:
                    return particleManagerView;
                case NavigationTarget.Measurement:
                    return measurementView;
                case NavigationTarget.TrueMatch:
                    return trueMatchView;
                case NavigationTarget.Report:
                    return reportView;
                default:
                    // Any enum value not listed above throws, both here and in IsNavigated and
                    // NavigateTo.
                    throw new Exception("Not Implemented");
            }
        }
    }
}
