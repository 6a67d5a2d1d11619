/*
 * Units a spectrum import can use. The type and each member carry a save identifier, and each
 * member carries a display description.
 */
namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    [Persistence.ElvoTraSave("CFF62197-7B42-4B2A-A957-F062DC1C3FC4")]
	public enum SpectrumImportUnit
	{
		[Persistence.ElvoTraSave("67BC4D81-0E21-4A12-ADCD-11FD7B711CE4")]
		[ElvoTraDescription("Raman Shift 1/cm")]
		Wavenumbers,

		[Persistence.ElvoTraSave("822B1DD3-64AC-4B57-B43D-CB161A3233BA")]
		[ElvoTraDescription("Nanometer")]
		Nanometer
	}

}
