/*
 * Shows a scale bar whose pixel width and micron label follow the image's physical width and its
 * on-screen width. A change to either dependency property goes through the static callback to the
 * instance updateScaleBar. The constructor also calls it once, after InitializeComponent has
 * created the named XAML elements. The bar aims at a sixth of the display width, snaps the
 * matching micron length through AlignScaleBarSizeMu, and scales the pixel width by the same
 * ratio.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace ElvoTra.Base
{
	/// <summary>
	/// Interaction logic for ScaleBarView.xaml
	/// </summary>
	public partial class ScaleBarView : UserControl
	{
		public static readonly DependencyProperty ImageWidthInMicronsProperty = DependencyProperty.Register("ImageWidthInMicrons", typeof(double), typeof(ScaleBarView), new PropertyMetadata(0.0, updateScaleBar));

		public double ImageWidthInMicrons
		{
			get { return (double)GetValue(ImageWidthInMicronsProperty); }
			set { SetValue(ImageWidthInMicronsProperty, value); }
		}
		public static readonly DependencyProperty ImageDisplayWidthProperty = DependencyProperty.Register("ImageDisplayWidth", typeof(double), typeof(ScaleBarView), new PropertyMetadata(0.0, updateScaleBar));

		public double ImageDisplayWidth
		{
			get { return (double)GetValue(ImageDisplayWidthProperty); }
			set { SetValue(ImageDisplayWidthProperty, value); }
		}

		public ScaleBarView()
		{
			InitializeComponent();
			updateScaleBar();
		}

		private void updateScaleBar()
		{
			double scaleBarSize = 1;
			double scaleBarWidth = 1;

			var imgWidth = ImageDisplayWidth;
			var imgWidthResolution = ImageDisplayWidth;
			// With a zero display width or a near-zero micron width, the method returns without
			// touching the bar, so it keeps its previous width and text.
			if (imgWidth <= 0 ||
				imgWidthResolution <= 0 ||
				Math.Abs(ImageWidthInMicrons) < 1e-10)
			{
				return;
			}

			double requestedScaleBarWidthPixels = imgWidth / 6;
			double currentScaleBarSizeInMicrons = (requestedScaleBarWidthPixels / imgWidthResolution) * ImageWidthInMicrons;

			// A NaN or infinite length skips the snapping, and the bar falls back to 1 pixel
			// labelled "1 µm".
			if (!double.IsNaN(currentScaleBarSizeInMicrons) && !double.IsInfinity(currentScaleBarSizeInMicrons))
			{
				double newScaleBarSize = AlignScaleBarSizeMu(currentScaleBarSizeInMicrons);

				// Example: if 50 µm snaps to 20 µm, the ratio is 2.5 and a 100 px request shrinks
				// to 40 px.
				double ratio = currentScaleBarSizeInMicrons / newScaleBarSize;

				scaleBarWidth = requestedScaleBarWidthPixels / ratio;
				scaleBarSize = newScaleBarSize;
			}

			ScaleBarBorder.Width = scaleBarWidth;
			ScaleBarText.Text = scaleBarSize.ToString(CultureInfo.InvariantCulture) + " µm";
		}

		private static void updateScaleBar(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ScaleBarView)d).updateScaleBar();
		}

		public static double AlignScaleBarSizeMu(double scaleBarSizeInMicrons)
		{
			// The cast truncates, so 0.004 µm becomes 0 here.
			int scaleBarSizeIn100nm = (int)(scaleBarSizeInMicrons * 100);

			scaleBarSizeIn100nm = MathBasics.GetMostSignificantDigitAlignedValue(scaleBarSizeIn100nm, (int msDigit) =>
			{
				// The callback maps a leading digit of 5 or more to 5 and 2–4 to 2, and leaves 0
				// and 1 unchanged.
				if (msDigit >= 5)
				{
					msDigit = 5;
				}
				else if (msDigit >= 2)
				{
					msDigit = 2;
				}
				return msDigit;
			});

			// A zero result is raised to 1, so the smallest label is 0.01 µm.
			if (scaleBarSizeIn100nm == 0)
			{
				scaleBarSizeIn100nm = 1;
			}

			return scaleBarSizeIn100nm / 100.0;
		}
	}
}
