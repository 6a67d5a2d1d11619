/*
 * Checks the camera snapshot dialog where no camera is present: confirming with OK must offer only
 * the placeholder entry and return no image.
 */
using System.Linq;
using ElvoTra.Base.ImageAlgorithm;
using OpenCvSharp;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class ImageCameraTests
    {
        [WpfFact]
        public void Snapshot_WithNoCamera_OffersOnlyThePlaceholderAndGivesNoImage() => WpfFactAttribute.RunOnSta(() =>
        {
            Mat image = null;
            DirectShowCameraViewerVM shown = null;
            // The settings press OK and capture the view model, so the camera list can be
            // inspected after the dialog closes.
            DialogUnitTester.Run(() => image = DirectShowCameraViewer.ShowDialogAndGetImage(),
                new ElvoTraDialogUnitTestSettings<System.Windows.FrameworkElement>(ElvoTraDialogResult.OK, view => shown = (DirectShowCameraViewerVM)view.DataContext));
            Assert.Equal(new[] { "<Select a camera>" }, shown.Cameras.Select(x => x.Name));
            Assert.Null(image);
        });
    }
}
