/*
 * Builds the set of variables that filter expressions can use: a fixed list of standard variables,
 * plus one variable per property found on a sample particle. Particle properties whose names match
 * a standard variable are dropped so the standard definition wins. The combined set is sorted by
 * name, and a null particle yields only the standards.
 */
using System;
using System.Linq;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Formula
{
    public static class FilterVariableCreator
    {
        public static ExpressionParserVariable[] Create(Particle aParticle)
        {
            var standards = createStandardFilterVariables();
            var particleFilterVariables = createParticleFilterVariables(aParticle);
            // Names are compared exactly; for example, a particle property named "HQI" would be
            // dropped in favor of the standard HQI variable.
            var nonStandardParticleFilterVariables = particleFilterVariables.Where(x => !standards.Any(y => y.Name.String == x.Name.String)).ToArray();
            return standards.Concat(nonStandardParticleFilterVariables).OrderBy(x => x.Name.String).ToArray();
        }

        private static ExpressionParserVariable[] createStandardFilterVariables()
        {
            // The getters walk null-conditionally through the first spectrum and material and fall
            // back to "", 0 or false, so particles without a spectrum or material still evaluate.
            // RandomValue draws a new number on every evaluation.
            return new ExpressionParserVariable[]
            {
                ExpressionParserVariable.Create("Name", "Name", (Particle p) => p.Name), ExpressionParserVariable.Create("IsFlagged", "Is Flagged", (Particle p) => p.IsFlagged), ExpressionParserVariable.Create("HasSpectrum", "Has Spectrum", (Particle p) => p.HasSpectrum), ExpressionParserVariable.Create("HasMaterial", "Has Material", (Particle p) => p.HasMaterial), ExpressionParserVariable.Create("Material", "Material", (Particle p) => p.FirstSpectrumAndMaterial?.Material?.Name ?? ""), ExpressionParserVariable.Create("HQI", "HQI [%]", (Particle p) => p.FirstSpectrumAndMaterial?.Material?.DatabaseSearchResult?.HQI ?? 0), ExpressionParserVariable.Create("RamanSignal", "Raman Signal [cts]", (Particle p) => p.FirstSpectrumAndMaterial?.SpectrumProperties?.SpectrumSignalOrNull?.RamanSignal ?? 0), ExpressionParserVariable.Create("FluorescenceSignal", "Fluorescence Signal [cts]", (Particle p) => p.FirstSpectrumAndMaterial?.SpectrumProperties?.SpectrumSignalOrNull?.FluorescenceSignal ?? 0), ExpressionParserVariable.Create("IsOversaturated", "Is Oversaturated", (Particle p) => p.FirstSpectrumAndMaterial?.SpectrumProperties?.IsOversaturated ?? false), ExpressionParserVariable.Create("RandomValue", "Random Value", (Particle p) => random.NextDouble()), ExpressionParserVariable.Create("FocusZPosition", "Focus Z-Position [µm]", (Particle p) => p.GetDoublePropertyValueOrZero(DefinedPropertyDescriptions.FocusZPosition.Name))
            };
        }
        private static ExpressionParserVariable[] createParticleFilterVariables(Particle aParticle)
        {
            if (aParticle == null)
                return new ExpressionParserVariable[0];

            // Goes through the ignore-wrong-name creator, so property names the parser rejects are
            // skipped instead of throwing.
            return ExpressionVariableIgnoreWrongNameCreator.Create(aParticle.Properties.GetAllProperties().Select(x => x.PropertyDescription).ToArray());
        }

        /// <summary>
        /// A single shared instance, so all RandomValue reads come from one sequence.
        /// </summary>
        private static readonly Random random = new Random();
    }
}
