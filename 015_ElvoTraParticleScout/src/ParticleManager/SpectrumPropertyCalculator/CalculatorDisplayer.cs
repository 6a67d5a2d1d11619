/*
 * Entry points for the calculator dialog. One reports whether any particle has a spectrum; the
 * other builds a calculator, binds the view to the static VM, and runs the full calculation only
 * when the dialog is confirmed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager.SpectrumPropertyCalculator
{
    static class CalculatorDisplayer
    {
        #region Methoden

        internal static bool CanCalculateSpectrumProperties(List<Particle> aParticles)
        {
            // Tests the same condition the Calculator constructor enforces, which throws when no
            // particle has a spectrum.
            return aParticles.Where(x => x.HasSpectrum).Any();
        }

        internal static void ShowSpectrumPropertyCalculator(List<Particle> aParticles)
        {
            var view = new CalculatorView();
            // Constructed before the dialog opens, so the VM is already set up and the first
            // preview is drawn when the view binds.
            var calc = new Calculator(aParticles);

            view.DataContext = Calculator.VM;
            if (DialogHelper.ShowDialog(view, "Spectrum Properties Calculator", ElvoTraDialogResults.OKCancel, 800, 800).IsYesOrOK())
            {
                calc.CalculateAllShowProgress();
            }
        }

        #endregion

    }
}
