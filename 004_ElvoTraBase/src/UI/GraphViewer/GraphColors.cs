/*
 * Maps a graph index to a repeating colour palette.
 */
using System.Windows.Media;

namespace ElvoTra.Base.UI.GraphViewer
{
	public static class GraphColors
	{
		public static Color GetGraphColor(int aIndex)
		{
			// Wraps by modulo, e.g. index 13 gives 13 % 12 = 1, which is Blue; a negative index
			// leaves a negative remainder outside the array.
			return colorList[aIndex % colorList.Length];
		}

		static readonly Color[] colorList = new Color[]
		{
			Colors.Red,
			Colors.Blue,
			Color.FromRgb(0, 192, 0),
			Colors.Cyan,
			Color.FromRgb(255, 0, 255),
			Color.FromRgb(221, 221, 0),
			Color.FromRgb(255, 127, 0),
			Color.FromRgb(127, 0, 255),
			Color.FromRgb(127, 255, 0),
			Color.FromRgb(255, 135, 135),
			Color.FromRgb(53, 154, 255),
			Color.FromRgb(0, 255, 160)
		};
	}
}
