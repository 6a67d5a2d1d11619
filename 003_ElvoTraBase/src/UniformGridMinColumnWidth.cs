/*
 * A UniformGrid that picks its column count from its width and MinColumnWidth, then adds just
 * enough rows to hold every child. The layout is recomputed on each measure pass and on each size
 * change.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ElvoTra.Base
{
    public class UniformGridMinColumnWidth : UniformGrid
    {
        public static readonly DependencyProperty MinColumnWidthProperty =
            DependencyProperty.Register("MinColumnWidth", typeof(double), typeof(UniformGrid),
                                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public UniformGridMinColumnWidth()
        {
            SizeChanged += (s, e) => updateNumRowsAndCols();
        }

        public double MinColumnWidth
        {
            get => (double) GetValue(MinColumnWidthProperty);
            set => SetValue(MinColumnWidthProperty, value);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            updateNumRowsAndCols();
            return base.MeasureOverride(constraint);
        }

        private void updateNumRowsAndCols()
        {
            // With MinColumnWidth below 1, Rows and Columns are left as they are.
            if (double.IsNaN(ActualWidth) || MinColumnWidth < 1)
            {                
                return;
            }

            var numElemts = Children.Count;
            // For example, with ActualWidth 350, MinColumnWidth 100 and 7 children, this gives 3
            // columns. Integer division then gives 2 rows, and the loop raises that to 3 so every
            // child has a cell.
            var numCols = Math.Max(1, (int) (ActualWidth/MinColumnWidth));            
            var numRows = Math.Max(1, numElemts/numCols);
            while (numRows*numCols < numElemts)
            {
                numRows++;
            }

            Columns = numCols;
            Rows = numRows;
        }
    }
}
