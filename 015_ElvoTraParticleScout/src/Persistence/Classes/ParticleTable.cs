/*
 * Saves a particle list as parallel columns, each filled from the particles in list order: names,
 * contours, center points, bounding boxes, properties, preview images, first spectrum entry and
 * flag. GetParticleList reverses this. It creates one particle per stored name and takes the next
 * value from each column table, so every column must come from the same list. Only each particle's
 * first spectrum entry is written, and at most one entry is restored per particle.
 */
using System.Collections.Generic;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;
using System.Linq;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("AC4CE0E3-F733-44DA-9591-90B0B7D7E069")]
    class ParticleTable
    {
        [ElvoTraSave("C438064A-00FC-405C-A839-357967E69721")]
        public string[] ParticleName;

        [ElvoTraSave("2AB0AFC9-BA25-4B7B-9E37-3FC80092BEC6")]
        public RealPositionTable2D CountourPoint;

        [ElvoTraSave("072CC588-1D02-4905-8CAB-5997DDD3E4CA")]
        public RealPositionTableNullable VisualCenterPoint;

        [ElvoTraSave("D46B7F02-73EF-41A8-8D98-C1D6A609AC14")]
        public BoundingBoxTableNullable BoundingBox;

        [ElvoTraSave("7AC5F6BB-C154-497A-8D5A-3682BC773640")]
        public DoublePropertyTable2D DoubleProperties;

        [ElvoTraSave("40635782-0920-48C7-8271-AE6BC56A2F91")]
        public ImageWithCoordinatesTableNullable PreviewImage;

        [ElvoTraSave("C074A5EB-D7A4-4671-A1D6-1BF0CF996F87")]
        public ParticleSpectrumTableNullable ParticleSpetrum;

        [ElvoTraSave("EA421A73-C49C-4271-9849-8BDE00A6AD1D")]
        public bool[] IsFlagged;

        public ParticleTable()
        {
        }

        public ParticleTable(List<Particle> particleList)
        {
            ParticleName = (from x in particleList
                            select x.Name).ToArray();
            // A missing contour is stored as an empty list rather than null, so the
            // two-dimensional table still gets one row per particle. On load, an empty row means
            // no contour.
            CountourPoint = new RealPositionTable2D((from x in particleList
                                                     select x.Contour != null
                                                                   ? x.Contour.ContourPoints
                                                                   : new List<RealPositionMicrons>()).ToList());
            VisualCenterPoint = new RealPositionTableNullable((from x in particleList
                                                               select x.VisualCenterPoint).ToList());
            BoundingBox = new BoundingBoxTableNullable((from particle in particleList
                                                        select particle.BoundingBox).ToList());
            DoubleProperties = new DoublePropertyTable2D((from particle in particleList
                                                          select particle.Properties.GetAllProperties()).ToList());
            PreviewImage = new ImageWithCoordinatesTableNullable((from particle in particleList
                                                                  select particle.PreviewImage).ToList());
            ParticleSpetrum = new ParticleSpectrumTableNullable((from x in particleList
                                                                 select x.FirstSpectrumAndMaterial).ToList());
            IsFlagged = (from x in particleList
                         select x.IsFlagged).ToArray();
        }

        public List<Particle> GetParticleList()
        {
            // The name array sets the particle count. The other tables are read with GetNext in
            // step with the loop, while IsFlagged is indexed directly.
            int size = ParticleName.Length;
            var particleList = new List<Particle>();

            for (int i = 0; i < size; i++)
            {
                var particle = new Particle(ParticleName[i]);
                var countourPoints = CountourPoint.GetNext();
                // A null or empty point list leaves Contour unset, matching how particles without
                // a contour were saved.
                if (countourPoints != null && countourPoints.Any())
                    particle.Contour = new Contour(countourPoints);
                particle.VisualCenterPoint = VisualCenterPoint.GetNext();
                particle.BoundingBox = BoundingBox.GetNext();
                // Properties is always replaced by a new list built from the stored row.
                particle.Properties = new DoublePropertyList(DoubleProperties.GetNext());
                particle.PreviewImage = PreviewImage.GetNext();
                // A null value means the particle had no spectrum entry when saved, so its
                // spectrum list stays empty.
                var particleSpectrum = ParticleSpetrum.GetNext();
                if (particleSpectrum != null)
                    particle.ParticleSpectrumList.Add(particleSpectrum);
                particle.IsFlagged = IsFlagged[i];
                particleList.Add(particle);
            }

            return particleList;
        }
    }
}
