/*
 * Pairs an OpenCV Scalar color with a list of contours. Both are stored as given, with no checks
 * or copies.
 */
using OpenCvSharp;
using System.Collections.Generic;

namespace ElvoTra.ParticleScout.Data
{
    public class ContoursWithColor
    {
        public ContoursWithColor(Scalar aColor, List<Contour> aContours)
        {
            Color = aColor;
            Contours = aContours;
        }

        public Scalar Color { get; }
        public List<Contour> Contours { get; }
    }
}
