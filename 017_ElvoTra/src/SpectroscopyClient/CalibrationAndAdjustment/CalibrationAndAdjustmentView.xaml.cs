using System.Windows.Controls;

namespace ElvoTra.SpectroscopyClient.CalibrationAndAdjustment
{
    /// <summary>
    /// The Calibration &amp; Adjustment dialog: the calibration tab (index 0) and the grating
    /// adjustment tab.
    /// </summary>
    public partial class CalibrationAndAdjustmentView : UserControl
    {
        public CalibrationAndAdjustmentView()
        {
            InitializeComponent();
        }
    }
}
