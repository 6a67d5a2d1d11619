/*
 * Checks that a project built without a particle-analysis licence keeps only the ten particles
 * with the largest area, both when it is created and after more particles are added. It also
 * checks that the particles-changed handler already sees the new image.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Licensing;
using ElvoTra.ParticleScout.Data;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    public class DemoModeTests
    {
        /// <summary>
        /// Makes aCount particles whose areas run from aFirstArea upward, each named "A" plus its
        /// area; for example, particles(15, 1) gives areas 1 to 15.
        /// </summary>
        private static List<Particle> particles(int aCount, int aFirstArea) =>
            Enumerable.Range(aFirstArea, aCount).Select(area =>
            {
                var particle = new Particle("A" + area);
                particle.Properties.Add(DefinedPropertyDescriptions.Area, area);
                return particle;
            }).ToList();

        [Fact]
        public void WithoutLicenceAProjectKeepsTheTenBiggestParticles()
        {
            // The host passes the licence state of the particle analysis; there is no licence here.
            LicenseProvider.LoadLicenses();
            var project = new ProjectDataAndLogic(LicenseProvider.HasValidFeature(LicenseFeature.ParticleAnalysis));

            RgbImageWithCoordinates imageSeenByHandler = null;
            // The handler records the image at the moment the event fires, so Assert.Same proves
            // the image is stored before OnParticlesChanged is raised.
            project.OnParticlesChanged += e => imageSeenByHandler = project.ImageWithCoordinatesOrNull;
            var image = FindParticlesTests.CreateImageWithBlobs();
            project.NewProject(particles(15, 1), image, null);
            Assert.Same(image, imageSeenByHandler);
            // Of areas 1 to 15, the ten largest are 15 down to 6, listed largest first; Range(6,
            // 10) reversed gives exactly that order.
            Assert.Equal(Enumerable.Range(6, 10).Reverse(), project.ParticleList.Select(x => (int)x.GetDoublePropertyValueOrZero("Area")));

            // Adding areas 100 to 102 gives 13 candidates; only ten are kept, and the largest,
            // 102, comes first.
            project.AddParticleList(particles(3, 100));
            Assert.Equal(10, project.ParticleList.Count);
            Assert.Equal(102, project.ParticleList[0].GetDoublePropertyValueOrZero("Area"));
        }
    }
}
