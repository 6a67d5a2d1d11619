/*
 * Base for overlay elements drawn in the image viewer. Any setter that actually changes a value
 * fires OnChanged so listeners can redraw. Subclasses expose their points of interest through
 * POIs. Elements start visible, and assigning the current value again raises no event.
 */
using System.Collections.Generic;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    public abstract class DrawElementBase
    {
        public event System.Action OnChanged;

        private bool isVisible = true;

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible != value)
                {
                    isVisible = value;
                    sendOnChanged();
                }
            }
        }

        protected void sendOnChanged()
        {
            OnChanged?.Invoke();
        }

        public abstract IEnumerable<RealPositionXY> POIs { get; }
    }
}
