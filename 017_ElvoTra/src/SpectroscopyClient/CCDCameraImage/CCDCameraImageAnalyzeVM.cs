/*
 * Holds the bindable state of an image analysis panel: a flag that switches analysis on, a flag
 * for showing points that starts out true, and three result texts. Every setter compares with the
 * stored value and calls PropChanged only on a real change, so assigning the same value again
 * raises no notification. ClearAllStrings blanks the three texts together through those setters
 * and leaves the two flags untouched.
 */
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.CCDCameraImage
{
    public class CCDCameraImageAnalyzeVM : VMBase
    {
        private bool analyzeImage;
        /// <summary>
        /// Starts true, so points are shown until a binding or caller turns them off.
        /// </summary>
        private bool showPoints = true;
        private string analyzeNumPointsString;
        private string analyzeMiddlePointString;
        private string analyzeYMinMaxString;

        /// <summary>
        /// Resets all string properties
        /// </summary>
        public void ClearAllStrings()
        {
            AnalyzeNumPointsString = null;
            AnalyzeMiddlePointString = null;
            AnalyzeYMinMaxString = null;
        }

        public bool AnalyzeImage
        {
            get { return analyzeImage; }

            set
            {
                if (analyzeImage != value)
                {
                    analyzeImage = value;
                    PropChanged(nameof(AnalyzeImage));
                }
            }
        }

        public bool ShowPoints
        {
            get { return showPoints; }
            set
            {
                if (showPoints != value)
                {
                    showPoints = value;
                    PropChanged(nameof(ShowPoints));
                }
            }
        }

        public string AnalyzeNumPointsString
        {
            get { return analyzeNumPointsString; }

            set
            {
                if (analyzeNumPointsString != value)
                {
                    analyzeNumPointsString = value;
                    PropChanged(nameof(AnalyzeNumPointsString));
                }
            }
        }

        public string AnalyzeMiddlePointString
        {
            get { return analyzeMiddlePointString; }

            set
            {
                if (analyzeMiddlePointString != value)
                {
                    analyzeMiddlePointString = value;
                    PropChanged(nameof(AnalyzeMiddlePointString));
                }
            }
        }

        public string AnalyzeYMinMaxString
        {
            get { return analyzeYMinMaxString; }

            set
            {
                if (analyzeYMinMaxString != value)
                {
                    analyzeYMinMaxString = value;
                    PropChanged(nameof(AnalyzeYMinMaxString));
                }
            }
        }
    }
}
