namespace NORVOLOR.Interop.HDF.HDF5
{
    /// <summary>
    /// Represents a HDF5 progress object.
    /// </summary>
    public class HDF5Progress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HDF5Progress"/> class.
        /// </summary>
        public HDF5Progress(int progressPercentage, int estimatedSecondsToCompletion)
        {
            // The values are stored as given and are not clamped; the progress code can pass more
            // than 100 or a negative time.
            this.ProgressPercentage = progressPercentage;
            this.EstimatedSecondsToCompletion = estimatedSecondsToCompletion;
        }

        /// <summary>
        /// Gets the progress value in percent between 0 and 100.
        /// </summary>
        public int ProgressPercentage { get; private set; }

        /// <summary>
        /// Gets the estimated seconds to completion based on time spent.
        /// </summary>
        public int EstimatedSecondsToCompletion { get; private set; }
    }
}
