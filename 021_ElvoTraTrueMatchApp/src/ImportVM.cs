/*
 * Holds the import settings shown to the user and binds them to a SpectrumImportOptionsConfig,
 * which ConnectToImportOptions also makes the static instance.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence.SpectrumImporter;

namespace ElvoTra.TrueMatchApp
{
	class ImportVM : VMBase
	{
		public ActionCommand<SpectrumImportKind> ImportCommand { get; set; }

		public DoubleParameter ImportExcitationWavelength { get; } = new DoubleParameter(
			"Excitation Wavelength [nm]", 1, 2000, 532);

		public EnumParameter<SpectrumImportUnit> ImportUnit { get; } = new EnumParameter<SpectrumImportUnit>(
			"Unit", SpectrumImportUnit.Nanometer);

		public void ConnectToImportOptions(SpectrumImportOptionsConfig config)
		{
			SpectrumImportOptionsConfig.Instance = config;

			// The parameters are seeded from the config before the handlers are attached, so
			// seeding never writes back; each later change copies its value into the config.
			ImportExcitationWavelength.ValueSilent = config.ExcitationWavelength;
			ImportUnit.ValueSilent = config.Unit;

			ImportExcitationWavelength.OnParameterChanged += () => config.ExcitationWavelength = ImportExcitationWavelength.Value;
			ImportUnit.OnParameterChanged += () => config.Unit = ImportUnit.Value;
		}
	}
}
