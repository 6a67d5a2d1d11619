/*
 * Holds the description of one crystallographic phase and moves it between memory and an HDF5
 * file. The constructor checks the required values, which are two 3-element lattice arrays and a
 * non-empty Laue group symbol. SetSpaceGroup sets the space group number and symbol as a pair, and
 * the other optional values go through public setters. PopulateHDF5Group adds one subgroup per
 * phase to an in-memory HDF5Group tree, and Read rebuilds the objects from the named phase
 * subgroups of an open file. Both methods use the same dataset names and shapes, so a change on
 * one side has to be made on the other too.
 */
using NORVOLOR.HDF5;
using NORVOLOR.Interop.HDF.HDF5;
using System.Collections.Generic;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    /// <summary>
    /// This object present information about phase in per phase basis. It is made as read-only objects
    /// since it shouldn't be modifiable outside of this library or the database it presents, i.e. 
    /// making it immutable makes sure that the data stays as it was them when it was created.
    /// </summary>
    public class PhaseInformation
    {
        /// <summary>
        /// Mendatory information about the phase.
        /// </summary>
        /// <param name="phaseIndex"></param>
        /// <param name="phaseName"></param>
        /// <param name="reference"></param>
        /// <param name="laueGroupNumber"></param>
        /// <param name="laueGroupSymbol"></param>
        /// <param name="latticeAngles">Angles in radians</param>
        /// <param name="laticeDimensions">Dimensions in angstroms</param>
        public PhaseInformation(byte phaseIndex, string phaseName, string reference,
            int laueGroupNumber, string laueGroupSymbol, float[] latticeAngles, float[] laticeDimensions)
        {
            // Each lattice array must hold exactly three values, because PopulateHDF5Group and
            // Equals index entries 0 to 2 without further checks.
            if (latticeAngles == null)
            {
                throw new H5NORVOLORException("LatticeAngles array is null");
            }

            if (latticeAngles.GetLength(0) != 3)
            {
                throw new H5NORVOLORException(string.Format("LatticeAngles array length must be 3, but it is {0}", latticeAngles.GetLength(0)));
            }

            if (laticeDimensions == null)
            {
                throw new H5NORVOLORException("LaticeDimensions array is null");
            }

            if (laticeDimensions.GetLength(0) != 3)
            {
                throw new H5NORVOLORException(string.Format("LaticeDimensions array length must be 3, but it is {0}", laticeDimensions.GetLength(0)));
            }

            // Read relies on this check: a Laue Group dataset whose Symbol attribute is missing or
            // empty makes the rebuilt object fail here.
            if (string.IsNullOrEmpty(laueGroupSymbol))
            {
                throw new H5NORVOLORException("LaueGroupNumber is defined but LaueGroupSymbol is null or empty");
            }

            // The arrays are stored as passed, not copied, so a caller that keeps its own
            // reference can still change their contents.
            PhaseIndex = phaseIndex;
            PhaseName = phaseName;
            Reference = reference;
            LaueGroupNumber = laueGroupNumber;
            LaueGroupSymbol = laueGroupSymbol;
            LatticeAngles = latticeAngles;
            LatticeDimensions = laticeDimensions;
        }

        /// <summary>
        /// The number and symbol are set together, so a non-null SpaceGroupNumber always comes with
        /// a non-empty symbol when set this way.
        /// </summary>
        public void SetSpaceGroup(int spaceGroupNumber, string spaceGroupSymbol)
        {
            if (string.IsNullOrEmpty(spaceGroupSymbol))
            {
                throw new H5NORVOLORException("SpaceGroupNumber is defined but SpaceGroupSymbol is null or empty");
            }

            SpaceGroupNumber = spaceGroupNumber;
            SpaceGroupSymbol = spaceGroupSymbol;
        }


        public byte PhaseIndex { get; }
        public string PhaseName { get; }
        public string Reference { get; }
        public int LaueGroupNumber { get; }
        public string LaueGroupSymbol { get; }
        public float[] LatticeAngles { get; }
        public float[] LatticeDimensions { get; }
        public int? SpaceGroupNumber { get; private set; }
        public string SpaceGroupSymbol { get; private set; }
        /// <summary>
        /// Color is written to the file only when it holds exactly three bytes; any other length is
        /// silently left out.
        /// </summary>
        public byte[] Color { get; set; }
        public int? NumberReflectors { get; set; }
        public int? DatabaseId { get; set; }
        public int? PhaseId { get; set; }
        public int? GroupId { get; set; }
        public string PseudoSymmetry { get; set; }
        public string EdsReferenceSpectrum { get; set; }

        /// <summary>
        /// Only the tree is built here, under the name of each phase index; nothing is written to a
        /// file in this method.
        /// </summary>
        internal static void PopulateHDF5Group(ref HDF5Group phasesGroup, IEnumerable<PhaseInformation> phases)
        {
            foreach (PhaseInformation phase in phases)
            {
                // Null entries in the sequence are skipped and produce no subgroup.
                if (phase != null)
                {
                    HDF5Group phaseGroup = phasesGroup.AddGroup("/" + phase.PhaseIndex);
                    phaseGroup.AddDataset("/Phase Name", new string[] { phase.PhaseName });
                    phaseGroup.AddDataset("/Reference", new string[] { phase.Reference });
                    // The lattice values are stored as 1x3 two-dimensional arrays, matching the
                    // float[1, 3] buffers that Read fills.
                    phaseGroup.AddDataset("/Lattice Angles", new float[,] { { phase.LatticeAngles[0], phase.LatticeAngles[1], phase.LatticeAngles[2] } })
                              .AddAttribute("Unit", "rad");
                    phaseGroup.AddDataset("/Lattice Dimensions", new float[,] { { phase.LatticeDimensions[0], phase.LatticeDimensions[1], phase.LatticeDimensions[2] } })
                              .AddAttribute("Unit", "angstrom");
                    phaseGroup.AddDataset("/Laue Group", new int[] { phase.LaueGroupNumber })
                              .AddAttribute("Symbol", phase.LaueGroupSymbol);

                    // Each optional value gets its dataset only when it is set, so a missing
                    // dataset in the file means "not set" when read back.
                    if (phase.SpaceGroupNumber.HasValue)
                    {
                        phaseGroup.AddDataset("/Space Group", new int[] { phase.SpaceGroupNumber.Value })
                                  .AddAttribute("Symbol", phase.SpaceGroupSymbol);
                    }

                    if (phase.NumberReflectors.HasValue)
                    {
                        phaseGroup.AddDataset("/Number Reflectors", new int[] { phase.NumberReflectors.Value });
                    }

                    if (phase.Color != null && phase.Color.Length == 3)
                    {
                        phaseGroup.AddDataset("/Color", new byte[,] { { phase.Color[0], phase.Color[1], phase.Color[2] } });
                    }

                    if (phase.DatabaseId.HasValue)
                    {
                        phaseGroup.AddDataset("/Database Id", new int[] { phase.DatabaseId.Value });
                    }

                    if (phase.PhaseId.HasValue)
                    {
                        phaseGroup.AddDataset("/Phase Id", new int[] { phase.PhaseId.Value });
                    }

                    if (phase.GroupId.HasValue)
                    {
                        phaseGroup.AddDataset("/Phase Group Id", new int[] { phase.GroupId.Value });
                    }

                    if (!string.IsNullOrEmpty(phase.PseudoSymmetry))
                    {
                        phaseGroup.AddDataset("/Pseudo Symmetry", new string[] { phase.PseudoSymmetry });
                    }

                    if (!string.IsNullOrEmpty(phase.EdsReferenceSpectrum))
                    {
                        phaseGroup.AddDataset("/Reference Spectrum", new string[] { phase.EdsReferenceSpectrum });
                    }

                }
            }
        }

        /// <summary>
        /// Phases are returned in the order of phasesNames, and each name is a subgroup under
        /// phasesGroupPath. Missing required datasets throw, while missing optional ones leave the
        /// property unset.
        /// </summary>
        internal static IReadOnlyList<PhaseInformation> Read(long hdf5FileId, string phasesGroupPath, IEnumerable<string> phasesNames)
        {
            List<PhaseInformation> phases = new List<PhaseInformation>();

            foreach (string name in phasesNames)
            {
                string phasePath = phasesGroupPath + "/" + name;

                string[] phaseName = new string[1];
                HDF5Dataset dataset = new HDF5Dataset("/Phase Name", phaseName);
                if (!dataset.Read(hdf5FileId, phasePath))
                {
                    throw new H5NORVOLORException(string.Format("Failed to read phase {0} name", name));
                }

                string[] phaseReference = new string[1];
                dataset = new HDF5Dataset("/Reference", phaseReference);
                if (!dataset.Read(hdf5FileId, phasePath))
                {
                    throw new H5NORVOLORException(string.Format("Failed to read phase {0} reference", name));
                }

                int[] lgNumbers = new int[1];
                dataset = new HDF5Dataset("/Laue Group", lgNumbers);
                // The Symbol attribute is registered before the read, and its value is then taken
                // from Attributes[0], the only attribute added.
                dataset.AddAttribute("Symbol", string.Empty);
                if (!dataset.Read(hdf5FileId, phasePath))
                {
                    throw new H5NORVOLORException(string.Format("Failed to read phase {0} Laue group number or symbol", name));
                }
                string lgSymbol = dataset.Attributes[0].Value as string;

                // Each 1x3 buffer is flattened into a new 3-element array for the constructor.
                float[,] latticeAngles = new float[1, 3];
                dataset = new HDF5Dataset("/Lattice Angles", latticeAngles);
                if (!dataset.Read(hdf5FileId, phasePath))
                {
                    throw new H5NORVOLORException(string.Format("Failed to read phase {0} lattice angles", name));
                }

                float[,] latticeDimensions = new float[1, 3];
                dataset = new HDF5Dataset("/Lattice Dimensions", latticeDimensions);
                if (!dataset.Read(hdf5FileId, phasePath))
                {
                    throw new H5NORVOLORException(string.Format("Failed to read phase {0} lattice dimensions", name));
                }

                // The phase index comes from the subgroup name, not from a dataset. For example,
                // "2" gives 2, while "300" or a non-numeric name fails the parse and gives 0.
                byte.TryParse(name, out byte phaseIndex);
                PhaseInformation pi = new PhaseInformation(phaseIndex, phaseName[0], phaseReference[0], lgNumbers[0], lgSymbol,
                    new float[] { latticeAngles[0, 0], latticeAngles[0, 1], latticeAngles[0, 2] },
                    new float[] { latticeDimensions[0, 0], latticeDimensions[0, 1], latticeDimensions[0, 2] });

                int[] spacegroup = new int[1];
                dataset = new HDF5Dataset("/Space Group", spacegroup);
                dataset.AddAttribute("Symbol", string.Empty);
                // For optional datasets a failed read is not an error; the property simply stays
                // null.
                if (dataset.Read(hdf5FileId, phasePath))
                {
                    // The private setters can be used here because Read is inside the class, which
                    // lets it bypass SetSpaceGroup's symbol check.
                    pi.SpaceGroupNumber = spacegroup[0];
                    pi.SpaceGroupSymbol = dataset.Attributes[0].Value as string;
                }

                // Each optional integer gets a new one-element buffer, so a value from an earlier
                // read is never carried over.
                spacegroup = new int[1];
                dataset = new HDF5Dataset("/Number Reflectors", spacegroup);
                if (dataset.Read(hdf5FileId, phasePath))
                {
                    pi.NumberReflectors = spacegroup[0];
                }

                byte[,] color = new byte[1, 3];
                dataset = new HDF5Dataset("/Color", color);
                if (dataset.Read(hdf5FileId, phasePath))
                {
                    pi.Color = new byte[] { color[0, 0], color[0, 1], color[0, 2] };
                }

                spacegroup = new int[1];
                dataset = new HDF5Dataset("/Database Id", spacegroup);
                if (dataset.Read(hdf5FileId, phasePath))
                {
                    pi.DatabaseId = spacegroup[0];
                }

                spacegroup = new int[1];
                dataset = new HDF5Dataset("/Phase Id", spacegroup);
                if (dataset.Read(hdf5FileId, phasePath))
                {
                    pi.PhaseId = spacegroup[0];
                }

                spacegroup = new int[1];
                dataset = new HDF5Dataset("/Phase Group Id", spacegroup);
                if (dataset.Read(hdf5FileId, phasePath))
                {
                    pi.GroupId = spacegroup[0];
                }

                string[] str = new string[1];
                dataset = new HDF5Dataset("/Pseudo Symmetry", str);
                if (dataset.Read(hdf5FileId, phasePath))
                {
                    pi.PseudoSymmetry = str[0];
                }

                string[] str2 = new string[1];
                dataset = new HDF5Dataset("/Reference Spectrum", str2);
                if (dataset.Read(hdf5FileId, phasePath))
                {
                    pi.EdsReferenceSpectrum = str2[0];
                }

                // The object is added only after every optional dataset has been tried.
                phases.Add(pi);
            }

            return phases;
        }

        /// <summary>
        /// Two phases are equal when every property matches by value: strings by content, arrays
        /// element by element, and nullable numbers where two nulls count as equal.
        /// </summary>
        public override bool Equals(object phaseInformation)
        {
            if (!(phaseInformation is PhaseInformation other))
            {
                return false;
            }

            if (other.PhaseIndex != PhaseIndex || other.PhaseName != PhaseName || other.Reference != Reference ||
                other.LaueGroupNumber != LaueGroupNumber || other.LaueGroupSymbol != LaueGroupSymbol)
            {
                return false;
            }

            // Only the other object's lattice arrays are checked for null and length; this
            // object's arrays are taken to have passed the constructor check.
            if (other.LatticeAngles == null || other.LatticeAngles.Length != 3)
            {
                return false;
            }

            if (other.LatticeDimensions == null || other.LatticeDimensions.Length != 3)
            {
                return false;
            }

            for (int i = 0; i < 3; i++)
            {
                if (other.LatticeAngles[i] != LatticeAngles[i] || other.LatticeDimensions[i] != LatticeDimensions[i])
                {
                    return false;
                }
            }

            // A null Color equals only another null Color. Otherwise the other Color must have
            // exactly three bytes that match.
            if (Color == null)
            {
                if (other.Color != null)
                {
                    return false;
                }
            }
            else
            {
                if (other.Color == null || other.Color.Length != 3)
                {
                    return false;
                }

                for (int i = 0; i < 3; i++)
                {
                    if (other.Color[i] != Color[i])
                    {
                        return false;
                    }
                }
            }

            // Comparing nullable ints treats null and null as equal, and null and any value as
            // unequal.
            if (other.SpaceGroupNumber != SpaceGroupNumber || other.NumberReflectors != NumberReflectors ||
                other.DatabaseId != DatabaseId || other.PhaseId != PhaseId || other.GroupId != GroupId)
            {
                return false;
            }

            // The comparison is needed only when at least one side is non-null; two null symbols
            // are equal.
            if (other.SpaceGroupSymbol != null || SpaceGroupSymbol != null)
            {
                if (other.SpaceGroupSymbol != SpaceGroupSymbol)
                {
                    return false;
                }
            }

            if (other.PseudoSymmetry != null || PseudoSymmetry != null)
            {
                if (other.PseudoSymmetry != PseudoSymmetry)
                {
                    return false;
                }
            }

            if (other.EdsReferenceSpectrum != null || EdsReferenceSpectrum != null)
            {
                if (other.EdsReferenceSpectrum != EdsReferenceSpectrum)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
