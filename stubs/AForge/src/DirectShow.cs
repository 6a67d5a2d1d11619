// Stand-in for AForge.Video.DirectShow (DirectShow camera access; the devices are not here): the
// device list is always empty, and a capture device can not be opened.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) { Frame = frame; }
        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string name, string monikerString) { Name = name; MonikerString = monikerString; }
        public string Name { get; }
        public string MonikerString { get; }
    }

    /// <summary>The devices of a category: none here.</summary>
    public class FilterInfoCollection : IEnumerable<FilterInfo>
    {
        private readonly List<FilterInfo> filters = new List<FilterInfo>();

        /// <summary>
        /// The category argument is ignored and no devices are added, whereas AForge's collection
        /// enumerates the installed devices of that category.
        /// </summary>
        public FilterInfoCollection(Guid category) { }

        public int Count => filters.Count;
        public IEnumerator<FilterInfo> GetEnumerator() => filters.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; }
        public int MaximumFrameRate { get; }
    }

    public enum CameraControlProperty { Pan, Tilt, Roll, Zoom, Exposure, Iris, Focus }

    [Flags]
    public enum CameraControlFlags { None = 0, Auto = 1, Manual = 2 }

    public class VideoCaptureDevice
    {
        /// <summary>No device can be found here, so none can be opened.</summary>
        public VideoCaptureDevice(string deviceMoniker)
        {
            // AForge's constructor only stores the moniker; this one always throws, so no instance
            // exists and no other member here is ever reached.
            throw new ArgumentException("No video device found for " + deviceMoniker);
        }

        public event NewFrameEventHandler NewFrame;
        public VideoCapabilities[] VideoCapabilities => new VideoCapabilities[0];
        public VideoCapabilities VideoResolution { get; set; }
        public bool IsRunning => false;

        public void Start() { }
        public void Stop() { }
        public void SignalToStop() { }
        public void WaitForStop() { }
        public void DisplayPropertyPage(IntPtr parentWindow) { }
        public bool SetCameraProperty(CameraControlProperty property, int value, CameraControlFlags controlFlags) => false;

        public bool GetCameraProperty(CameraControlProperty property, out int value, out CameraControlFlags controlFlags)
        {
            value = 0;
            controlFlags = CameraControlFlags.None;
            return false;
        }

        public bool GetCameraPropertyRange(CameraControlProperty property, out int minValue, out int maxValue, out int stepSize, out int defaultValue, out CameraControlFlags controlFlags)
        {
            minValue = maxValue = stepSize = defaultValue = 0;
            controlFlags = CameraControlFlags.None;
            return false;
        }
    }
}
