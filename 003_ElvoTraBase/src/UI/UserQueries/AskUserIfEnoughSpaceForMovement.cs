/*
 * Asks the user through dialogs whether there is room around the objective for a movement.
 * IsThereEnoughSpaceAroundObjective builds a message from an optional XY bounding box and an
 * optional Z range relative to the current position, dividing distances by 1000 for display in mm.
 * It switches to a warning icon when the position lies outside the box and returns true only on
 * OK. BoundingBox and Position are immutable holders used as its inputs.
 */
using System.Text;

namespace ElvoTra.Base.UI.UserQueries
{
    // public for unit testing
    public class BoundingBox
    {
        public BoundingBox(Position leftTop, Position rightBottom)
        {
            LeftTop = leftTop;
            RightBottom= rightBottom;
        }
        public Position LeftTop { get; }
        public Position RightBottom { get; }

        /// <summary>
        /// isPositionInsideBoundingBox treats BottomY as the lower and TopY as the upper Y limit.
        /// </summary>
        public double LeftX => LeftTop.X;
        public double RightX => RightBottom.X;
        public double TopY => LeftTop.Y;
        public double BottomY => RightBottom.Y;
    }

    // public for unit testing
    public class Position
    {
        public Position(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public static class AskUserIfEnoughSpaceForMovement
    {
        public static bool IsThereEnoughSpaceForMovement(double wayToMoveMicrons)
        {
            // The distance is shown with two decimals, so 1500 reads "1500.00 µm"; both Yes and OK
            // count as consent.
            ElvoTraDialogResult dialogResult = DialogHelper.ShowYesNo($"Really move {wayToMoveMicrons.ToStringInvariant("F2")} µm ?\nEnsure there is enough space around the objective!", "Warning", ElvoTraDialogIcon.Warning);
            return dialogResult.IsYesOrOK();
        }
        public static bool IsThereEnoughSpaceAroundObjective(string sequencerName, Position aCurrentPosition, BoundingBox aBoundingBoxOrNull = null,
            DoubleRange aZRangeOrNull = null)
        {
            // With neither a box nor a Z range there is nothing to show, so true is returned
            // without a dialog.
            if (aBoundingBoxOrNull == null && aZRangeOrNull == null)
            {
                return true;
            }
            string message = "Needed space around Objective\n\n";
            if (aBoundingBoxOrNull != null)
            {
                message += createXYMessage(aBoundingBoxOrNull, aCurrentPosition);
            }
            // A Z range whose Diff is zero or negative adds no Z line.
            if (aZRangeOrNull != null && aZRangeOrNull.Diff > 0)
            {
                message += createZMessage(aZRangeOrNull, aCurrentPosition);
            }
            ElvoTraDialogIcon icon = ElvoTraDialogIcon.Information;
            // The outside-area warning depends only on the XY box; the Z position is not checked
            // against the range.
            if (aBoundingBoxOrNull != null && !isPositionInsideBoundingBox(aBoundingBoxOrNull, aCurrentPosition))
            {
                message += "\n\nAttention: Current Position is outside the " + sequencerName + " area !";
                icon = ElvoTraDialogIcon.Warning;
            }
            message += "\n\nClearance around Objective sufficient ?";
            ElvoTraDialogResult result = DialogHelper.ShowOKCancel(message, sequencerName + " - Area Around Objective Clear ?", icon);
            return result == ElvoTraDialogResult.OK;
        }

        private static string createXYMessage(BoundingBox boundingBox, Position currentPosition)
        {
            var sb = new StringBuilder();

            double xMin = boundingBox.LeftTop.X;
            sb.Append("      X: ");
            bool comma = false;
            if (currentPosition.X > xMin || currentPosition.X > boundingBox.RightX)
            {
                sb.Append(convertMicronsToAbsMMString(xMin - currentPosition.X) + " to the left");
                comma = true;
            }
            if (currentPosition.X < xMin || currentPosition.X < boundingBox.RightX)
            {
                if (comma)
                    sb.Append(", ");
                sb.Append(convertMicronsToAbsMMString(boundingBox.RightX - currentPosition.X) + " to the right");
            }

            sb.Append(".\n      Y: ");
            comma = false;
            if (currentPosition.Y < boundingBox.TopY || currentPosition.Y < boundingBox.BottomY)
            {
                sb.Append(convertMicronsToAbsMMString(boundingBox.TopY - currentPosition.Y) + " to the back");
                comma = true;
            }
            if (currentPosition.Y > boundingBox.TopY || currentPosition.Y > boundingBox.BottomY)
            {
                if (comma)
                    sb.Append(", ");
                sb.Append(convertMicronsToAbsMMString(boundingBox.BottomY - currentPosition.Y) + " to the front");
            }
            sb.Append(".\n");
            return sb.ToString();
        }

        private static string createZMessage(DoubleRange zRange, Position currentPosition)
        {
            var sb = new StringBuilder();

            sb.Append("      Z: ");
            bool comma = false;
            // The distance up to Max is shown while Z is below Max, and the distance down to Min
            // while Z is above Min. With Z 500, Min 0 and Max 2000 the line reads "1.50 mm to the
            // top, 0.50 mm to the bottom", with no trailing newline.
            if (currentPosition.Z < zRange.Max)
            {
                sb.Append(convertMicronsToAbsMMString(zRange.Max - currentPosition.Z) + " to the top");
                comma = true;
            }
            if (currentPosition.Z > zRange.Min)
            {
                if (comma)
                    sb.Append(", ");
                sb.Append(convertMicronsToAbsMMString(zRange.Min - currentPosition.Z) + " to the bottom");
            }
            return sb.ToString();
        }

        private static bool isPositionInsideBoundingBox(BoundingBox boundingBox, Position position)
        {
            // Both bounds are inclusive, and Y must lie between BottomY and TopY, so a box with
            // BottomY greater than TopY contains no position.
            if (position.X >= boundingBox.LeftX && position.X <= boundingBox.RightX
                && position.Y >= boundingBox.BottomY && position.Y <= boundingBox.TopY)
                return true;
            return false;
        }

        private static string convertMicronsToAbsMMString(double distance)
        {
            // The sign is dropped, and anything up to 0.01 mm, zero included, is shown as "0.01
            // mm". A distance of 2500 gives "2.50 mm".
            double mm = System.Math.Abs(distance / 1000);
            if (mm >= 0 && mm <= 0.01)
                mm = 0.01;
            return mm.ToStringInvariant("F2") + " mm";
        }
    }
}
