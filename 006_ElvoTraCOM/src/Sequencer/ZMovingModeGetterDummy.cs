using ElvoTra.COM.ScanTable;

namespace ElvoTra.COM.Sequencer
{
    public class ZMovingModeGetterDummy : IZMovingModeGetter
    {
        public ElvoTraControlScanTableMovingMode Mode { get; set; } = ElvoTraControlScanTableMovingMode.NoZMovement;

        public bool IsUnitTest;
        private readonly IScanTable scanTable;

        public ZMovingModeGetterDummy(IScanTable aScanTable)
        {
            scanTable = aScanTable;
        }

        public void Init()
        {

        }

        public ElvoTraControlScanTableMovingMode GetModeThrowIfChanged()
        {
            if (IsUnitTest)
                return Mode;

            return scanTable.GetScanTableMovingMode();
        }

        public ElvoTraControlScanTableMovingMode GetMode()
        {
            return GetModeThrowIfChanged();
        }

        public static ZMovingModeGetterDummy CreateTestDummy()
        {
            // IsUnitTest is set here, so the scan table dummy built for the constructor is never
            // consulted.
            return new ZMovingModeGetterDummy(new ScanTableDummy(new ElvoTraControlScanTableDummyVM(null, null))) { IsUnitTest = true };
        }
    }
}
