/*
 * Round-trips objects through the XML and CSV persistence layers and checks that the values come
 * back unchanged. The XML test saves a small object graph that holds a shared reference and a null
 * list entry. It then loads the graph with a type factory that knows every type in it. The second
 * test writes an older-version XML file by hand and expects the loader to bring it up to the
 * current class layout. The CSV test turns rows into text and parses that text back into objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using Xunit;

namespace ElvoTra.Base.Tests
{
    /// <summary>
    /// Persisted class whose fields cover a string, an int, a list of doubles, an enum, an object
    /// reference, a list of references and a DateTime, so one save exercises each kind of value.
    /// </summary>
    [ElvoTraSave("3C1F2A52-7E0B-4C7E-9B43-2F0B5E1A9D01")]
    public class TestSettings
    {
        [ElvoTraSave("8B6D2C11-0F4E-4D3A-A1B2-6C7D8E9F0A11")] public string Name;
        [ElvoTraSave("8B6D2C11-0F4E-4D3A-A1B2-6C7D8E9F0A12")] public int Count;
        [ElvoTraSave("8B6D2C11-0F4E-4D3A-A1B2-6C7D8E9F0A13")] public List<double> Values;
        [ElvoTraSave("8B6D2C11-0F4E-4D3A-A1B2-6C7D8E9F0A14")] public HQIKind Kind;
        [ElvoTraSave("8B6D2C11-0F4E-4D3A-A1B2-6C7D8E9F0A15")] public DoubleRangeConfig Range;
        [ElvoTraSave("8B6D2C11-0F4E-4D3A-A1B2-6C7D8E9F0A16")] public List<DoubleRangeConfig> Ranges;
        [ElvoTraSave("8B6D2C11-0F4E-4D3A-A1B2-6C7D8E9F0A17")] public DateTime Time;
    }

    /// <summary>
    /// Plain row type with no ElvoTraSave attributes, used only by the CSV round trip.
    /// </summary>
    public class CsvRow
    {
        public string Name;
        public double Value;
    }

    public class PersistenceTests
    {
        // TypeFactory.Instance scans whole assemblies, which needs WPF (absent under Mono).
        private static TypeFactory typeFactory()
        {
            // Registers each type that can appear in a saved file, including the range class that
            // only the older-file test needs; a fresh factory is built for saving and again for
            // loading.
            var factory = new TypeFactory();
            factory.RegisterType<TestSettings>();
            factory.RegisterType<DoubleRangeConfig>();
            factory.RegisterType<HQIKind>();
            factory.RegisterType<VariableDoubleParameterRangeConfiguration>();
            return factory;
        }

        [Fact]
        public void XmlSettingsLoadWithTheSavedValues()
        {
            // The same instance goes into Range and into Ranges[0], so the load must rebuild one
            // shared object rather than two copies, which Assert.Same below checks.
            var shared = new DoubleRangeConfig(1.5, 2.5);
            // Ranges also holds a null entry, and -1e10 checks that a large negative double
            // survives the text form.
            var settings = new TestSettings { Name = "Sample", Count = 3, Values = new List<double> { 0.25, -1e10 }, Kind = HQIKind.LeastSquares, Range = shared, Ranges = new List<DoubleRangeConfig> { shared, null }, Time = new DateTime(2026, 3, 5, 14, 7, 9, 123, DateTimeKind.Utc) };
            // A random file name keeps parallel or repeated runs from sharing a file.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

            PersistenceXMLSaver.SaveConfigToXMLFile(file, settings, typeFactory());
            var loaded = PersistenceXMLLoader.LoadConfigFromXmlFile<TestSettings>(file, typeFactory());
            // Deleted before the asserts run, so a failing assertion does not leave the temp file
            // behind.
            File.Delete(file);

            Assert.Equal("Sample", loaded.Name);
            Assert.Equal(3, loaded.Count);
            Assert.Equal(new List<double> { 0.25, -1e10 }, loaded.Values);
            Assert.Equal(HQIKind.LeastSquares, loaded.Kind);
            Assert.Equal(2.5, loaded.Range.Max);
            Assert.Same(loaded.Range, loaded.Ranges[0]);
            Assert.Null(loaded.Ranges[1]);
            // DateTime equality compares only ticks and ignores Kind, so the Kind is asserted on
            // its own in the next line.
            Assert.Equal(settings.Time, loaded.Time);
            Assert.Equal(DateTimeKind.Utc, loaded.Time.Kind);
        }

        [Fact]
        public void OlderFileGoesThroughLoadCompatible()
        {
            // Version 1 of this class held "min max" in one string.
            const string xml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<ElvoTraXMLFile SchemaVersion=""{0}"" ElvoTraVersion=""1.0.0.0"">
  <Class TypeGuid=""50d8e50f-754f-4ed2-b6b8-73923124682f"" Version=""1"" DisplayName=""Range"" ObjectID=""1"">
    <Properties>
      <PropSimple PropertyGuid=""4af7be5e-c395-4d1f-b256-76bd6eee27be"" Type=""System.String"" Value=""0.5 12"" DisplayName=""RangeString"" />
    </Properties>
  </Class>
</ElvoTraXMLFile>";
            // The {0} placeholder receives the current schema version, so only the class Version
            // attribute marks the data as old.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(file, string.Format(xml, PersistenceXMLSchema.SchemaVersion));

            // The loader is expected to split the single "0.5 12" string into Min 0.5 and Max 12.
            var loaded = PersistenceXMLLoader.LoadConfigFromXmlFile<VariableDoubleParameterRangeConfiguration>(file, typeFactory());
            File.Delete(file);

            Assert.Equal(0.5, loaded.Min);
            Assert.Equal(12, loaded.Max);
        }

        [Fact]
        public void CsvSavedRowsLoadBack()
        {
            // CreateCSVFromData yields text that LoadCSV reads straight back; the asserts show
            // that row order is kept, with "a" first and "b" second.
            var csv = CSVSaver.CreateCSVFromData(new[] { new CsvRow { Name = "a", Value = 1.5 }, new CsvRow { Name = "b", Value = -2 } });

            var rows = CSVLoader.LoadCSV<CsvRow>(csv);

            Assert.Equal(2, rows.Length);
            Assert.Equal("b", rows[1].Name);
            Assert.Equal(1.5, rows[0].Value);
        }
    }
}
