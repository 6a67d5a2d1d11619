/*
 * Extension methods that read the DropInfo<T> payload written by DropInfo from drag event data.
 * Writer and readers share the key from Type.ToString(), so the type arguments must match exactly.
 */
using System;
using System.Windows;

namespace ElvoTra.Base
{
    public static class DropInfoHelper
    {
        /// <summary>
        /// Returns null when there is no data or no entry for T.
        /// </summary>
        public static DropInfo<T> GetDropInfo<T>(this DragEventArgs e) where T : class
        {
            var formatString = GetFormatString(typeof(T));
            if (e.Data != null && e.Data.GetDataPresent(formatString))
                return (DropInfo<T>)e.Data.GetData(formatString);
            return null;
        }

        /// <summary>
        /// Only checks that the format is present. K is unconstrained and the payload isn't read.
        /// </summary>
        public static bool HasData<K>(this DragEventArgs e)
        {
            if (e.Data == null)
                return false;

            return e.Data.GetDataPresent(DropInfoHelper.GetFormatString(typeof(K)));
        }

        public static string GetFormatString(Type aType)
        {
            return aType.ToString();
        }

    }
}
