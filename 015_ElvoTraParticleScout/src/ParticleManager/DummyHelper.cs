/*
 * Builds placeholder particles with solid-color preview images. CreateParticleList numbers
 * particles from zero and passes each index to CreateParticle, which picks selection, flag and
 * image size by index; CreateBitmap makes every image.
 */
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
	public class DummyHelper
	{
		/// <summary>
		/// Only indices 1, 2 and 3 differ: 1 is selected and flagged, 2 is selected with a 50x100
		/// image, 3 is flagged with a 100x50 image; other indices keep the requested size.
		/// </summary>
		public static Particle CreateParticle(int i, int aImageWidth, int aImageHeight)
		{
			var particle = new Particle(i.ToString());
			particle.PreviewImage = CreateBitmap(aImageWidth, aImageHeight, 200, 200, 255);

			if (i == 1)
			{
				particle.IsSelected = true;
				particle.IsFlagged = true;
			}

			if (i == 2)
			{
				particle.IsSelected = true;
				particle.PreviewImage = CreateBitmap(50, 100, 200, 200, 255);
			}

			if (i == 3)
			{
				particle.IsFlagged = true;
				particle.PreviewImage = CreateBitmap(100, 50, 200, 200, 255);
			}

			return particle;
		}

		public static RgbImageWithCoordinates CreateBitmap(int aWidth, int aHeight, byte R, byte G, byte B)
		{
			var mat = new Mat(new Size(aWidth, aHeight), MatType.CV_8UC3, new Scalar(R, G, B));
			return new RgbImageWithCoordinates(mat, new ImageCoordinates(aWidth, aHeight, new RealPositionMicrons(0, 0, 0), 0));
		}

		public static List<Particle> CreateParticleList(int aCount, int aBitmapSize)
		{
			var i = 0;
			// The counter i advances with x, so names run from 0 to aCount-1.
			return Enumerable.Range(0, aCount).Select(x => CreateParticle(i++, aBitmapSize, aBitmapSize)).ToList();
		}
	}
}
