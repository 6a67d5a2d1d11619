/*
 * View model that exposes background removal and its subtraction shape size as editable
 * parameters, tied to the SearchOptions of a shared DefaultApplicationOptionsConfiguration.
 * Editing either parameter raises OnOptionsChangedNullOnDefault with that parameter. Save copies
 * both values into the configuration and writes its file, while load copies them back and raises
 * the event once with null.
 */
using System;

namespace ElvoTra.TrueMatch
{
    public class PreProcessingOptionsVM : ElvoTra.Base.VMBase
    {
        protected DefaultApplicationOptionsConfiguration defaultApplicationOptionsConfiguration;

        public PreProcessingOptionsVM(DefaultApplicationOptionsConfiguration aDefaultApplicationOptionsConfiguration)
        {
            this.defaultApplicationOptionsConfiguration = aDefaultApplicationOptionsConfiguration;
            RemoveBackground = new ElvoTra.Base.BoolParameter("Remove Background")
            {
                Description = "Removes the background using Shape Subtraction before using the spectrum"
            };
            // Each edit forwards the changed parameter itself, so listeners can tell which option
            // moved.
            RemoveBackground.OnParameterChanged += () => { doOptionsChanged(RemoveBackground); };

            BackgroundSubtractionShapeSize = new ElvoTra.Base.IntParameter("Subtraction Shape Size")
            {
                Description = "Shape Size in [wavenumbers]"
            };
            // Accepted sizes run from 5 to 50000.
            BackgroundSubtractionShapeSize.SetMinMax(5, 50000);
            BackgroundSubtractionShapeSize.OnParameterChanged += () => { doOptionsChanged(BackgroundSubtractionShapeSize); };

            LoadDefaultsCommand = new ElvoTra.Base.ActionCommand(() => loadDefaults());
            SaveAsDefaultsCommand = new ElvoTra.Base.ActionCommand(() => saveAsDefaults());
        }

        public ElvoTra.Base.ActionCommand LoadDefaultsCommand { get; }
        public ElvoTra.Base.ActionCommand SaveAsDefaultsCommand { get; }

        /// <summary>
        /// Calling SaveToFile writes the entire shared configuration, including settings this view
        /// model never touched.
        /// </summary>
        protected virtual void saveAsDefaults()
        {
            defaultApplicationOptionsConfiguration.SearchOptions.BackgroundSubtractionShapeSize = BackgroundSubtractionShapeSize.Value;
            defaultApplicationOptionsConfiguration.SearchOptions.RemoveBackground = RemoveBackground.Value;

            defaultApplicationOptionsConfiguration.SaveToFile();
        }

        protected virtual void loadDefaults()
        {
            // Both values are set through ValueSilent, then a single doOptionsChanged(null) tells
            // listeners that defaults replaced them.
            BackgroundSubtractionShapeSize.ValueSilent
                = defaultApplicationOptionsConfiguration.SearchOptions.BackgroundSubtractionShapeSize;
            RemoveBackground.ValueSilent
                = defaultApplicationOptionsConfiguration.SearchOptions.RemoveBackground;
            doOptionsChanged(null);
        }

        public event Action<ElvoTra.Base.Parameter> OnOptionsChangedNullOnDefault;
        protected void doOptionsChanged(Base.Parameter aParameterOrNull)
        {
            // Skips raising the event when nothing is subscribed.
            if (OnOptionsChangedNullOnDefault != null)
            {
                OnOptionsChangedNullOnDefault(aParameterOrNull);
            }
        }

        /// <summary>
        /// This setter is public, but the change handler is attached only in the constructor, so a
        /// parameter assigned later has no handler.
        /// </summary>
        public ElvoTra.Base.BoolParameter RemoveBackground { get; set; }
        public ElvoTra.Base.IntParameter BackgroundSubtractionShapeSize { get; private set; }
    }
}
