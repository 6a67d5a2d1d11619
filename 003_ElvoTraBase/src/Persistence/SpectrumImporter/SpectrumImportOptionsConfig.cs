/*
 * Import settings held in a replaceable static Instance: the last import directory, the excitation
 * wavelength (default 532) and the import unit. The class and each field carry ElvoTraSave
 * identifiers, and ImportDirectory is tagged FirstVersion = 2.
 */
using System;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    [ElvoTraSave("B2DB3530-D9FD-447D-8EE5-AB5A231E09CD", Version = 2)]
    public class SpectrumImportOptionsConfig
    {
        public static SpectrumImportOptionsConfig Instance { get; set; } = new SpectrumImportOptionsConfig();

        [ElvoTraSave("4BF10AB8-07AE-4028-A459-3F6645D6A5D0", FirstVersion = 2)]
        public string ImportDirectory;

        [ElvoTraSave("57466CFD-3361-4DDA-9578-7AF9F7196476")]
        public double ExcitationWavelength = 532.0;

        [ElvoTraSave("554C431B-4D8B-4B32-892C-D3267E1AEE10")]
        public SpectrumImportUnit Unit = SpectrumImportUnit.Nanometer;
    }
}
