/*
 * Centres content in a table whose outer columns of 10 percent frame an inner area. Two rows of 50
 * percent above and below enclose the content rows that AddContent inserts. SetInnerColumnStyles
 * replaces the inner columns and keeps the 10 percent margins. After each paint, the scroll
 * minimum grows to the measured size of the inner cells.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TablePanel
{
    using Size = System.Drawing.Size;

    [DesignerCategory("")]
    public class CenteredTablePanel : TableLayoutPanel
    {
        public CenteredTablePanel()
            : base()
        {
			Dock = DockStyle.Fill;

			Padding = new Padding(0);
			Margin = new Padding(0);
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			AutoSize = true;
			AutoScroll = false;
			ColumnCount = 3; 
			ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10));
            ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 80));
            ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10));

            // The two 50 percent rows are the top and bottom spacers; content rows go between
            // them.
            RowCount = 2;
            RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            RowStyles.Add(new RowStyle(SizeType.Percent, 50));

			Paint += SetAutoScrollMinSizeAfterPaint;
        }

        /// <summary>
        /// Any number of inner columns may be given. AddContent counts its column index from the
        /// first of them.
        /// </summary>
        public void SetInnerColumnStyles(ColumnStyle[] innerColumnStyles)
        {
            ColumnStyles.Clear();
            ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10));
            foreach (var style in innerColumnStyles)
            {
                ColumnStyles.Add(style);
            }
            ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10));
            ColumnCount = ColumnStyles.Count;
        }

        /// <summary>
        /// With createNewRow, an AutoSize row is inserted just before the bottom spacer and the
        /// control goes into it; on a new panel, RowCount becomes 3 and row 1 is used and returned.
        /// Without it, the control goes into row RowCount - 2, which is the latest inserted row or,
        /// on a new panel, the top spacer. innerColumn is offset by one to skip the left margin
        /// column. A null control only adds the row.
        /// </summary>
        public int AddContent(Control control, bool createNewRow, int innerColumn, bool? autoSize = null)
        {

            if (createNewRow)
            {
                RowCount++;
                RowStyles.Insert(RowStyles.Count - 1, new RowStyle(SizeType.AutoSize));
            
            }
            if (control != null)
            { 
                if (autoSize != null) control.AutoSize = (bool)autoSize;
                    control.Margin = new Padding(0);
                control.Padding = new Padding(0);
                Controls.Add(control, innerColumn + 1, RowCount - 2);  
            }
            return RowCount - 2;
        }

        public void ClearContent()
        {
            Controls.Clear();
        }

        public Control.ControlCollection GetContent()
        {
            return Controls;
        }
    
        /// <summary>
        /// Sums every row height and column width except the first and last, adds the bottom and
        /// right padding, and only ever enlarges AutoScrollMinSize.
        /// </summary>
        private void SetAutoScrollMinSizeAfterPaint(object sender, PaintEventArgs e)
        {
			int mwidth = 0, mheight = 0;
			for (int j = 1; j < GetRowHeights().Length - 1; ++j)
			{
				mheight += GetRowHeights()[j];
			}
			mheight += Padding.Bottom;
			for (int j = 1; j < GetColumnWidths().Length - 1; ++j)
			{
				mwidth += GetColumnWidths()[j]; //angeblich nötig, weil letztes inner column immer nur width 0 hat
			}
			mwidth += Padding.Right;
			if (AutoScrollMinSize.Height < mheight || AutoScrollMinSize.Width < mwidth)
				AutoScrollMinSize = new Size(mwidth, mheight);
			}              
    }
}
