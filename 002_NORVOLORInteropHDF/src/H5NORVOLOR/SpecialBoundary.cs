/*
 * Describes a special grain boundary (a phase index, a 3-component axis, an angle and a maximum
 * deviation angle, plus an optional color and line thickness) and moves it to and from an HDF5
 * file. PopulateSpecialBoundariesGroup adds one numbered subgroup per boundary to an in-memory
 * HDF5Group tree, and ReadSpecialBoundaries rebuilds the boundaries from the named subgroups of an
 * open file. Both sides use the same dataset names and shapes.
 */
using NORVOLOR.HDF5;
using NORVOLOR.Interop.HDF.HDF5;
using System.Collections.Generic;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    /// <summary>
    /// Class representing a special Grain Boundary with Miller indices for a reference lattice frame (xyz) or Euler Angles for the lattice frame.
    /// </summary>
    public class SpecialBoundary
    {
        public SpecialBoundary(byte phaseIndex, float[] axis, float angle, float maxDeviationAngle)
        {
            if (phaseIndex < 0)
            {
                throw new H5NORVOLORException("Index must be greater or equal to 0");
            }

            if (axis == null)
            {
                throw new H5NORVOLORException("Axis array is null");
            }

            // The axis must have three entries, because the writer indexes Axis[0] to Axis[2]
            // directly.
            if (axis.GetLength(0) != 3)
            {
                throw new H5NORVOLORException(string.Format("Axis array length must be 3, but it is {0}", axis.GetLength(0)));
            }

            // The maximum deviation angle must not be negative; the angle itself is not
            // range-checked.
            if (maxDeviationAngle < 0)
            {
                throw new H5NORVOLORException("Deviation angle must be greater or equal to 0");
            }

            PhaseIndex = phaseIndex;
            Axis = axis;
            Angle = angle;
            MaximumDeviationAngle = maxDeviationAngle;
        }

        /// <summary>
        /// The base constructor's checks run first, then color and line thickness are validated.
        /// Color needs exactly three bytes and the thickness must be at least 0.
        /// </summary>
        public SpecialBoundary(byte phaseIndex, float[] axis, float angle, float maxDeviationAngle, byte[] color, int lineThickness) :
            this(phaseIndex, axis, angle, maxDeviationAngle)
        {
            if (color == null)
            {
                throw new H5NORVOLORException("Color array is null");
            }

            if (color.GetLength(0) != 3)
            {
                throw new H5NORVOLORException(string.Format("Color array length must be 3, but it is {0}", color.GetLength(0)));
            }

            if (lineThickness < 0)
            {
                throw new H5NORVOLORException("Line thickness must be greater or equal to 0");
            }

            Color = color;
            LineThickness = lineThickness;
        }


        public byte PhaseIndex { get; }
        public float[] Axis { get; }
        public float Angle { get; }
        public float MaximumDeviationAngle { get; }
        /// <summary>
        /// The setters do not repeat the constructor's color and thickness checks; a Color of any
        /// length other than three is not written.
        /// </summary>
        public byte[] Color { get; set; }
        public int? LineThickness { get; set; }


        /// <summary>
        /// Subgroups are named 1, 2, 3 and so on in enumeration order, not by phase index. For
        /// example, two boundaries of phase 5 become "/1" and "/2", and each stores 5 in its Phase
        /// dataset.
        /// </summary>
        internal static void PopulateSpecialBoundariesGroup(ref HDF5Group specialBoundariesGroup, IEnumerable<SpecialBoundary> specialBoundaries)
        {
            int index = 1;
            foreach (SpecialBoundary sb in specialBoundaries)
            {
                HDF5Group sbGroup = specialBoundariesGroup.AddGroup("/" + index);
                sbGroup.AddDataset("/Phase", new byte[] { sb.PhaseIndex });
                sbGroup.AddDataset("/Axis", new float[,] { { sb.Axis[0], sb.Axis[1], sb.Axis[2] } });
                sbGroup.AddDataset("/Angle", new float[] { sb.Angle })
                       .AddAttribute("Unit", "rad");
                sbGroup.AddDataset("/Maximum Deviation Angle", new float[] { sb.MaximumDeviationAngle })
                       .AddAttribute("Unit", "rad");

                // The optional datasets are added only when set, so ReadSpecialBoundaries can
                // treat a missing dataset as unset.
                if (sb.Color != null && sb.Color.Length == 3)
                {
                    sbGroup.AddDataset("/Color", new byte[,] { { sb.Color[0], sb.Color[1], sb.Color[2] } });
                }

                if (sb.LineThickness.HasValue)
                {
                    sbGroup.AddDataset("/Line Thickness", new int[] { sb.LineThickness.Value });
                }

                ++index;
            }
        }

        /// <summary>
        /// Boundaries are returned in sbNames order. Phase, Axis, Angle and Maximum Deviation Angle
        /// are required and throw if they cannot be read, while Color and Line Thickness are
        /// optional.
        /// </summary>
        internal static IReadOnlyList<SpecialBoundary> ReadSpecialBoundaries(long hdf5FileId, string path, IEnumerable<string> sbNames)
        {
            List<SpecialBoundary> sbs = new List<SpecialBoundary>();
            foreach (string name in sbNames)
            {
                string sbPath = path + "/" + name;

                byte[] index = new byte[1];
                HDF5Dataset dataset = new HDF5Dataset("/Phase", index);
                if (!dataset.Read(hdf5FileId, sbPath))
                {
                    throw new H5NORVOLORException(string.Format("Failed to read special boundary {0} Phase index", name));
                }

                float[,] axis = new float[1, 3];
                dataset = new HDF5Dataset("/Axis", axis);
                if (!dataset.Read(hdf5FileId, sbPath))
                {
                    throw new H5NORVOLORException(string.Format("Failed to read special boundary {0} Axis", name));
                }

                float[] angle = new float[1];
                dataset = new HDF5Dataset("/Angle", angle);
                if (!dataset.Read(hdf5FileId, sbPath))
                {
                    throw new H5NORVOLORException(string.Format("Failed to read special boundary {0} Angle", name));
                }

                float[] deviation = new float[1];
                dataset = new HDF5Dataset("/Maximum Deviation Angle", deviation);
                if (!dataset.Read(hdf5FileId, sbPath))
                {
                    throw new H5NORVOLORException(string.Format("Failed to read special boundary {0} Maximum Deviation Angle", name));
                }

                // The four-argument constructor is used here, and the optional values are applied
                // afterwards through the setters.
                SpecialBoundary sb = new SpecialBoundary(index[0], new float[] { axis[0, 0], axis[0, 1], axis[0, 2] }, angle[0], deviation[0]);

                byte[,] color = new byte[1, 3];
                dataset = new HDF5Dataset("/Color", color);
                if (dataset.Read(hdf5FileId, sbPath))
                {
                    sb.Color = new byte[] { color[0, 0], color[0, 1], color[0, 2] };
                }

                int[] thickness = new int[1];
                dataset = new HDF5Dataset("/Line Thickness", thickness);
                if (dataset.Read(hdf5FileId, sbPath))
                {
                    sb.LineThickness = thickness[0];
                }

                sbs.Add(sb);
            }

            return sbs;
        }
    }
}
