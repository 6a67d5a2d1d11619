/*
 * Works out which particles still need a spectrum and asks the user where a new measurement run
 * should begin. GetFirstMeasurementIndexFromUser returns how many existing results to keep: 0 to
 * start over, the measured count to continue, the selected index for a preview restart, or null on
 * cancel. The caller trims its results to that count, then passes the list to
 * GetParticlesWithoutResults to get the particles left to measure.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Measurement
{
    static class MeasurementHelper
    {
        public static List<Particle> GetParticlesWithoutResults(List<Particle> aParticles,
            List<ParticleAndResult> aResults)
        {
            // With no results there is nothing to remove, so the list is returned as a new copy.
            if (aResults.Count == 0)
            {
                return aParticles.ToList();
            }

            var particlesOfResults = aResults.Select((x) => x.Particle).ToList();

            // Except compares particles by their default equality and yields distinct elements, so
            // duplicates in aParticles are also dropped.
            return aParticles.Except(particlesOfResults).ToList();
        }

        public static int? GetFirstMeasurementIndexFromUser(int aSelectedIndex, int aMeasuredCount, int aTotalCount)
        {
            if (aMeasuredCount == 0)
            {
                // Nothing measured yet, so the run starts at the first particle without asking the
                // user.
                return 0;
            }

            ElvoTraDialogResult selectStart = new ElvoTraDialogResult("Start New");
            ElvoTraDialogResult selectContinue = new ElvoTraDialogResult("Continue at " + (aMeasuredCount + 1));
            ElvoTraDialogResult selectPreview = new ElvoTraDialogResult("Continue at " + (aSelectedIndex + 1) + " (Preview)");
            List<ElvoTraDialogResult> buttons = new List<ElvoTraDialogResult>() { selectStart };

            // The preview button is hidden for the first index and for the last measured one. For
            // example, with 5 measured and index 2 selected, it offers "Continue at 3 (Preview)".
            bool showPreviewButton = aSelectedIndex != 0 && aSelectedIndex != aMeasuredCount - 1;
            // Continue is only offered while some particles are still unmeasured.
            bool showContinueButton = aMeasuredCount < aTotalCount;

            if (showContinueButton)
            {
                buttons.Add(selectContinue);
            }

            if (showPreviewButton)
            {
                buttons.Add(selectPreview);
            }

            bool showFriendlyMessage = (showPreviewButton || showContinueButton);

            string message = "Start measurement and overwrite all spectra?";
            if (showFriendlyMessage)
            {
                message = "Please select if you would like to continue or to start from the beginning.";
            }

            buttons.Add(ElvoTraDialogResult.Cancel);
            ElvoTraDialogResults dialogResults = new ElvoTraDialogResults(buttons.ToArray()) { PreSelectedResult = selectStart };

            var dialogResult = DialogHelper.ShowMessageBox(
                "You have already measured " + aMeasuredCount + " Particles.\n"
                    + message, "Start Measurement", dialogResults, ElvoTraDialogIcon.Question);

            if (dialogResult == selectStart)
            {
                return 0;
            }

            if (dialogResult == selectContinue)
            {
                return aMeasuredCount;
            }

            if (dialogResult == selectPreview)
            {
                return aSelectedIndex;
            }

            // Cancel, or any other dialog result, means no measurement should start.
            return null;
        }
    }
}
