/*
 * Holds what is known about one particle: outline, center point, bounding box, numeric properties,
 * preview image and a list of spectrum and material pairs. HasSpectrum and HasMaterial look only
 * at FirstSpectrumAndMaterial and are false when it is null. Dispose releases only the preview
 * image and then sets it to null, so a second call does nothing.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Data
{
    public class Particle : IDisposable
    {
        #region Constructor

        public Particle(string name)
        {
            Name = name;
        }

        #endregion

        public string Name { get; set; }

        public Contour Contour { get; set; }

        public RealPositionMicrons VisualCenterPoint { get; set; }

        public RealBoundingBox BoundingBox { get; set; }

        public DoublePropertyList Properties { get; set; } = new DoublePropertyList();

        public List<SpectrumAndMaterial> ParticleSpectrumList { get; } = new List<SpectrumAndMaterial>();

        public RgbImageWithCoordinates PreviewImage { get; set; }

        public bool IsSelected { get; set; }

        public bool IsFlagged { get; set; }

        public SpectrumAndMaterial FirstSpectrumAndMaterial => ParticleSpectrumList.FirstOrNull();

        public bool HasSpectrum => FirstSpectrumAndMaterial?.Spectrum != null;

        public bool HasMaterial => !(FirstSpectrumAndMaterial?.Material is null);

        public override string ToString()
        {
            // Falls back to the type name when Name is null.
            return Name ?? GetType().ToString();
        }

        public void Dispose()
        {
            PreviewImage?.Dispose();
            PreviewImage = null;
        }
    }
}
