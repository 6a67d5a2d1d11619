using NORVOLOR.Interop.HDF.HDF5;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
	/// <summary>
	/// Position of the specimen stage. X and Y are always present; Z, tilt and rotation are
	/// optional and stay null when not known.
	/// </summary>
	public class StagePosition
	{
		public StagePosition(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Z, tilt and rotation are given here as non-nullable floats, so this overload always sets
		/// all three.
		/// </summary>
		public StagePosition(float x, float y, float z, float tilt, float rotation) :
			this(x, y)
		{
			Z = z;
			Tilt = tilt;
			Rotation = rotation;
		}

		/// <summary>
		/// X coordinate in mm
		/// </summary>
		public float X { get; }
		/// <summary>
		/// Y coordinate in mm
		/// </summary>
		public float Y { get; }
		/// <summary>
		/// Z coordinate in mm
		/// </summary>
		public float? Z { get; set; }
		/// <summary>
		/// Tilt angle in radians
		/// </summary>
		public float? Tilt { get; set; }
		/// <summary>
		/// Rotation angle in radians
		/// </summary>
		public float? Rotation { get; set; }

		/// <summary>
		/// Returns null when the stage group is missing or when either required X or Y dataset
		/// cannot be read. Missing Z, tilt or rotation only leaves those properties null.
		/// </summary>
		internal static StagePosition Read(long hdf5FileId, string parentGroupName)
		{
			// Group names start with a slash, so appending builds the full path, for example
			// "/EBSD/Header" plus "/Stage Position" gives "/EBSD/Header/Stage Position".
			string thisGroupName = parentGroupName + Constants.StagePositionGroupName;

			// If the group does not exist then return null
			if (!HDF5Group.Exists(hdf5FileId, thisGroupName))
				return null;

			// Read the required datasets; if successful then create the stage position
			float[] xData = new float[1];
			// Each value is stored as a one-element dataset, so a single-slot buffer is read and
			// element zero taken.
			HDF5Dataset xDataset = new HDF5Dataset(Constants.XDatasetName, xData);
			bool xSuccess = xDataset.Read(hdf5FileId, thisGroupName);

			float[] yData = new float[1];
			HDF5Dataset yDataset = new HDF5Dataset(Constants.YDatasetName, yData);
			bool ySuccess = yDataset.Read(hdf5FileId, thisGroupName);

			// Both reads are attempted before checking, so a failed X still lets Y be read; only
			// the combined result decides.
			if (!xSuccess || !ySuccess)
				return null;

			StagePosition sp = new StagePosition(xData[0], yData[0]);

			// No error checking is performed for the remaining
			// values because they are not required

			float[] zData = new float[1];
			HDF5Dataset zDataset = new HDF5Dataset(Constants.ZDatasetName, zData);
			if (zDataset.Read(hdf5FileId, thisGroupName))
				sp.Z = zData[0];

			float[] tiltData = new float[1];
			HDF5Dataset tiltDataset = new HDF5Dataset(Constants.TiltDatasetName, tiltData);
			if (tiltDataset.Read(hdf5FileId, thisGroupName))
				sp.Tilt = tiltData[0];

			float[] rotData = new float[1];
			HDF5Dataset rotDataset = new HDF5Dataset(Constants.RotationDatasetName, rotData);
			if (rotDataset.Read(hdf5FileId, thisGroupName))
				sp.Rotation = rotData[0];

			return sp;
		}

		/// <summary>
		/// Writes X and Y unconditionally and the optional values only when set, so a read back
		/// gives the same nullability. Units are written as attributes: millimetres for positions,
		/// radians for angles.
		/// </summary>
		internal void PopulateHDF5Group(ref HDF5Group parentGroup)
		{
			// Create the Stage Position group
			HDF5Group stageGroup = parentGroup.AddGroup(Constants.StagePositionGroupName);

			HDF5Dataset xDataset = stageGroup.AddDataset(Constants.XDatasetName, new float[] { this.X });
			xDataset.AddAttribute(Constants.UnitAttributeName, Constants.Millimetre);

			HDF5Dataset yDataset = stageGroup.AddDataset(Constants.YDatasetName, new float[] { this.Y });
			yDataset.AddAttribute(Constants.UnitAttributeName, Constants.Millimetre);

			// Optional values which are added if they exist
			if (Z.HasValue)
			{
				HDF5Dataset zDataset = stageGroup.AddDataset(Constants.ZDatasetName, new float[] { Z.Value });
				zDataset.AddAttribute(Constants.UnitAttributeName, Constants.Millimetre);
			}

			if (this.Tilt.HasValue)
			{
				HDF5Dataset tiltDataset = stageGroup.AddDataset(Constants.TiltDatasetName, new float[] { this.Tilt.Value });
				tiltDataset.AddAttribute(Constants.UnitAttributeName, Constants.Radian);
			}

			if (this.Rotation.HasValue)
			{
				HDF5Dataset rotDataset = stageGroup.AddDataset(Constants.RotationDatasetName, new float[] { this.Rotation.Value });
				rotDataset.AddAttribute(Constants.UnitAttributeName, Constants.Radian);
			}
		}
	}
}
