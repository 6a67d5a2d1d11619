/*
 * Maps each EDS data type to the HDF5 group path that holds its X-ray images, giving one fixed
 * path per supported value, each starting with a slash.
 */
namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    // Helper extension methods for the EdsDataType enum
    internal static class EdsDataTypeExtensions
    {
        internal static string GetXRayImagesGroupName(this EdsDataType type)
        {
            switch (type)
            {
                case EdsDataType.PeakArea:
                    return "/Peak Area";
                case EdsDataType.WindowIntegral:
                    return "/Window Integral";
                case EdsDataType.Composition:
                    return "/Composition";
                case EdsDataType.CompositionSigma:
                    return "/Composition Sigma";
                case EdsDataType.KRatio:
                    return "/K Ratio";
                case EdsDataType.ApparentConcentration:
                    return "/Apparent Concentration";
                // Any other value, including an integer cast to the enum that is not listed above,
                // throws H5NORVOLORException naming the type.
                default:
                    throw new H5NORVOLORException(string.Format("No matching X-ray images group name found for EDS data type {0}", type.ToString()));
            }
        }
    }
}
