/*
 * Exercises four base services: compiling a boolean formula over named variables into a delegate,
 * reporting a syntax error in a formula, round-tripping strings through two string ciphers, and
 * reading developer flags from their file. The flags test runs its reads in a new application
 * domain, because a domain reads the flags file only at its first request. The values come back
 * through that domain's data slots.
 */
using System;
using System.IO;
using ElvoTra.Base;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.Base.Persistence;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class ExpressionCryptoAndFlagsTests
    {
        private class Particle
        {
            public double Area;
            public int Count;
        }

        [Fact]
        public void FormulaWithVariablesEvaluates()
        {
            // Each variable has a name and a getter on Particle, and the order here is the order
            // of the compiled delegate's parameters, Area then Count.
            var variables = new[]
            {
                ExpressionParserVariable.Create<Particle, double>("Area", "Area", p => p.Area),
                ExpressionParserVariable.Create<Particle, int>("Count", "Count", p => p.Count),
            };

            var formula = ExpressionParser.ParseExpression<bool>("Area * 2 > 10 && Count == 3", variables);

            // 6.0 * 2 = 12 > 10 and Count is 3, so the result is true; with 4.0 the product 8
            // fails the first comparison.
            Assert.Equal(true, formula.DynamicInvoke(6.0, 3));
            Assert.Equal(false, formula.DynamicInvoke(4.0, 3));
        }

        [Fact]
        public void BadFormulaIsReportedAsParseError()
        {
            var variables = new[] { ExpressionParserVariable.Create<Particle, double>("Area", "Area", p => p.Area) };

            // The bracket is never closed, so the parser must throw ElvoTraParseException with a
            // message that quotes the formula.
            var ex = Assert.Throws<ElvoTraParseException>(() => ExpressionParser.ParseExpression<bool>("Area * (2", variables));

            Assert.StartsWith("Could not parse Formula \"Area * (2\": ", ex.Message);
        }

        [Fact]
        public void SymmetricEncryptionRoundTrips()
        {
            // A fresh password on each run, so the round trip does not depend on any fixed value.
            var password = Guid.NewGuid().ToString();

            var encrypted = EncryptDecryptSymmetric.EncryptString("Raman spectrum 532 nm", password);

            Assert.NotEqual("Raman spectrum 532 nm", encrypted);
            Assert.Equal("Raman spectrum 532 nm", EncryptDecryptSymmetric.DecryptString(encrypted, password));

            const ulong key = 0x0123456789ABCDEFul;
            var simple = SimpleCrypting.EncryptString(key, "Raman spectrum 532 nm");
            Assert.Equal("Raman spectrum 532 nm", SimpleCrypting.DecryptString(key, simple));
            // A string containing the ± sign must be refused with ArgumentException instead of
            // being encrypted.
            Assert.Throws<ArgumentException>(() => SimpleCrypting.EncryptString(key, "532 nm \u00b1 1"));
        }

        [Fact]
        public void DeveloperFlagsAreReadFromTheFlagsFile()
        {
            var file = ElvoTraDirectories.DeveloperFlagsFileName;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // One line has spaces around the equals sign and the others have none; a dotted prefix
            // addresses the ExportManager group of flags.
            File.WriteAllLines(file, new[] { "IsDevelop = true", "ExportManager.WIPFileName=C:\\data\\a.wip", "ExportManager.OpenGraphExport=false" });
            // A process reads the file once, at the first flag it is asked for: a new application
            // domain reads it afresh, whatever other tests read before.
            var domain = AppDomain.CreateDomain("DeveloperFlags", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // readFlags runs inside the new domain and stores each flag with SetData, so
                // GetData here reads what that domain parsed from the file.
                domain.DoCallBack(readFlags);
                Assert.Equal(true, domain.GetData(nameof(DeveloperFlags.IsDevelop)));
                Assert.Equal("C:\\data\\a.wip", domain.GetData(nameof(DeveloperFlags.ExportManager.WIPFileName)));
                Assert.Equal(false, domain.GetData(nameof(DeveloperFlags.ExportManager.OpenGraphExport)));
            }
            finally
            {
                // The domain is unloaded and the file deleted even when an assert fails, so no
                // later run sees these flags.
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }

        /// <summary>
        /// Static, so the cross-domain callback carries no test instance; each slot key is the
        /// flag's simple name, for example WIPFileName.
        /// </summary>
        private static void readFlags()
        {
            AppDomain.CurrentDomain.SetData(nameof(DeveloperFlags.IsDevelop), DeveloperFlags.IsDevelop());
            AppDomain.CurrentDomain.SetData(nameof(DeveloperFlags.ExportManager.WIPFileName), DeveloperFlags.ExportManager.WIPFileName);
            AppDomain.CurrentDomain.SetData(nameof(DeveloperFlags.ExportManager.OpenGraphExport), DeveloperFlags.ExportManager.OpenGraphExport);
        }
    }
}
