/*
 * Turns arrow keys pressed on a focused button into relative moves and step-size changes on the
 * view model's UHTSVM.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    public partial class GratingAdjustmentView : UserControl
    {
        public GratingAdjustmentView()
        {
            InitializeComponent();
        }

        private void MoveRelativeViaKeyboardButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var vm = (GratingAdjustmentVM)DataContext;
            // Without a UHTSVM the key stays unhandled and routes on normally.
            if (vm.UHTSVM == null)
            {
                return;
            }

            if (e.Key == Key.Right)
            {
                // A null move command makes Right or Left do nothing, yet the key is still
                // consumed below.
                vm.UHTSVM.UHTSMoveRelativePlusCommand?.Execute(null);
            }
            else if (e.Key == Key.Left)
            {
                vm.UHTSVM.UHTSMoveRelativeMinusCommand?.Execute(null);
            }
            else if (e.Key == Key.Up)
            {
                vm.UHTSVM.IncreaseUHTSMoveRelativeSteps();
            }
            else if (e.Key == Key.Down)
            {
                vm.UHTSVM.DecreaseUHTSMoveRelativeSteps();
            }

            // Set for every key once UHTSVM exists, so unmatched keys are also stopped here during
            // preview.
            e.Handled = true;
        }
    }
}
