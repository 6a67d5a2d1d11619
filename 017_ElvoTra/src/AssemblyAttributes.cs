using System.Runtime.CompilerServices;

// Marks this assembly as one whose [ElvoTraSave] classes (calibration data and index) the
// persistence TypeFactory registers.
[assembly: ElvoTra.Base.Persistence.ElvoTraConfigurationAssembly]
// The tests reach SpectrographCalibration.CreateCalibrationData and the clipboard parser.
[assembly: InternalsVisibleTo("ElvoTra.SpectroscopyClient.Tests")]
