/*
 * Defines a table view whose code-behind only loads its XAML, together with the view models it
 * shows. TableVM holds the list of columns and the cell styling shared by all cells. Each
 * TableColumnVM holds a header, its cell values, a header color, a width and a sort flag.
 * DummyTableVM fills these with fixed sample content.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using ElvoTra;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace ElvoTra.Base
{
	public partial class TableView : UserControl
	{
		public TableView()
		{
			InitializeComponent();
		}
	}

	public class TableVM : VMBase
	{
		private List<TableColumnVM> tableColumns;
		/// <summary>
		/// Change notification fires only when a different list instance is assigned. Adding to or
		/// removing from the current list raises nothing.
		/// </summary>
		public List<TableColumnVM> TableColumns
		{
			get
			{ 
				return tableColumns;
			}
			set
			{
				if (tableColumns != value){
					tableColumns = value;
					PropChanged(nameof(TableColumns));
				}
			}
		}


		/// <summary>
		/// These styling properties raise no change notification, so values set after binding are
		/// not picked up through it.
		/// </summary>
		public double HeadingColorOpacity { get; set; } = 0.5;

		public System.Windows.Media.Color? CellBackground { get; set; } = ColorHelper.FromStringOrNull("#19000000");
		public System.Windows.Media.Color? CellBorderColor { get; set; } = System.Windows.Media.Colors.Transparent;
		public Thickness CellBorderThickness { get; set; } = new Thickness(1);
		public Thickness CellPadding { get; set; } = new Thickness(0);

	}

	/// <summary>
	/// Supplies two sample columns, each with three values, one of which uses per-cell background
	/// colors.
	/// </summary>
	public class DummyTableVM : TableVM
	{
		public DummyTableVM()
		{
			this.HeadingColorOpacity = 0.5;

			// These assignments repeat the defaults already given in TableVM.
			this.CellBackground = ColorHelper.FromStringOrNull("#19000000");
			this.CellBorderColor = System.Windows.Media.Colors.Transparent;
			this.CellBorderThickness = new Thickness(1);


			this.TableColumns = new List<TableColumnVM>() {
				new TableColumnVM() {
					Header = "Material",
					IsSortColumn = true,
					ColumnHeaderColor = null,
					ColumnWidthOrNAN = 150,
					Values = new List<TableColumnValueVM>()
					{
						new TableColumnValueVM("PET") { BackgroundColor = System.Windows.Media.Colors.LightBlue},
						new TableColumnValueVM("PMMA") { BackgroundColor = System.Windows.Media.Colors.LightGreen },
						new TableColumnValueVM("Others") { BackgroundColor = null },
					}
				},
				new TableColumnVM(){
					Header = "Some Category",
					IsSortColumn = false,
					ColumnHeaderColor = System.Windows.Media.Colors.LightCoral,
					ColumnWidthOrNAN = 100,
					Values = new List<TableColumnValueVM>()
					{
						new TableColumnValueVM("5"),
						new TableColumnValueVM("17"),
						new TableColumnValueVM("593"),
					}
				}
			};
		}
	}

	public class TableColumnVM : VMBase
	{
		public string Header { get; set; } = "";
		public List<TableColumnValueVM> Values { get; set; } = new List<TableColumnValueVM>();
		public System.Windows.Media.Color? ColumnHeaderColor { get; set; } = ColorHelper.FromStringOrNull("#19000000");
		/// <summary>
		/// NaN is the default when no width is given; the sample columns set 150 and 100.
		/// </summary>
		public double ColumnWidthOrNAN { get; set; } = double.NaN;
		/// <summary>
		/// Only the header is set here; the other properties keep their defaults.
		/// </summary>
		public TableColumnVM(string aHeader) {
			Header = aHeader;
		}
		public TableColumnVM() { }
		/// <summary>
		/// this column contains the value used for sorting
		/// </summary>
		public bool IsSortColumn { get; set; } = false;
	}
}
