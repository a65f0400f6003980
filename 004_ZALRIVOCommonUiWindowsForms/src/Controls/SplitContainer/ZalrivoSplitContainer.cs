/*
 * Provides a split container whose first panel holds a ButtonList, created on first use, and whose
 * second panel holds scrollable content. A horizontal split puts a left-to-right button bar on
 * top; a vertical split puts a top-down button column on the left. The splitter is positioned from
 * the first Paint event. For horizontal splits this waits until a Paint after AddButton has
 * created the bar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.WindowsForms.Controls.ButtonList;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.SplitContainer
{
    [DesignerCategory("")]
    public class ZalrivoSplitContainer : System.Windows.Forms.SplitContainer
    {
        /// <summary>
        /// Fixed at construction; it decides both the direction of the button bar and how the
        /// splitter is positioned.
        /// </summary>
        private readonly Orientation splitOrientation;
		/// <summary>
		/// Requested splitter position for vertical splits; zero or less means a quarter of the
		/// width.
		/// </summary>
		private readonly int splitterDistance;

		public ZalrivoSplitContainer(Orientation splitOrientation, int splitterDistance = 0)  : base()
        {
            this.splitOrientation = splitOrientation;
			this.splitterDistance = splitterDistance;

            BackColor = Color.FromKnownColor(KnownColor.Control);
            Dock = DockStyle.Fill;
            Orientation = splitOrientation;
            TabStop = false;
            Padding = new Padding(0);
            Margin = new Padding(0);
			
            Panel2.AutoScroll = true;
            Paint += SetSplitterBehaviorAfterPaint;
        }

        /// <summary>
        /// Unsubscribes itself first, so it acts only once. For example, a vertical split 800
        /// pixels wide with no distance given gets its splitter at 200. A horizontal split sizes
        /// the top panel to the button bar's height and locks it there.
        /// </summary>
        private void SetSplitterBehaviorAfterPaint(object sender, EventArgs e)
        {
            Paint -= SetSplitterBehaviorAfterPaint;
            if (splitOrientation == Orientation.Vertical)
			{		
				SplitterDistance = splitterDistance > 0 ? splitterDistance : Convert.ToInt32(Width * 0.25);
                BorderStyle = BorderStyle.FixedSingle;
            }
            else // Horizontal
            {																
                // Horizontal splits read buttonList here, so until AddButton has been called
                // this waits for a later paint.
                if (buttonList == null)
                {
                    Paint += SetSplitterBehaviorAfterPaint;
                    return;
                }
                SplitterDistance = buttonList.Height;
                FixedPanel = FixedPanel.Panel1;
                IsSplitterFixed = true;
                BorderStyle = BorderStyle.None;
            }
        }

        public Button AddButton(string name, string text)
        {
            if (buttonList == null)
            {
                // A horizontal split lays its buttons along the top, so the bar flows sideways; a
                // vertical split stacks them in a column.
                var thisBarFlowDirection = splitOrientation == Orientation.Horizontal ? FlowDirection.LeftToRight : FlowDirection.TopDown;
                buttonList = new ButtonList.ButtonList(thisBarFlowDirection);
                Panel1.Controls.Add(buttonList);
            }
            return buttonList.AddButton(name, text);
        }

        public void ClearButtons()
        {
            if (buttonList != null)
                buttonList.ClearButtons();
        }

        public void AddContent(Control control)
        {
            Panel2.Controls.Add(control);
        }

        public void ClearContent()
        {
            Panel2.Controls.Clear();
        }

        /// <summary>
        /// Returns the control collection of Panel2, typed as object.
        /// </summary>
        public Object GetContent()
        {
            return Panel2.Controls;
        }
 
        private ButtonList.ButtonList buttonList;
    }
}
