/*
 * Converts a stored space transformation (scale matrix, rotation matrix, model and world origins)
 * into the forms exporters need. For single images, it yields pixel size, Euler rotation in
 * degrees, center position and an optional portable coordinate-system description. For HDF5, it
 * yields an origin plus per-pixel step vectors. Every conversion first builds a 3D viewport from
 * the transformation and maps model coordinates to world coordinates through it.
 */
using System;
using System.Linq;
using System.Numerics;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm;
using ElvoTra.Base.Persistence.WipFileReader;
using ElvoTra.ImportExportExchange;
using Quaternion = System.Numerics.Quaternion;

namespace ElvoTra.ExportManagerApp
{
    public static class SpaceTransConverter
    {
        /// <summary>
        /// Pixel size is the absolute value of scale matrix elements 0 and 4, the diagonal x and y
        /// entries of a row-major 3x3 matrix, so a negative scale that flips an axis still gives a
        /// positive size. Position is the world point of the image center: for 640x480 pixels,
        /// model (320, 240, 0.5) is mapped.
        /// </summary>
        public static ImageTransAndPortableCS ToImageTrans(TDSpaceTransformation aSpaceTrans, ImageSizePixel aSizePixels)
        {
            var xPixelSize = Math.Abs(aSpaceTrans.ScaleMatrix[0]);
            var yPixelSize = Math.Abs(aSpaceTrans.ScaleMatrix[4]);

            var pixelSize = new PixelSizeMicrons(xPixelSize, yPixelSize);
            var viewPort3D = SpaceTransToViewPort3D(aSpaceTrans);
            var position = viewPort3D.ModelToWorld(aSizePixels.Width / 2.0, aSizePixels.Height / 2.0, 0.5);

            var rotationAnglesRad = getRotationFromSpaceTrans(aSpaceTrans);
            var portableCsParams = getPortableCSParams(getPortableCSStringFromMetaData(aSpaceTrans));

            return new ImageTransAndPortableCS(pixelSize, rotationAnglesRad, position.ToRealPosition(), portableCsParams);
        }

        public static ElvoTraViewPort3D SpaceTransToViewPort3D(TDSpaceTransformation aSpaceTrans)
        {
            return new ElvoTraViewPort3D(
                new ElvoTraMatrix3D(aSpaceTrans.ScaleMatrix), 
                new ElvoTraMatrix3D(aSpaceTrans.RotationMatrix),
                new ElvoTraVector3D(aSpaceTrans.ModelOrigin),
                new ElvoTraVector3D(aSpaceTrans.WorldOrigin));
        }

        /// <summary>
        /// The 3x3 rotation matrix is narrowed to floats, wrapped row by row into a 4x4 matrix, and
        /// turned into a quaternion. It is then rebuilt as a MathNet quaternion (W first) to read
        /// Euler angles, which are returned in degrees.
        /// </summary>
        private static RotationAngles getRotationFromSpaceTrans(TDSpaceTransformation aSpaceTrans)
        {
            var mat = aSpaceTrans.RotationMatrix
            .Select(x => MathBasics.SafeDoubleToFloat(x))
            .ToArray();

            Quaternion quaternion = Quaternion.CreateFromRotationMatrix(new Matrix4x4(
                mat[0], mat[1], mat[2], 0.0f,
                mat[3], mat[4], mat[5], 0.0f,
                mat[6], mat[7], mat[8], 0.0f,
                0.0f, 0.0f, 0.0f, 0.0f));
           
            var quat = new MathNet.Spatial.Euclidean.Quaternion(quaternion.W, quaternion.X, quaternion.Y, quaternion.Z);

            var angles = quat.ToEulerAngles();
            var alpha = angles.Alpha;
            var beta = angles.Beta;
            var gamma = angles.Gamma;
            return RotationAngles.FromDegrees(alpha.Degrees, beta.Degrees, gamma.Degrees);
        }

        private static PortableCSParameters getPortableCSParams(string aString)
        {
            // A missing metadata string yields null parameters instead of a parse attempt.
            if(aString != null)
            {
                return PortableCSFromStringConverter.FromMetaDataString(aString);
            }
            return null;
        }

        private static string getPortableCSStringFromMetaData(TDSpaceTransformation aSpaceTrans)
        {
            return aSpaceTrans.PortableCSString;
        }

        /// <summary>
        /// The origin is the world point of model (0,0,0). Each direction is the world point one
        /// pixel along x or y minus that origin, giving per-pixel step vectors. Depth is 1 because
        /// a single image is one slice.
        /// </summary>
        public static SpaceTransformation CreateHDF5SpaceTrans(ImageBase aImage)
        {
            var cubeSize = new CubeSize(aImage.ImageSize.Width, aImage.ImageSize.Height, 1);
            var viewPort = SpaceTransToViewPort3D(aImage.SpaceTrans);
            var origin = viewPort.ModelToWorld(0,0,0);
            var directionX = viewPort.ModelToWorld(1,0,0);
            var directionY = viewPort.ModelToWorld(0, 1, 0);

            return new SpaceTransformation(cubeSize, origin.ToArray(), (directionX - origin).ToArray(), (directionY - origin).ToArray());
        }

        /// <summary>
        /// The stack needs at least two images, since element 1 is indexed directly. Size, origin
        /// and in-plane steps come from the first image. The z step is the origin of the second
        /// image minus the origin of the first, and that one step is applied to the whole stack
        /// depth.
        /// </summary>
        public static SpaceTransformation CreateHDF5StackTrans(TDImage[] aStack)
        {
            var firstImage = aStack.First();
            var secondImage = aStack[1];
            var count = aStack.Count();
            var viewPort1 = SpaceTransToViewPort3D(firstImage.SpaceTrans);
            var viewPort2 = SpaceTransToViewPort3D(secondImage.SpaceTrans);
            
            var origin1 = viewPort1.ModelToWorld(0, 0, 0);
            var directionX1 = viewPort1.ModelToWorld(1, 0, 0);
            var directionY1 = viewPort1.ModelToWorld(0, 1, 0);

            var origin2 = viewPort2.ModelToWorld(0, 0, 0);
            
            var cubeSize = new CubeSize(firstImage.ImageSize.Width, firstImage.ImageSize.Height, count);
            return new SpaceTransformation(cubeSize, origin1.ToArray(), (directionX1 - origin1).ToArray(), (directionY1 - origin1).ToArray(), (origin2 - origin1).ToArray());

        }
    }
}
