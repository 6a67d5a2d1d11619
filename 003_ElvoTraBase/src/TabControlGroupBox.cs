/*
 * Extends TabControl with three dependency properties: a caption, a horizontal alignment for
 * buttons and a margin for buttons. It adds no behaviour of its own, so these values only take
 * effect where a style or template binds to them.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base
{
	/// <summary>
	/// A groupbox of dynamic width for tabbed interfaces
	/// </summary>
	public class TabControlGroupBox : TabControl
	{
		public string Caption
		{
			get { return (string)GetValue(CaptionProperty); }
			set { SetValue(CaptionProperty, value); }
		}

		/// <summary>
		/// Because of AffectsRender, setting a new caption makes the control render again. The
		/// caption defaults to null.
		/// </summary>
		public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(TabControlGroupBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
		/// <summary>
		/// Buttons default to right alignment.
		/// </summary>
		public static readonly DependencyProperty ButtonHorizontalAlignmentProperty = DependencyProperty.Register("ButtonHorizontalAlignment", typeof(HorizontalAlignment), typeof(TabControlGroupBox), new PropertyMetadata(HorizontalAlignment.Right));
		

		public HorizontalAlignment ButtonHorizontalAlignment
		{
			get { return (HorizontalAlignment)GetValue(ButtonHorizontalAlignmentProperty); }
			set { SetValue(ButtonHorizontalAlignmentProperty, value); }
		}

		/// <summary>
		/// The margin defaults to 1 on every side.
		/// </summary>
		public static readonly DependencyProperty ButtonMarginProperty = DependencyProperty.Register("ButtonMargin", typeof(Thickness), typeof(TabControlGroupBox), new PropertyMetadata(new Thickness(1.0, 1.0, 1.0, 1.0)));

		public Thickness ButtonMargin
		{
			get { return (Thickness)GetValue(ButtonMarginProperty); }
			set { SetValue(ButtonMarginProperty, value); }
		}
	}
}
