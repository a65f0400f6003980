/*
 * Plain settable width settings for a column, with -1 and 0 as named request modes.
 */
using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
	public class TableTreeViewColumnWidth
	{
		public const int MATCH_CONTENT = -1;
		public const int FILL_CELL = 0;

		public int Request { get; set; }
		public UInt32 Min { get; set; }
		public UInt32 Max { get; set; }
		public int Weight { get; set; }
	}
}
