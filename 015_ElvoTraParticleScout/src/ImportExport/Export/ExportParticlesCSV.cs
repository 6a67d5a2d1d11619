using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ImportExport.Export
{
    /// <summary>
    /// Writes the particles as a table: name, material, center position and one column per property
    /// ("Area [µm²]"), separated by ";" with the import/export number format.
    /// </summary>
    public static class ExportParticlesCSV
    {
        public static void ExportToFile(List<Particle> aParticles)
        {
            var fileName = SaveFileDialog.ShowAndGetFileNameOrNull("Export Particles", FileFilters.CSV);
            if (fileName == null)
                return;
            try
            {
                File.WriteAllText(fileName, CreateCSV(aParticles));
            }
            catch (Exception ex)
            {
                ex.HandleAndShowFileExceptionOrRethrow("Error exporting particles");
            }
        }

        public static string CreateCSV(List<Particle> aParticles)
        {
            // Columns follow the first appearance of each property; a particle without one leaves its cell empty.
            var properties = aParticles.SelectMany(x => x.Properties.GetAllProperties()).Select(x => x.PropertyDescription).Distinct().ToList();
            var lines = new List<string> { string.Join(";", new[] { "Name", "Material", "X [µm]", "Y [µm]", "Z [µm]" }.Concat(properties.Select(x => x.DisplayName))) };
            foreach (var particle in aParticles)
            {
                var center = particle.VisualCenterPoint;
                var cells = new[] { particle.Name, particle.FirstSpectrumAndMaterial?.Material?.Name, format(center?.X), format(center?.Y), format(center?.Z) }
                    .Concat(properties.Select(x => format(particle.Properties.GetPropertyOrNull(x)?.Value)));
                lines.Add(string.Join(";", cells));
            }
            return string.Join("\n", lines);
        }

        private static string format(double? aValue) => aValue?.ToString(ASCIIImportExportHelper.ImportExportASCIINumberFormat) ?? "";
    }
}
