/*
 * Turns a per-element callback into the batch delegate SpectralDataAvailable. The constructor
 * stores the callback and builds ProcessSpectralData, which calls it once per element, in order,
 * passing the same sizex and sizey each time.
 */
namespace ElvoTra.SpectroscopyClient.Spectral_Data_Acquisition
{
    public class DataAcquisitionStrategy_ProcessSingleDataElementsInCallback
    {
        #region Construction -----------------------------------------------------------------------

        public DataAcquisitionStrategy_ProcessSingleDataElementsInCallback(ProcessSingleSpectralDataElement onSingleElement)
        {
            SingleElementCallback = onSingleElement;
            // The lambda reads the stored field when it runs, and an empty batch makes no
            // callback.
            ProcessSpectralData = (dataelements, sizex, sizey) =>
             {
                 foreach (var element in dataelements)
                 {
                     SingleElementCallback(element, sizex, sizey);
                 }
             };
        }

        #endregion

        #region Public Properties

        public readonly SpectralDataAvailable ProcessSpectralData;
        private readonly ProcessSingleSpectralDataElement SingleElementCallback;

        #endregion
    }
}
