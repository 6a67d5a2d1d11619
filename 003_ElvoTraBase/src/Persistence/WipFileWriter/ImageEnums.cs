namespace ElvoTra.Base.Persistence.WipFileWriter
{
	/// <summary>
	/// see wTDSDataUtilities
	/// </summary>
	internal enum TUnitKind 
	{ 
		ukNone,
		ukSpace,
		ukSpectral,
		ukTime,
		ukZValue,
		ukFrequency,
		ukInverseSpace,
		ukPhase
	};

	/// <summary>
	/// see wTDSDataUtilities
	/// </summary>
	internal enum TDataFieldKind
	{ 
		/// <summary>
		/// The explicit codes are file type identifiers and must not be renumbered.
		/// </summary>
		dfkInt = 2,
		dfkSmallInt = 3,
		dfkWord = 6,
		dfkBoolean = 8,
		dfkFloat = 9 
	}


}
