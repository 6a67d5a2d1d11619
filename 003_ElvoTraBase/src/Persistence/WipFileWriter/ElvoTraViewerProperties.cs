/*
 * Holds image size and display settings for a viewer. Set3D switches from the flat default to
 * z-image mode, which also turns on projection 1 and the free camera distance.
 */
using System;

namespace ElvoTra.Base.Persistence.WipFileWriter
{
	public class ElvoTraViewerProperties
	{
		public int ImageColorID = 0;
		public int SpaceInterpretationID = 0;
		public int WidthInPixel;
		public int HeightInPixel;

		public bool UseZImage = false;
		public int ImageZID = 0;
		public double ZScaleMinimum = 0;
		public double ZScaleMaximum = 1;
		public double CameraPhi = 90;
		public double CameraTheata = 0;

		public ElvoTraViewerProperties(int width, int height)
		{
			WidthInPixel = width;
			HeightInPixel = height;
		}

		public void Set3D(int imageZID, double scaleMin, double scaleMax)
		{
			UseZImage = true;
			ImageZID = imageZID;
			ZScaleMinimum = scaleMin;
			ZScaleMaximum = scaleMax;

			CameraPhi = 45.0;        // = 45 degrees
			CameraTheata = -60.0; //-60 degrees
		}

		public int CameraProjection => UseZImage ? 1 : 0;

		public bool FreeCameraDistanceActive => UseZImage;

		public double FreeCameraDistance
		{
			get
			{
				// Three times the image diagonal, e.g. 640 by 480 gives a diagonal of 800 and a
				// distance of 2400.
				return Math.Sqrt(Math.Pow(WidthInPixel, 2) + Math.Pow(HeightInPixel, 2)) * 3;
			}
		}
	}
}
