/*
 * Holds the settings for exporting a graph (aspect ratio, resolution, width, line and axis widths,
 * font sizes, anti-aliasing, preview mode and a font chosen from the installed families), along
 * with the viewer size and display scale. Each settable property stores its value and raises
 * PropChanged with its own name only when the new value differs. The two export commands have
 * public setters, so they are assigned elsewhere.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ElvoTra.Base.UI.GraphViewer
{
    public class ExportVM : VMBase
    {
		public ActionCommand ExportToFileCommand { get; set; }
		public ActionCommand ExportToClipboardCommand { get; set; }

		//Export 
		public DoubleParameter Ratio { get; } = new DoubleParameter("Aspect Ratio (Width / Height)");
		public DoubleParameter DPI { get; } = new DoubleParameter("Resolution [dpi]");
		public DoubleParameter WidthMillis { get; } = new DoubleParameter("Width [mm]");
		public DoubleParameter LineWidthMillis { get; } = new DoubleParameter("Line Width [mm]");
		public BoolParameter UseAntiAliasing { get; } = new BoolParameter("Anti-Aliasing");
		public DoubleParameter FontSizePt { get; } = new DoubleParameter("Font Size [pt]");
		public DoubleParameter LegendFontSizePt { get; } = new DoubleParameter("Legend Font Size [pt]");
		public DoubleParameter AxisLineWidthMillis { get; } = new DoubleParameter("Axis Line Width [mm]");
		public BoolParameter PreviewFullResolution { get; } = new BoolParameter("Preview in Full Resolution");

		// The installed fonts, by name.
		public FontFamilyWithName[] FontFamilies { get; } = Fonts.SystemFontFamilies.OrderBy(x => x.Source).Select(x => new FontFamilyWithName(x, x.Source)).ToArray();

		FontFamilyWithName selectedFontFamily;
		public FontFamilyWithName SelectedFontFamily
		{
			get { return selectedFontFamily; }
			set
			{
				// FontFamilyWithName is a record, so this compares by value: a new instance with
				// the same family and display name counts as unchanged and raises nothing.
				if (selectedFontFamily != value)
				{
					selectedFontFamily = value;
					PropChanged("SelectedFontFamily");
				}
			}
		}

		string currentSizeString;
		public string CurrentSizeString
		{
			get { return currentSizeString; }
			set
			{
				if(currentSizeString != value)
				{
					currentSizeString = value;
					PropChanged("CurrentSizeString");
				}
			}
		}

		double displayScale;
		public double DisplayScale
		{
			get { return displayScale; }
			set
			{
				// Doubles compare by value, but NaN never equals itself, so assigning NaN raises
				// the notification every time.
				if (displayScale != value)
				{
					displayScale = value;
					PropChanged("DisplayScale");
				}
			}
		}

		/// <summary>
		/// Pairs a font family with the text a combo box shows for it; FontFamilies fills that name
		/// from the family's Source.
		/// </summary>
		public record FontFamilyWithName(FontFamily Family, string DisplayName) : IComboBoxStringProvider
		{
			public string GetDisplayString()
			{
				return DisplayName;
			}
		}

		public GraphViewerVM GraphViewerVM { get; set; }

		double graphViewerWidth;
		public double GraphViewerWidth
		{
			get { return graphViewerWidth; }
			set
			{
				if (graphViewerWidth != value)
				{
					graphViewerWidth = value;
					PropChanged("GraphViewerWidth");
				}
			}
		}

		double graphViewerHeight;
		public double GraphViewerHeight
		{
			get { return graphViewerHeight; }
			set
			{
				if (graphViewerHeight != value)
				{
					graphViewerHeight = value;
					PropChanged("GraphViewerHeight");
				}
			}
		}
	}
}
