/*
 * Runs one spectral autofocus when its command is executed, guarded by the script's Lock and
 * Unlock. If Lock returns false, the command returns at once without running. The run happens
 * inside a progress dialog that supplies the cancellation token; cancellation is swallowed and
 * other exceptions are shown as a warning.
 */
using System;
using System.Threading;
using System.Windows.Input;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Measurement.VM
{
    public class TriggerSingleAutofocusVM : VMBase
    {
        private readonly SpectralAutoFocusScript autoFocusModel;

        public TriggerSingleAutofocusVM(SpectralAutoFocusScript aModel)
        {
            this.autoFocusModel = aModel;
            this.PerformAutofocusCommand = new ActionCommand(this.performAutofocus);
        }
        public ICommand PerformAutofocusCommand { get; private set; }

        private void performAutofocus()
        {
            if (!this.autoFocusModel.Lock())
            {
                return; // do not execute command
            }

            try
            {
                ProgressHelper.Show("Autofocus in progress",
                    async p =>
                    {
                        CancellationTokenSource cts = p.GetOrCreateCTS();
                        await this.autoFocusModel.DoAutoFocus(cts.Token);
                    });
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                DialogHelper.ShowWarning("Could not execute AutoFocus. Possible reasons: other Measurement was started in ElvoTraControl", "ElvoTra Warning", ex.ToString());
            }
            finally
            {
                // Unlock sits in finally, so it is reached on every exit from the try block once
                // Lock has succeeded, including after an exception.
                this.autoFocusModel.Unlock();
            }
        }
    }
}
