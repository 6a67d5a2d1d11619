/*
 * A drawable cross marker with position, orientation, optional label, line thickness, arm size and
 * color. Every setter compares the new value with the stored one and raises OnChanged only on a
 * real change, so assigning the same value again causes no redraw. DrawElementCrossDrawer reads
 * these properties to render the cross.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    public class DrawElementCross : DrawElementBase
    {
        public enum CrossOrientation
        {
            X,
            Plus
        }
        
        /// <summary>
        /// The defaults give a red plus-shaped cross at the origin, one pixel thick, with arms
        /// reaching seven pixels from the center and no label.
        /// </summary>
        private CrossOrientation orientation = CrossOrientation.Plus;
        private RealPositionXY position = new RealPositionXY(0, 0);
        /// <summary>
        /// When the label is null, the drawer writes no text next to the cross.
        /// </summary>
        private string label;
        private int lineThicknessPX = 1;
        private int sizePX = 7;
        private Color color = Colors.Red;

        public CrossOrientation Orientation
        {
            get { return orientation; }
            set
            {
                if (orientation != value)
                {
                    orientation = value;
                    sendOnChanged();
                }
            }
        }

        public string Label
        {
            get { return label; }
            set
            {
                if (label != value)
                {
                    label = value;
                    sendOnChanged();
                }
            }
        }

        public RealPositionXY Position
        {
            get { return position; }
            set
            {
                if (position != value)
                {
                    position = value;
                    sendOnChanged();
                }
            }
        }

        public int LineThicknessPX
        {
            get { return lineThicknessPX; }
            set
            {
                if (lineThicknessPX != value)
                {
                    lineThicknessPX = value;
                    sendOnChanged();
                }
            }
        }

        /// <summary>
        /// This is the arm length measured from the center: the drawer extends each line this far
        /// on both sides, and raises values below 2 to 2 when drawing.
        /// </summary>
        public int SizePX
        {
            get { return sizePX; }
            set
            {
                if (sizePX != value)
                {
                    sizePX = value;
                    sendOnChanged();
                }
            }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                if (color != value)
                {
                    color = value;
                    sendOnChanged();
                }
            }
        }

        /// <summary>
        /// The only point of interest is the cross center, returned as a new one-element array on
        /// each access.
        /// </summary>
        public override IEnumerable<RealPositionXY> POIs => new[] { Position };
    }
}
