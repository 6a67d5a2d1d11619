/*
 * Holds the comparison settings the user can change and the texts shown for one single comparison.
 * The algorithm defaults to Pearson's correlation with shift correction on, and each text setter
 * raises a change only when the value differs.
 */
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
  public class SingleComparisonVM : VMBase
  {
		public EnumParameter<HQIKind> HQIAlgorithm { get; } = new EnumParameter<HQIKind>("HQI Algorithm", HQIKind.PearsonsCorrelation);

		public BoolParameter UseShiftCorrection { get; } = new BoolParameter("Use Shift Correction", true);

		public string CurrentHQIText
		{
			get { return currentHQIText; }
			set
			{
				if (currentHQIText != value)
				{
					currentHQIText = value;
					PropChanged(nameof(CurrentHQIText));
				}
			}
		} private string currentHQIText;

		public string BestShiftText
		{
			get { return bestShiftText; }
			set
			{
				if (bestShiftText != value)
				{
					bestShiftText = value;
					PropChanged(nameof(BestShiftText));
				}
			}
		} private string bestShiftText;


		public ActionCommand ExportSingleComparisonCommand { get; set; }
	}
}
