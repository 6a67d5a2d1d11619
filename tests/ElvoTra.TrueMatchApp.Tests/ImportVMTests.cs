/*
 * Checks that ImportVM and the import options stay in step both ways: connecting makes the given
 * options the shared instance and copies their excitation wavelength and unit into the view model,
 * and later changes to the view model's values are written back into the options.
 */
using ElvoTra.Base.Persistence.SpectrumImporter;
using Xunit;

namespace ElvoTra.TrueMatchApp.Tests
{
    /// <summary>
    /// The program's other classes hold WPF windows and views, which Mono cannot load.
    /// </summary>
    public class ImportVMTests
    {
        [Fact]
        public void ImportOptionsAndImportVMStayInStep()
        {
            var options = new SpectrumImportOptionsConfig { ExcitationWavelength = 785, Unit = SpectrumImportUnit.Wavenumbers };
            var vm = new ImportVM();
            vm.ConnectToImportOptions(options);

            Assert.Same(options, SpectrumImportOptionsConfig.Instance);
            Assert.Equal(785, vm.ImportExcitationWavelength.Value);
            Assert.Equal(SpectrumImportUnit.Wavenumbers, vm.ImportUnit.Value);

            // Setting the view model's values is enough; the options change without any further
            // call.
            vm.ImportExcitationWavelength.Value = 633;
            vm.ImportUnit.Value = SpectrumImportUnit.Nanometer;
            Assert.Equal(633, options.ExcitationWavelength);
            Assert.Equal(SpectrumImportUnit.Nanometer, options.Unit);
        }
    }
}
