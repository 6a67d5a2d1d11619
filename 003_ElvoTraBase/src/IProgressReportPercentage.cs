/*
 * One percentage progress report: a numeric value plus accompanying text.
 */
namespace ElvoTra.Base
{
    public interface IProgressReportPercentage
    {
        double Percentage { get; }
        string Text { get; }
    }
}
