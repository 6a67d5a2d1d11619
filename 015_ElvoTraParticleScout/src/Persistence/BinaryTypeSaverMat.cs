/*
 * Stores an OpenCV Mat in the binary persistence format as a small header followed by raw pixel
 * bytes, and rebuilds it on load. Save writes the format version, a type ID from the
 * supported-type table, width and height, then width*height*bytes-per-pixel bytes. Load reads the
 * same fields in the same order, checks them, allocates a Mat of that size and type and fills its
 * buffer directly. Only the Mat types listed in supportedMatTypes can pass through in either
 * direction.
 */
using ElvoTra.Base.Persistence.PersistenceBinary;
using System;
using System.Collections.Generic;
using ElvoTra.Base;
using OpenCvSharp;

namespace ElvoTra.ParticleScout.Persistence
{
    public class BinaryTypeSaverMat : IBinaryCustomTypeSaver
    {
        public object Load(IFileAccessViaDataPointer fileAccess)
        {
            // Version and type ID are both read before any check because Save writes them as the
            // first two ints.
            var version = fileAccess.ReadInt();

            var typeId = fileAccess.ReadInt();

            if (version != binaryTypeSaverMatVersion)
            {
                throw new BinaryTypeSaverMatExcpetion("Unsupported Mat file Version: " + version.ToString());
            }

            var typeDescription = getTypeDescription(typeId);

            var width = fileAccess.ReadInt();
            var height = fileAccess.ReadInt();

            if (width < 0 || height < 0)
            {
                throw new BinaryTypeSaverMatExcpetion("Invalid Mat size: " + width.ToString() + " x " + height.ToString());
            }

            // Long arithmetic keeps large images from overflowing int; for example, 640 x 480 with
            // 3 bytes per pixel gives 921600 bytes.
            var lengthBytes = (long)width * (long)height * typeDescription.BytesPerPixel;

            var mat = new Mat(new OpenCvSharp.Size(width, height), typeDescription.MatType);

            // Reading straight into mat.Data needs one contiguous buffer of exactly lengthBytes.
            // The Mat is disposed before throwing so that its native memory is released.
            if (!mat.IsContinuous() || (long)mat.Total() * mat.ElemSize() != lengthBytes)
            {
                mat.Dispose();
                throw new BinaryTypeSaverMatExcpetion("Mat size does not match data length: " + width.ToString() + " x " + height.ToString());
            }
            fileAccess.ReadFromFileWriteToDataPointer(mat.Data, lengthBytes);

            return mat;
        }

        public void Save(IFileAccessViaDataPointer fileAccess, object aObject)
        {
            var mat = ((Mat)aObject);
            var typeDescription = getTypeDescription(mat);

            fileAccess.WriteInt(binaryTypeSaverMatVersion);

            fileAccess.WriteInt(typeDescription.ID);

            fileAccess.WriteInt(mat.Width);
            fileAccess.WriteInt(mat.Height);
            var lengthBytes = (long)mat.Width * (long)mat.Height * typeDescription.BytesPerPixel;

            // A non-continuous Mat, such as a submatrix view, has gaps between rows, so it is
            // cloned into a compact buffer. The finally block disposes only that clone and never
            // the caller's Mat.
            var continuousMat = mat.IsContinuous() ? mat : mat.Clone();
            try
            {
                fileAccess.WriteToFileFromDataPointer(continuousMat.Data, lengthBytes);
            }
            finally
            {
                if (!ReferenceEquals(continuousMat, mat))
                {
                    continuousMat.Dispose();
                }
            }
        }

        public Type GetObjectType()
        {
            return typeof(Mat);
        }

        public Guid GetUniqueTypeSaverIdentifier()
        {
            return typeGuid;
        }

        private static MatTypeDescription getTypeDescription(Mat aMat)
        {
            var typeDescription = supportedMatTypes.SingleOrNull(x => x.MatType == aMat.Type());

            if (typeDescription == null)
            {
                throw new BinaryTypeSaverMatExcpetion("Mat Type: " + aMat.Type().ToString() + " not supported");
            }

            return typeDescription;
        }

        private static MatTypeDescription getTypeDescription(int typeID)
        {
            var typeDescription = supportedMatTypes.SingleOrNull(x => x.ID == typeID);

            if (typeDescription == null)
            {
                throw new BinaryTypeSaverMatExcpetion("Unknown Type ID: " + typeID.ToString());
            }

            return typeDescription;
        }

        private static readonly int binaryTypeSaverMatVersion = 1;
        private static readonly Guid typeGuid = new Guid("CD4E7390-652B-42AC-8FA0-609595F5DB5C");
        /// <summary>
        /// Save writes the ID and Load looks it up, so existing entries must keep their numbers.
        /// BytesPerPixel must match the element size of MatType, or the size check in Load fails.
        /// </summary>
        private static readonly List<MatTypeDescription> supportedMatTypes = new List<MatTypeDescription>
        {
            new MatTypeDescription(1, MatType.CV_8UC3, 3),
            new MatTypeDescription(2, MatType.CV_8UC1, 1)
        };

        private class MatTypeDescription
        {
            public MatTypeDescription(int aID, MatType aMatType, byte aBytesPerPixel)
            {
                this.ID = aID;
                this.MatType = aMatType;
                this.BytesPerPixel = aBytesPerPixel;
            }

            public int ID { get; }

            public MatType MatType { get; }

            public byte BytesPerPixel { get; }
        }
    }
}
