/*
 * Holds the report layout and its caption and background styling for binding. Items is a list of
 * rows, and each row lists the items placed together. ReportIntegrator fills Items and the style
 * properties from the parsed script. Each setter backed by a field returns early when the value is
 * unchanged; otherwise it raises change notification named after the property.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report
{
    public class ReportItemsVM : VMBase
    {

        private List<List<ReportItemVM>> items;
        private bool showCaptions;
        /// <summary>
        /// Nullable because updateStyle assigns whatever ColorHelper.FromStringOrNull returns; null
        /// is a state the view must handle.
        /// </summary>
        private Color? captionBackground;
        /// <summary>
        /// Stays 14.0 until updateStyle applies the script's caption font size.
        /// </summary>
        private double captionFontSize = 14.0;
        private bool captionPlacementIsTop;

        private Thickness captionBorderThickness;
        private Color? captionBorderColor;

        private Color? elementBackground;

        private Color? canvasBackground;

        public List<List<ReportItemVM>> Items
        {
            get { return items; }
            set
            {
                // Compared by reference: assigning a new list always notifies, even when its
                // contents are equal. Editing the current list in place and assigning the same
                // instance does not notify.
                if (ReferenceEquals(items, value))
                    return;

                items = value;
                PropChanged(nameof(Items));
            }
        }

        public bool ShowCaptions
        {
            get { return showCaptions; }
            set
            {
                if(showCaptions == value)
                    return;

                showCaptions = value;
                PropChanged(nameof(ShowCaptions));
            }
        }

        /// <summary>
        /// Assigned in ReportIntegrator's constructor; this property raises no change notification.
        /// </summary>
        public ActionCommand<FrameworkElement> ExportBitmapCommand { get; set; }


        public Color? CaptionBackground
        {
            get { return captionBackground; }
            set
            {
                if (captionBackground == value)
                    return;

                captionBackground = value;
                PropChanged(nameof(CaptionBackground));
            }
        }

        public double CaptionFontSize
        {
            get { return captionFontSize; }
            set
            {
                if (captionFontSize == value)
                    return;

                captionFontSize = value;
                PropChanged(nameof(CaptionFontSize));
            }
        }

        public bool CaptionPlacementIsTop
        {
            get { return captionPlacementIsTop; }
            set
            {
                if (captionPlacementIsTop == value)
                    return;

                captionPlacementIsTop = value;
                PropChanged(nameof(CaptionPlacementIsTop));
            }
        }


        public Thickness CaptionBorderThickness
        {
            get { return captionBorderThickness; }
            set
            {
                // Thickness equality compares all four sides, so changing any single side
                // notifies.
                if (captionBorderThickness == value)
                    return;

                captionBorderThickness = value;
                PropChanged(nameof(CaptionBorderThickness));
            }
        }

        public Color? CaptionBorderColor
        {
            get { return captionBorderColor; }
            set
            {
                if (captionBorderColor == value)
                    return;

                captionBorderColor = value;
                PropChanged(nameof(CaptionBorderColor));
            }
        }

        public Color? ElementBackground
        {
            get { return elementBackground; }
            set
            {
                if (elementBackground == value)
                    return;

                elementBackground = value;
                PropChanged(nameof(ElementBackground));
            }
        }

        public Color? CanvasBackground
        {
            get { return canvasBackground; }
            set
            {
                if (canvasBackground == value)
                    return;

                canvasBackground = value;
                PropChanged(nameof(CanvasBackground));
            }
        }

        /// <summary>
        /// ReportIntegrator recalculates when this parameter reports a change and passes its Value
        /// to the map calculation.
        /// </summary>
        public DoubleParameter ScaleFactor { get; } = new ("Scale Factor", 0.3, 3, 1);
    }
}
