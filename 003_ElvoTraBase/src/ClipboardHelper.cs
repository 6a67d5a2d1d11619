using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ElvoTra.Base
{
    /// <summary>
    /// Clipboard access that reports failures (the clipboard may be held by another program) in an
    /// exception dialog instead of throwing.
    /// </summary>
    public static class ClipboardHelper
    {
        public class PasteFileInfo
        {
            public enum PasteMode
            {
                Copy,
                Move
            }

            public PasteFileInfo(IReadOnlyList<string> aFileNames, PasteMode aMode)
            {
                FileNames = aFileNames;
                Mode = aMode;
            }

            public IReadOnlyList<string> FileNames { get; }
            public PasteMode Mode { get; }
        }

        /// <summary>
        /// The Explorer marks cut files with this drop effect.
        /// </summary>
        private const int dropEffectMove = 2;

        public static bool SetTextOrShowException(string aText)
        {
            return runOrShowException("Can't copy text to clipboard", () => Clipboard.SetText(aText ?? ""));
        }

        public static bool SetImageShowException(BitmapSource aImage)
        {
            return runOrShowException("Can't copy image to clipboard", () => Clipboard.SetImage(aImage));
        }

        /// <summary>
        /// Puts the image itself and the file into the clipboard, so either can be pasted.
        /// </summary>
        public static bool SetImageAndImageFileToClipboardShowException(string aImageFileName)
        {
            return runOrShowException("Can't copy image to clipboard", () =>
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(Path.GetFullPath(aImageFileName));
                image.EndInit();
                var data = new DataObject();
                data.SetImage(image);
                data.SetFileDropList(new StringCollection { aImageFileName });
                Clipboard.SetDataObject(data, true);
            });
        }

        public static PasteFileInfo GetPasteFileInfoFromClipboardOrNull()
        {
            if (!Clipboard.ContainsFileDropList())
                return null;
            var fileNames = Clipboard.GetFileDropList().Cast<string>().ToList();
            var mode = PasteFileInfo.PasteMode.Copy;
            if (Clipboard.GetData("Preferred DropEffect") is MemoryStream dropEffect && dropEffect.Length >= 4)
            {
                var effect = new BinaryReader(dropEffect).ReadInt32();
                if ((effect & dropEffectMove) != 0)
                    mode = PasteFileInfo.PasteMode.Move;
            }
            return new PasteFileInfo(fileNames, mode);
        }

        private static bool runOrShowException(string aErrorMessage, Action aAction)
        {
            try
            {
                aAction();
                return true;
            }
            catch (Exception ex)
            {
                DialogHelper.ShowException(aErrorMessage, ex);
                return false;
            }
        }
    }
}
