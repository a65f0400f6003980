/*
 * Holds the drawing settings of the table tree view: grid line style, widths and color, expander
 * sizes, depth padding, node height and indentation mode. Each setter stores the value and raises
 * Modified only when it differs from the stored one, so assigning the same value again fires no
 * event. TotalNodeHeight derives a row's full height from the fixed node height and the horizontal
 * grid width.
 */
using System;
using ZALRIVO.Common.Ui;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
	public class TableTreeViewStyle
	{
        private LineStyle gridStyle;
		private uint horizontalGridWidth;
		private uint verticalGridWidth;
		private Color3b gridColor;

        private uint groupExpanderWidth = 20;
        public uint GroupExpanderWidth
        {
            get { return groupExpanderWidth; }
            set
            {
                if (value != groupExpanderWidth)
                {
                    groupExpanderWidth = value;
                    OnModified();
                }
            }
        }

        private uint groupExpanderSize = 8;
        public uint GroupExpanderSize
        {
            get { return groupExpanderSize; }
            set
            {
                if (value != groupExpanderSize)
                {
                    groupExpanderSize = value;
                    OnModified();
                }
            }
        }

        public LineStyle GridStyle
		{
			get { return gridStyle; }
			set
			{
				if (value != gridStyle)
				{
					gridStyle = value;
					OnModified();
				}
			}
		}

		public uint HorizontalGridWidth
		{
			get { return horizontalGridWidth; }
			set
			{
				if (value != horizontalGridWidth)
				{
					horizontalGridWidth = value;
					OnModified();
				}
			}
		}

		public uint VerticalGridWidth
		{
			get { return verticalGridWidth; }
			set
			{
				if (value != verticalGridWidth)
				{
					verticalGridWidth = value;
					OnModified();
				}
			}
		}

		public Color3b GridColor
		{
			get { return gridColor; }
			set
			{
				// Compared through Color3b.Equals instead of the != used by the other setters.
				if (!Color3b.Equals(gridColor, value))
				{
					gridColor = value;
					OnModified();
				}
			}
		}

        private uint depthPadding = 15;
        public uint DepthPadding
        {
            get { return depthPadding; }
            set
            {
                if (depthPadding != value)
                {
                    depthPadding = value;
                    OnModified();
                }
            }
        }

        /// <summary>
        /// Defaults to 25. Null means rows are sized from their content by TableTreeViewNodeInfo,
        /// and it makes TotalNodeHeight throw.
        /// </summary>
        private int? fixedNodeHeight = 25;
        public int? FixedNodeHeight
        {
            get { return fixedNodeHeight; }
            set
            {
                if (fixedNodeHeight != value)
                {
                    fixedNodeHeight = value;
                    OnModified();
                }
            }
        }

        /// <summary>
        /// Fixed height plus one horizontal grid line, so with the default 25 and a grid width of 1
        /// each row takes 26. It throws NotSupportedException when FixedNodeHeight is null, so
        /// callers check FixedNodeHeight.HasValue first, as TreeListViewNodeVisitor does.
        /// </summary>
        public uint TotalNodeHeight
        {
            get
            {
                if (FixedNodeHeight.HasValue)
                {
                    return (uint)FixedNodeHeight.Value + HorizontalGridWidth;
                }
                throw new NotSupportedException("TotalNodeHeight can't be used, if there's no fixed node height");
            }
        }

        private TableTreeViewIndentationMode indentationMode = TableTreeViewIndentationMode.ExpandFirstColumn;
        public TableTreeViewIndentationMode IndentationMode
        {
            get { return indentationMode; }
            set
            {
                if (indentationMode != value)
                {
                    indentationMode = value;
                    OnModified();
                }
            }
        }

        private uint additionalHeight;
        public uint AdditionalHeight
        {
            get { return additionalHeight; }
            set
            {
                if (value != additionalHeight)
                {
                    additionalHeight = value;
                    OnModified();
                }
            }
        }

        public event EventHandler Modified;
        /// <summary>
        /// Handlers run synchronously inside the setter that changed the value, once per changed
        /// property, so setting several properties raises several events.
        /// </summary>
        private void OnModified()
        {
            if (Modified != null) Modified(this, EventArgs.Empty);
        }
    }
}
