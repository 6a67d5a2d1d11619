/*
 * Gives, for each supported rotation correction order, how many fit values and how many value
 * pairs it uses. Each pair count is half the fit count (1/2, 2/4, 5/10).
 */
namespace ElvoTra.SpectrographMath
{
    public static class UHTSRotationCorrectionOrderHelper
    {
        public static int GetNumberOfFitParameter(UHTSRotationCorrectionOrder aOrder)
        {
            switch (aOrder)
            {
                case UHTSRotationCorrectionOrder.FirstOrder:
                    return 2;
                case UHTSRotationCorrectionOrder.SecondOrder:
                    return 4;
                case UHTSRotationCorrectionOrder.FifthOrder:
                    return 10;
                default:
                    // Any order not listed reports zero for both counts instead of throwing.
                    return 0;
            }
        }

        public static int GetNumberOfParameterPairs(UHTSRotationCorrectionOrder aOrder)
        {
            switch (aOrder)
            {
                case UHTSRotationCorrectionOrder.FirstOrder:
                    return 1;
                case UHTSRotationCorrectionOrder.SecondOrder:
                    return 2;
                case UHTSRotationCorrectionOrder.FifthOrder:
                    return 5;
                default:
                    return 0;
            }
        }
    }
}
