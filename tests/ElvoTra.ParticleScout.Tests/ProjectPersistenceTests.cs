/*
 * Saves and loads particle projects with ParticleProjectPersistence and checks that they come back
 * alike. CreateProject builds the two-particle sample project that the exchange and export tests
 * also use, and assertSameProject checks a loaded copy against it. Further tests cover an image
 * that is a region of a larger one, a configuration value saved by ConfigurationManager, and a
 * file written as a BinaryFormatter tree with the SerializerMat_OldVersion1 surrogate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Persistence;
using ElvoTra.TrueMatch.Contracts;
using OpenCvSharp;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    public class ProjectPersistenceTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temp file, which Dispose deletes.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".witscout");

        public void Dispose() => File.Delete(file);

        /// <summary>
        /// Particle "1" has area 42.5, a three-point contour, centre (2, 3, 0) and a spectrum with
        /// Y values 1, 5, 2, 4 labelled PE, while particle "2" has only area 7. The image is the
        /// blob image, 400 µm wide with a top-left Y of 2000. Tests in other classes assert these
        /// exact values.
        /// </summary>
        internal static ProjectData CreateProject()
        {
            var particle = new Particle("1");
            particle.Properties.Add(DefinedPropertyDescriptions.Area, 42.5);
            particle.Contour = new Contour(new List<RealPositionMicrons> { new(1, 2, 0), new(3, 2, 0), new(3, 4, 0) });
            particle.VisualCenterPoint = new RealPositionMicrons(2, 3, 0);
            // SetSpectrum must come first, since the next line reaches the entry it made through
            // ParticleSpectrumList[0]. The X values run from 540 to 543, with excitation 532.
            particle.SetSpectrum(new ArbitrarySpacedRamanSpectrumDB(DatabaseIdentifier.CreateNew(), "s", 532, new[] { 540.0, 541.0, 542.0, 543.0 }, new[] { 1f, 5f, 2f, 4f }));
            particle.ParticleSpectrumList[0].Material = new Material("PE");
            var other = new Particle("2");
            other.Properties.Add(DefinedPropertyDescriptions.Area, 7);
            return new ProjectData(new List<Particle> { particle, other }, FindParticlesTests.CreateImageWithBlobs());
        }

        [Fact]
        public void SavedProjectLoadsWithItsParticlesImageAndSpectra()
        {
            var project = CreateProject();
            // Each stream is closed by its using before the next one opens the same file.
            using (var stream = new FileStream(file, FileMode.Create))
                ParticleProjectPersistence.SaveProject(stream, project);

            IProjectData loaded;
            using (var stream = new FileStream(file, FileMode.Open))
                loaded = ParticleProjectPersistence.LoadProject(stream);

            assertSameProject(project, loaded);
        }

        [Fact]
        public void SavedProjectKeepsTheImageOfARegionOfALargerImage()
        {
            using var whole = FindParticlesTests.CreateImageWithBlobs();
            // A Mat built from a Rect shares the parent's pixels and keeps its row stride, so its
            // rows are not one continuous block. The saved image must still hold exactly the 150 x
            // 80 pixels of the region.
            var region = new Mat(whole.RgbMat, new Rect(10, 10, 150, 80));
            // 300 x 160 µm over 150 x 80 pixels keeps 2 µm per pixel.
            var project = new ProjectData(new List<Particle>(), new RgbImageWithCoordinates(region, new ImageCoordinates(300, 160, new RealPositionMicrons(0, 0, 0), 0)));
            using (var stream = new FileStream(file, FileMode.Create))
                ParticleProjectPersistence.SaveProject(stream, project);

            IProjectData loaded;
            using (var stream = new FileStream(file, FileMode.Open))
                loaded = ParticleProjectPersistence.LoadProject(stream);

            Assert.Equal(0, Cv2.Norm(region, loaded.ImageWithCoordinatesOrNull.RgbMat));
        }

        [Fact]
        public void ConfigurationIsSavedWithTheControlSoftwareSettingsItHolds()
        {
            var manager = new ConfigurationManager();
            manager.CurrentConfig.MeasurementConfiguration.ElvoTraControlConfiguration.SamplePositionerConfiguration.XHysteresis = 12.5;
            manager.SaveConfiguration();

            // A second ConfigurationManager must read the saved value back, and the configuration
            // file is deleted afterwards so later runs start without it.
            Assert.Equal(12.5, new ConfigurationManager().CurrentConfig.MeasurementConfiguration.ElvoTraControlConfiguration.SamplePositionerConfiguration.XHysteresis);
            File.Delete(ElvoTraDirectories.Instance.TrueMatch.ParticleScoutConfigurationFile);
        }

        [Fact]
        public void OldVersionFileLoadsThroughTheOldReader()
        {
            var project = CreateProject();
            // The project's ParticleProjectTable is turned into a persistence tree, with Mat
            // listed as a type handled on its own.
            var tree = PersistenceObjectToTree.ObjectToTree(new ElvoTra.ParticleScout.Persistence.Classes.ParticleProjectTable(project), TypeFactory.Instance, new List<Type> { typeof(Mat) });
            var selector = new SurrogateSelector();
            // The surrogate serialises every Mat in the tree, with ".png" as its argument.
            selector.AddSurrogate(typeof(Mat), new StreamingContext(StreamingContextStates.All), new SerializerMat_OldVersion1(".png"));
            using (var stream = new FileStream(file, FileMode.Create))
                new BinaryFormatter(selector, new StreamingContext(StreamingContextStates.All)).Serialize(stream, tree);

            IProjectData loaded;
            // LoadProject must recognise this format from the stream alone.
            using (var stream = new FileStream(file, FileMode.Open))
                loaded = ParticleProjectPersistence.LoadProject(stream);

            assertSameProject(project, loaded);
        }

        /// <summary>
        /// The fixed values match CreateProject's first particle, so expected must be that project.
        /// </summary>
        private static void assertSameProject(IProjectData expected, IProjectData loaded)
        {
            Assert.Equal(expected.ParticleList.Select(x => x.Name), loaded.ParticleList.Select(x => x.Name));
            Assert.Equal(42.5, loaded.ParticleList[0].Properties.GetPropertyOrNull(DefinedPropertyDescriptions.Area).Value);
            Assert.Equal(expected.ParticleList[0].Contour.ContourPoints, loaded.ParticleList[0].Contour.ContourPoints);
            Assert.Equal("PE", loaded.ParticleList[0].FirstSpectrumAndMaterial.Material.Name);
            Assert.Equal(new[] { 1f, 5f, 2f, 4f }, loaded.ParticleList[0].FirstSpectrumAndMaterial.Spectrum.YData);
            // Particle "2" never had a spectrum set.
            Assert.False(loaded.ParticleList[1].HasSpectrum);

            var image = loaded.ImageWithCoordinatesOrNull;
            // The width of 400 µm and top-left Y of 2000 come from CreateImageWithBlobs.
            Assert.Equal(400, image.ImageCoordinates.WidthInMicrons);
            Assert.Equal(2000, image.ImageCoordinates.TopLeft.Y);
            Assert.Equal(0, Cv2.Norm(expected.ImageWithCoordinatesOrNull.RgbMat, image.RgbMat));
        }
    }
}
