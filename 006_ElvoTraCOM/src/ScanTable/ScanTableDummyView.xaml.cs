namespace ElvoTra.COM.ScanTable
{
    /// <summary>
    /// The scan table dummy's position (ElvoTraControlScanTableDummyVM) in the dummy window.
    /// </summary>
    public partial class ScanTableDummyView
    {
        public ScanTableDummyView()
        {
            InitializeComponent();
        }
    }
}
