using System.Windows;
using System.Windows.Forms;

namespace ElvoTra.Base
{
    public static class MouseHelper
    {
        /// <summary>
        /// The mouse position on the screen in pixels, or null when it can't be read.
        /// </summary>
        public static Point? GetMouseCursorPosNullable()
        {
            try
            {
                var position = Control.MousePosition;
                return new Point(position.X, position.Y);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return null;
            }
        }
    }
}
