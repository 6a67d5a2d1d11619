namespace ElvoTra.CCDService.Contracts {
    /// <summary>
    /// describes the name of the protocol element
    /// </summary>
    public enum AcquisitionSettingProtocolKey {
        /// <summary>
        /// Numbers are explicit, so reordering or inserting members does not change existing
        /// values.
        /// </summary>
        SensorTemperature = 0,
        ReadoutCycleTime = 1,
        CameraSerialNumber = 2,
        OutputAmplifier = 3,
        PreamplifierGain = 4,
        EMCCDGain = 5,
        VerticalShiftSpeed = 6,
        HorizontalShiftSpeed = 7,
        ReadoutMode = 8,
        IntegrationTimeInSeonds = 9
    }
}
