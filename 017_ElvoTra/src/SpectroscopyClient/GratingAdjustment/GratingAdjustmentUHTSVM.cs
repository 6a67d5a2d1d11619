/*
 * Groups the parameters and commands a view binds to for adjusting a UHTS grating drive: relative
 * and absolute moves, zero setting, home-position search, TIM offset readout and storage,
 * encoder-disc analysis and an encoder reading test. The commands are settable properties without
 * initializers, so the code that creates this object has to assign the actions. The parameters are
 * created here and are read or filled by that code. The increase and decrease methods do no work
 * themselves and only raise events for a subscriber to handle.
 */
using System;
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    public class GratingAdjustmentUHTSVM : VMBase
    {
        #region properties
        
        public IntParameter UHTSMoveRelativeSteps { get; } = new IntParameter("Move Relative Steps", 1, 1000000, 5000);

        public ActionCommand UHTSMoveToAbsoluteZeroCommand { get; set; }

        public ActionCommand UHTSSetZeroCommand { get; set; }

        public ActionCommand UHTSMoveRelativeMinusCommand { get; set; }

        public ActionCommand UHTSMoveRelativePlusCommand { get; set; }

        public ActionCommand UHTSSetGratingOffset { get; set; }

        public ActionCommand UHTSSetGratingGamma { get; set; }

        public event Action OnIncreaseUHTSMoveRelativeSteps;
        /// <summary>
        /// Only forwards to OnIncreaseUHTSMoveRelativeSteps; with no subscriber the call has no
        /// effect, and the decrease method below behaves the same way.
        /// </summary>
        internal void IncreaseUHTSMoveRelativeSteps()
        {
            OnIncreaseUHTSMoveRelativeSteps?.Invoke();
        }
        
        public event Action OnDecreaseUHTSMoveRelativeSteps;
        internal void DecreaseUHTSMoveRelativeSteps()
        {
            OnDecreaseUHTSMoveRelativeSteps?.Invoke();
        }
        
        /// <summary>
        /// Uses the full int range, so the counter can go negative as well as positive.
        /// </summary>
        public IntParameter ResettableStepsCounter { get; } = new IntParameter("Resettable Steps Counter", int.MinValue, int.MaxValue, 0);

        public ActionCommand UHTSResetRelativeStepsCounter { get; set; }

        public StringParameter FindNullPositionResult { get; } = new StringParameter("Find Home-Pos Result");

        public ActionCommand UHTSFindHWNullPositionCommand { get; set; }

        public UnsignedIntParameter FindNullPositionStatus { get; } = new UnsignedIntParameter("Find Home-Pos Status");
        
        public UnsignedIntParameter StartupTIMOffset { get; } = new UnsignedIntParameter("Startup TIM Offset");
        
        public UnsignedIntParameter StoredTIMOffset { get; } = new UnsignedIntParameter("Stored TIM Offset");
        
        public UnsignedIntParameter StorageResultTIMOffset { get; } = new UnsignedIntParameter("Store TIM Offs. Result");

        public ActionCommand UHTSGetTIMOffsetsCommand { get; set; }

        public ActionCommand UHTSStoreTIMOffsetCommand { get; set; }
        
        private string analyzeEncoderDiscResult;
        public ActionCommand AnalyzeEncoderDiscCommand { get; set; }

        /// <summary>
        /// Notifies only on an actual change, so assigning the same text twice raises PropChanged
        /// once.
        /// </summary>
        public string AnalyzeEncoderDiscResult
        {
            get
            {
                return analyzeEncoderDiscResult;
            }

            set
            {
                if (analyzeEncoderDiscResult != value)
                {
                    analyzeEncoderDiscResult = value;
                    PropChanged(nameof(AnalyzeEncoderDiscResult));
                }
            }
        }

        /// <summary>
        /// Plain auto-property without change notification, so a view sees only the value present
        /// when it reads it.
        /// </summary>
        public bool ShowRotationEncoder { get; set; }
        public ActionCommand RotationEncoderReadingTest { get; set; }

        private string rotationEncoderReadingTestFeedback;

        public string RotationEncoderReadingTestFeedback
        {
            get
            {
                return rotationEncoderReadingTestFeedback;
            }
            set
            {
                if (rotationEncoderReadingTestFeedback != value)
                {
                    rotationEncoderReadingTestFeedback = value;
                    PropChanged(nameof(RotationEncoderReadingTestFeedback));
                }
            }
        }
        #endregion
    }
}
