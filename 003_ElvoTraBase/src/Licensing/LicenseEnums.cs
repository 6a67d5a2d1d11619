/*
 * Licensing enumerations: the features a license can cover, the software kinds that can be
 * requested, and the modes of a temporary license.
 */
namespace ElvoTra.Base.Licensing
{
	/// <summary>
	/// The 59 members have implicit values 0 to 58 in declaration order, so inserting or reordering
	/// members changes the numeric value of every later member.
	/// </summary>
	public enum LicenseFeature
	{
		ElvoTraParticleScout,
		ElvoTraTrueMatch,
		ElvoTraProject,
		ElvoTraControl,
		ElvoTraProjectPlus,
		ElvoTraProjectSEM,
		ElvoTraProjectSupport,
		ElvoTraProjectStrobeLock,
		ElvoTraControlSupport,
		UserManagement,
		ASCIIImport,
		BinaryImport,
		SaveCompatible,
		PFMMode,
		PFMModeBasic,
		Lithography,
		ScanTableAutoTilt,
		LiftMode,
		EFMMode,
		KelvinProbe,
		CrossTableScanning,
		COMAutomation,
		WorkflowManager,
		/// <summary>
		/// The DropAction members form one contiguous block, from DropActionStartRaman (23) to
		/// DropActionStackExport (55).
		/// </summary>
		DropActionStartRaman,
		DropActionStartAFM,
		DropActionAverageSpectrum,
		DropActionAdvancedGraphAverage,
		DropActionGraphSmoothing,
		DropActionGraphBackgroundSubtraction,
		DropActionGraphIntensityCorrection,
		DropActionFilterViewer,
		DropActionBasisAnalysis,
		DropActionTrueComponentAnalysis,
		DropActionInverseBasisAnalysis,
		DropActionDemixer,
		DropActionFitting,
		DropActionRamanTV,
		DropActionClusterAnalysis,
		DropActionNMF,
		DropActionPCA,
		DropActionCRR,
		DropActionGraphRepair,
		DropActionCalculator,
		DropActionDataBinning,
		DropActionDataStitching,
		DropActionImageTransformAndOverlay,
		DropActionImageBackgroundSubtraction,
		DropActionImageStatistics,
		DropActionImageCrossSection,
		DropActionImageCombination,
		DropActionImageCorrelation,
		DropActionImageFilter,
		DropActionImageFourierFilter,
		DropActionImageRepair,
		DropActionStackMaxAdd,
		DropActionStackExport,
		PlusRequest,
		SpectroscopyBase,
		ParticleAnalysis
	}

	public enum RequestedSoftwareKind
	{
		ElvoTraProject,
		ElvoTraProjectPlus,
		Desktop
	}

	/// <summary>
	/// Implicit values: Installable is 0, CanBeValidAndInstallable is 1, CanBeValid is 2.
	/// </summary>
	public enum TemporaryLicenseMode
	{
		Installable,
		CanBeValidAndInstallable,
		CanBeValid
	}
}
