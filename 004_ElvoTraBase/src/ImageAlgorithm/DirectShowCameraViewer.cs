/*
 * Shows a modal dialog with a live preview from a DirectShow camera and returns a snapshot as an
 * OpenCV Mat. The viewer lists the video input devices in a view model, and change events on that
 * model drive the device work: connecting a camera, changing the resolution and setting focus.
 * Frames arrive on the capture thread and are converted to a Mat stored under a lock. A dispatcher
 * callback then copies that Mat into the view model's bitmap on the UI thread. GetLastImage hands
 * out a clone, Dispose stops the device and frees the stored frame, and the chosen camera name is
 * kept in a static field so it is selected again the next time the dialog opens.
 */
using System;
using AForge.Video.DirectShow;
using AForge.Video;
using System.Windows.Controls;
using OpenCvSharp.Extensions;
using System.Windows.Media.Imaging;
using OpenCvSharp;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using ElvoTra.Base;

namespace ElvoTra.Base.ImageAlgorithm
{


    public class DirectShowCameraViewer : IDisposable
    {
        /// <summary>
        /// Guards lastImage, which the capture thread replaces while the UI thread and GetLastImage
        /// read it.
        /// </summary>
        private readonly object lastImageLockObj = new object();
        /// <summary>
        /// Static, so the chosen camera carries over from one dialog instance to the next within
        /// the process.
        /// </summary>
        private static string lastCameraString;

        /// <summary>
        /// The most recent frame, owned by this object and disposed whenever it is replaced or on
        /// Dispose.
        /// </summary>
        private Mat lastImage;

        private VideoCaptureDevice currentDevice;

        public DirectShowCameraViewerVM VM { get; } = new DirectShowCameraViewerVM();



        /// <summary>
        /// Returns null when the dialog is cancelled, and also when OK is pressed before any frame
        /// has arrived; otherwise returns a clone that the caller must dispose.
        /// </summary>
        public static Mat ShowDialogAndGetImage()
        {
            using (var tc = new DirectShowCameraViewer())
            {
                var v = new DirectShowCameraViewerView();
                v.DataContext = tc.VM;
                // On the first call lastCameraString is null, so no name matches and the
                // placeholder stays selected without a change event; a remembered camera fires
                // OnSelectedCameraChanged, which connects and starts it before the dialog opens.
                tc.SelectCameraByName(lastCameraString);

                var r = DialogHelper.ShowDialog(v, "Select Camera Image", ElvoTraDialogResults.OKCancel, 800, 600);
                // Read while the viewer is still alive, so a camera chosen before Cancel is
                // remembered as well.
                lastCameraString = tc.GetSelectedCameraName();
                if (r.IsNoOrCancel())
                {
                    return null;
                }
                else
                {
                    return tc.GetLastImage();
                }
            }
        }

        public DirectShowCameraViewer()
        {
            // Cameras are enumerated before the handlers are attached, so the placeholder
            // selection made in enumerateCameras does not run useSelectedCamera.
            enumerateCameras();
            initializeVM();
        }

        public void Dispose()
        {
            // The device is stopped first so that no further NewFrame callback can replace
            // lastImage after it is disposed; an updateImageInVM call still queued then finds null
            // and returns.
            cleanUpCurrentDevice();
            lock (lastImageLockObj)
            {
                lastImage?.Dispose();
                lastImage = null;
            }
        }

        /// <summary>
        /// A clone keeps the caller's Mat valid after the next frame disposes lastImage.
        /// </summary>
        public Mat GetLastImage() // Returns a clone!
        {
            lock (lastImageLockObj)
            {
                return lastImage?.Clone();
            }
        }

        public void SelectCameraByName(string aCameraName)
        {
            if (VM.Cameras == null)
            {
                return;
            }
            var match = VM.Cameras.FirstOrNull(x => x.Name == aCameraName);

            // Falls back to Cameras[0], the "<Select a camera>" placeholder with no moniker, so an
            // unknown name leaves no device connected.
            VM.SelectedCamera = match ?? VM.Cameras[0];
        }

        public string GetSelectedCameraName()
        {
            return VM.SelectedCamera?.Name;
        }

        private void initializeVM()
        {
            // These handlers turn view-model changes into device actions;
            // SetSelectedVideoResolutionSilent bypasses the resolution handler.
            VM.OnSelectedCameraChanged += () => useSelectedCamera();
            VM.OnSelectedVideoResolutionChanged += () => changeResolution();
            
            // The properties button can execute only while a device is connected.
            VM.ShowPropertiesCommand = new ActionCommand(() => showCameraPropertiesWindow(), () => currentDevice != null);
            // Moving the focus value implies manual focus, so auto is cleared before the value is
            // sent; toggling auto alone sends the current value with the new flag.
            VM.FocusProperty.Value.OnParameterChanged += () => turnOffAutoAndChange(VM.FocusProperty);
            VM.FocusProperty.UseAuto.OnParameterChanged += () => changeProperty(VM.FocusProperty);
        }

        private void turnOffAutoAndChange(CameraPropertyVM aPropVM)
        {
            // With auto cleared, getFlagsFromPropertyVM yields Manual for a camera that supports
            // auto focus.
            aPropVM.UseAuto.ValueSilent = false;
            changeProperty(aPropVM);
        }
        
        private void showCameraPropertiesWindow()
        {
            // Falls back to IntPtr.Zero when no active window handle is found.
            var handle = WindowHelper.GetActiveWindowHandle() ?? IntPtr.Zero;
            currentDevice.DisplayPropertyPage(handle);
        }

        private void changeProperty(CameraPropertyVM aPropVM)
        {
            // With no device there is nothing to send; the value stays only in the view model.
            if (currentDevice == null) return;
            var flags = getFlagsFromPropertyVM(aPropVM);

            currentDevice.SetCameraProperty(aPropVM.Property, aPropVM.Value.Value, flags);
        }

        /// <summary>
        /// Gives None when the camera reports no auto capability, otherwise Auto or Manual from the
        /// check box; for example, HasAuto true and UseAuto false gives Manual.
        /// </summary>
        private static CameraControlFlags getFlagsFromPropertyVM(CameraPropertyVM aPropVM)
        {
            var flags = CameraControlFlags.None;
            if (aPropVM.HasAuto) flags = aPropVM.UseAuto.Value ? CameraControlFlags.Auto : CameraControlFlags.Manual;
            return flags;
        }

        private void enumerateCameras()
        {
            var l = new List<VideoDeviceVM>();
            // The placeholder at index 0 has a null moniker, so selecting it disconnects the
            // current camera without connecting another.
            var empty = new VideoDeviceVM("<Select a camera>", null);
            l.Add(empty);

            // Device names can repeat, and SelectCameraByName then picks the first entry with that
            // name.
            foreach (FilterInfo c in new FilterInfoCollection(FilterCategory.VideoInputDevice))
            {
                var name = c.Name;
                var monikerString = c.MonikerString;
                l.Add(new VideoDeviceVM(name, monikerString));
            }

            VM.Cameras = l;
            VM.SelectedCamera = l[0];
        }

        private void useSelectedCamera()
        {
            if (VM.SelectedCamera != null)
            {
                // The old device is torn down and the preview cleared before the new one is
                // connected, so the old camera's frames stop before the new camera starts.
                cleanUpCurrentDevice();
                VM.Image = null;

                if (VM.SelectedCamera.MonikerString != null)
                {
                    connectAndStartCurrentDevice(VM.SelectedCamera.MonikerString);
                }
            }

            // Also runs for the placeholder, where currentDevice is null and focus is marked
            // unavailable.
            updateProperties();
        }

        private void connectAndStartCurrentDevice(string aMonikerString)
        {
            currentDevice = new VideoCaptureDevice(aMonikerString);
            VM.VideoResolutions = currentDevice.VideoCapabilities.Select(x => new VideoResolutionVM(x)).ToList();
            // Prefers the capability that matches the device's current VideoResolution, then the
            // first one listed; the result is null if the device reports no capabilities.
            var startingResolution = VM.VideoResolutions.FirstOrNull(x => x.Cap.Equals(currentDevice.VideoResolution)) ??
                                     VM.VideoResolutions.FirstOrNull();

            // The silent setter avoids OnSelectedVideoResolutionChanged, which would call
            // changeResolution and start the device before the frame handler is attached.
            VM.SetSelectedVideoResolutionSilent(startingResolution);

            // The handler is attached before Start so that the first frames are not missed;
            // cleanUpCurrentDevice detaches it.
            currentDevice.NewFrame += newFrameFromThread;
            currentDevice.Start();
        }

        private void updateProperties()
        {
            var prop = VM.FocusProperty;
            if (currentDevice == null)
            {
                prop.IsAvailable = false;
            }
            else
            {
                try
                {
                    updateCameraPropertyVM(currentDevice, prop);
                }
                catch (NotSupportedException)
                {
                    prop.IsAvailable = false;
                }
            }
        }

        private static void updateCameraPropertyVM(VideoCaptureDevice currentDevice, CameraPropertyVM aPropVM)
        {
            // Both the current value and the range must be read successfully; if either read
            // fails, the property is marked unavailable.
            var gotProp = currentDevice.GetCameraProperty(aPropVM.Property, out var value, out var flags);
            var gotRange = currentDevice.GetCameraPropertyRange(aPropVM.Property, out var min, out var max, out var step,
                out var defaultValue, out var capabilities);

            if (gotProp && gotRange)
            {
                aPropVM.IsAvailable = true;
                aPropVM.Name = aPropVM.Property.ToString();
                aPropVM.Value.SetMinMaxSilent(min, max);
                aPropVM.Value.ValueSilent = value;
                // HasAuto comes from what the camera supports and UseAuto from its current mode;
                // for example, a camera able to use auto focus but set to manual gives true and
                // false.
                aPropVM.HasAuto = capabilities.HasFlag(CameraControlFlags.Auto);
                aPropVM.UseAuto.ValueSilent = flags.HasFlag(CameraControlFlags.Auto);
            }
            else
            {
                aPropVM.IsAvailable = false;
            }
        }

        private void changeResolution()
        {
            if (currentDevice != null && VM.SelectedVideoResolution != null)
            {
                // The capture is stopped if it is running and then restarted so that the new
                // VideoResolution takes effect.
                if (currentDevice.IsRunning) { currentDevice.Stop(); }

                currentDevice.VideoResolution = VM.SelectedVideoResolution.Cap;
                currentDevice.Start();
            }
        }

        /// <summary>
        /// Runs on the capture thread: it replaces lastImage under the lock, disposing the previous
        /// frame, and then queues the preview update.
        /// </summary>
        private void newFrameFromThread(object sender, NewFrameEventArgs e)
        {
            lock (lastImageLockObj)
            {
                lastImage?.Dispose();
                var bitmapSource = BitmapHelper.BitmapToWriteableBitmap(e.Frame);
                lastImage = BitmapSourceConverter.ToMat(bitmapSource);
            }

            // BeginInvoke does not block, so the capture thread cannot wait on the UI thread while
            // the UI thread sits in WaitForStop; several updates may queue, and each shows
            // whatever lastImage is current.
            Application.Current.Dispatcher.BeginInvoke(new Action(updateImageInVM));
        }

        private void updateImageInVM()
        {
            lock (lastImageLockObj)
            {
                if (lastImage == null)
                {
                    return;
                }

                // A new bitmap is made only for the first frame or after a size change, for
                // example from 640x480 to 1280x720; otherwise the pixels are copied into the
                // existing bitmap so the binding keeps the same object.
                if (VM.Image == null || VM.Image.Width != lastImage.Width || VM.Image.Height != lastImage.Height)
                {
                    VM.Image = lastImage.ToWriteableBitmap();
                }
                else
                {
                    lastImage.ToWriteableBitmap(VM.Image);
                }
            }
        }

        private void cleanUpCurrentDevice()
        {
            if (currentDevice != null)
            {
                // Detached first so that the device's later frames no longer reach this viewer.
                currentDevice.NewFrame -= newFrameFromThread;
                if (currentDevice.IsRunning)
                {
                    stopCamera(currentDevice);
                }

                currentDevice = null;
            }
        }

        /// <summary>
        /// WaitForStop blocks the caller until the capture thread has exited.
        /// </summary>
        private void stopCamera(VideoCaptureDevice aDevice)
        {
            aDevice.SignalToStop();
            aDevice.WaitForStop();
        }
    }



    /// <summary>
    /// The dialog binds to this view model; its setters raise change notifications and the two
    /// events that the viewer subscribes to.
    /// </summary>
    public class DirectShowCameraViewerVM : VMBase
    {
        private VideoDeviceVM selectedCamera;
        private List<VideoResolutionVM> videoResolutions;
        private VideoResolutionVM selectedVideoResolution;
        private System.Windows.Media.Imaging.WriteableBitmap image;

        public List<VideoDeviceVM> Cameras { get; set; }
        public event Action OnSelectedCameraChanged;
        public VideoDeviceVM SelectedCamera
        {
            get => selectedCamera;
            set
            {
                // Only a real change raises the notifications, so assigning the same camera again
                // does not reconnect it.
                if (selectedCamera != value)
                {
                    selectedCamera = value;
                    PropChanged(nameof(SelectedCamera));
                    OnSelectedCameraChanged?.Invoke();
                }
            }
        }

        public List<VideoResolutionVM> VideoResolutions
        {
            get => videoResolutions;
            set
            {
                if (videoResolutions != value)
                {
                    videoResolutions = value;
                    PropChanged(nameof(VideoResolutions));
                }
            }
        }

        public event Action OnSelectedVideoResolutionChanged;
        public VideoResolutionVM SelectedVideoResolution
        {
            get => selectedVideoResolution;
            set
            {
                if (selectedVideoResolution != value)
                {
                    selectedVideoResolution = value;
                    PropChanged(nameof(SelectedVideoResolution));
                    OnSelectedVideoResolutionChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Sets the field and notifies bindings through Changed but skips
        /// OnSelectedVideoResolutionChanged; the viewer uses this when it picks the starting
        /// resolution itself.
        /// </summary>
        public void SetSelectedVideoResolutionSilent(VideoResolutionVM aRes)
        {
            selectedVideoResolution = aRes;
            Changed(nameof(SelectedVideoResolution));
        }

        public System.Windows.Media.Imaging.WriteableBitmap Image
        {
            get => image;
            set
            {
                if (image != value)
                {
                    image = value;
                    PropChanged(nameof(Image));
                }
            }
        }

        public ActionCommand ShowPropertiesCommand { get; set; }

        /// <summary>
        /// Focus is the only camera property exposed, and the viewer reads and writes it through
        /// CameraControlProperty.Focus.
        /// </summary>
        private CameraPropertyVM focusProperty = new CameraPropertyVM(CameraControlProperty.Focus);
        public CameraPropertyVM FocusProperty
        {
            get => focusProperty;
            set
            {
                if (focusProperty != value)
                {
                    focusProperty = value;
                    PropChanged(nameof(FocusProperty));
                }
            }
        }
    }

    public class VideoDeviceVM : VMBase
    {
        /// <summary>
        /// Null for the placeholder entry; otherwise the moniker that VideoCaptureDevice opens.
        /// </summary>
        public readonly string MonikerString;
        public string Name { get; }
        public VideoDeviceVM(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }
    }

    public class VideoResolutionVM : VMBase
    {
        public readonly VideoCapabilities Cap;
        public string Name { get; }

        public VideoResolutionVM(VideoCapabilities videoCapabilities)
        {
            Cap = videoCapabilities;
            // For example, 1280 by 720 at a maximum of 30 frames per second gives "1280x720
            // 30FPS", with two spaces.
            Name = Cap.FrameSize.Width + "x" + Cap.FrameSize.Height + "  " + Cap.MaximumFrameRate + "FPS";
        }
    }


    public class CameraPropertyVM : VMBase
    {
        public readonly CameraControlProperty Property;

        public CameraPropertyVM(CameraControlProperty aProperty)
        {
            Name = aProperty.ToString();
            Property = aProperty;
            Value = new IntParameter(Name);
        }

        private bool isAvailable;

        public bool IsAvailable
        {
            get => isAvailable;
            set
            {
                if (isAvailable != value)
                {
                    isAvailable = value;
                    PropChanged(nameof(IsAvailable));
                }
            }
        }

        public string Name { get; set; }

        private bool hasAuto;
        public bool HasAuto
        {
            get => hasAuto;
            set
            {
                if (hasAuto != value)
                {
                    hasAuto = value;
                    PropChanged(nameof(HasAuto));
                }
            }
        }

        /// <summary>
        /// Only matters when HasAuto is true; otherwise getFlagsFromPropertyVM sends None whatever
        /// this value is.
        /// </summary>
        public BoolParameter UseAuto { get; } = new BoolParameter("Auto") { };
        public IntParameter Value { get; }
    }
}
