using ElvoTra.Base;
using ElvoTra.Base.Persistence.SpectrumImporter;

namespace ElvoTra.TrueMatchApp
{
	class ImportVM : VMBase
	{
		public ActionCommand<SpectrumImportKind> ImportCommand { get; set; }

		/// <summary>
		/// Range 1 to 2000 nm, default 532 nm.
		/// </summary>
		public DoubleParameter ImportExcitationWavelength { get; } = new DoubleParameter(
			"Excitation Wavelength [nm]", 1, 2000, 532);

		public EnumParameter<SpectrumImportUnit> ImportUnit { get; } = new EnumParameter<SpectrumImportUnit>(
			"Unit", SpectrumImportUnit.Nanometer);
	}
}
