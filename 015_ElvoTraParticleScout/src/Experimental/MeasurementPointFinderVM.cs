/*
 * View model for the measurement point dialog. It holds two parameters and a custom border switch
 * as inputs, and the result image, point count and diameter text as outputs. A change to either
 * parameter or to the switch raises OnSettingsChanged, which MeasurementPointFinder answers by
 * reading GetSettings and calling SetResult. The output setters raise PropChanged only when the
 * value actually changes.
 */
using System;
using System.Windows.Input;
using OpenCvSharp;
using System.Windows.Media.Imaging;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm.MatHelper;
using System.Windows.Threading;

namespace ElvoTra.ParticleScout.Experimental
{
    public class MeasurementPointFinderVM : VMBase
    {
        #region Private fields

        private WriteableBitmap maskWithPoints;

        private int numberOfFoundPoints;
        private string circleDiameter;

        private bool setCustomBorder;

        #endregion

        #region Constructor

        public MeasurementPointFinderVM(ActionCommand aSaveCommandExecute)
        {
            // Labelled "1 /" because the particle area is divided by this value to give one
            // circle's area, as in CalculatePixelPerMicron.
            CircleRelativeToParticle = new IntParameter("Relative Circle Area 1 /", 1, 1000, 100);
            // Border in microns. The finder applies it only when SetCustomBorder is true and the
            // value is above zero.
            Border = new DoubleParameter("Border [μm]", 0, 1000, 0);

            CircleRelativeToParticle.SetIncrements(1, 1);
            Border.SetIncrements(1, 1);
            
            SaveImageCommand = aSaveCommandExecute;

            // One local function serves both parameters, so the single event fires for either.
            void settingsChanged() => OnSettingsChanged?.Invoke();
            CircleRelativeToParticle.OnParameterChanged += settingsChanged;
            Border.OnParameterChanged += settingsChanged;
        }

        #endregion

        #region Public events

        public event Action OnSettingsChanged;

        #endregion

        #region Public properties

        public IntParameter CircleRelativeToParticle { get; }

        public DoubleParameter Border { get; }

        public WriteableBitmap MaskWithPoints
        {
            get => maskWithPoints;
            set
            {
                if (maskWithPoints != value)
                {
                    maskWithPoints = value;
                    PropChanged(nameof(MaskWithPoints));
                }
            }
        }

        public int NumberOfFoundPoints
        {
            get => numberOfFoundPoints;
            set
            {
                if (numberOfFoundPoints != value)
                {
                    numberOfFoundPoints = value;
                    PropChanged(nameof(NumberOfFoundPoints));
                }
            }
        }

        public string CircleDiameter
        {
            get => circleDiameter;
            set
            {
                if (circleDiameter != value)
                {
                    circleDiameter = value;
                    PropChanged(nameof(CircleDiameter));
                }
            }
        }

        public bool SetCustomBorder
        {
            get => setCustomBorder;
            set
            {
                if (setCustomBorder != value)
                {
                    setCustomBorder = value;
                    PropChanged(nameof(SetCustomBorder));

                    // Toggling the switch also triggers a new search, because it changes which
                    // border the finder uses.
                    OnSettingsChanged?.Invoke();
                }
            }
        }

        public ICommand SaveImageCommand { get; }

        #endregion

        #region Public methods

        public MeasurementPointFinderSettings GetSettings()
        {
            return new MeasurementPointFinderSettings(CircleRelativeToParticle.Value, Border.Value);
        }

        public void SetResult(Mat aMask, int aNumberOfPoints, double aCircleDiameter)
        {
            // The current bitmap and the new Mat are handed to the converter. Its result is stored
            // through the setter, which notifies the view only when a different object comes back.
            MaskWithPoints = ImageConverter.ConvertToWriteableBitmap(MaskWithPoints, aMask);
            NumberOfFoundPoints = aNumberOfPoints;
            // The "F" fixed-point format gives two decimals, e.g. a 20 µm diameter shows as 20.00.
            CircleDiameter = aCircleDiameter.ToStringInvariant("F");            
        }
        #endregion
    }
}
