/*
 * Builds a single row or single column of flat buttons separated by thin 3D lines, and keeps the
 * buttons sized to fit the panel. AddButton appends a button and a trailing separator, then calls
 * the size handler directly; the same handler also runs on every SizeChanged. That handler first
 * sizes the separators and the cross-axis extent. AdjustButtonsDimensions then measures the
 * children and shares the space left after the separators among the buttons. Clicking a button
 * highlights it, clears the highlight on the others and raises ButtonClicked. Only controls whose
 * exact type is Button count as buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.ButtonList
{
    using Size = System.Drawing.Size;

    /// <summary>
    /// Children alternate between separator lines and buttons, and begin and end with a separator
    /// once any button exists.
    /// </summary>
    [DesignerCategory("")]
    public class ButtonList : FlowLayoutPanel
    {
        public event EventHandler ButtonClicked;
       
        /// <summary>
        /// Upper limit for button height in a vertical list, and also the starting height of the
        /// first button added.
        /// </summary>
        public int VerticalMaxButtonHeight = 50;
        /// <summary>
        /// Height of the strip and of every child in a horizontal list.
        /// </summary>
        public int HorizontalButtonHeight = 30;
        /// <summary>
        /// Used only to compute the scroll area in SetButtonsHeight; ThisSizeChanged sets separator
        /// size to a fixed 2 pixels.
        /// </summary>
        public int LineThicknessBetweenButtons = 2;       

        /// <summary>
        /// Vertical lists fill their parent, and horizontal lists dock to the top at
        /// HorizontalButtonHeight. Wrapping is off, so the children always form one line.
        /// </summary>
        public ButtonList(FlowDirection flowDirection)
        {
            switch (flowDirection)
            {
                case FlowDirection.TopDown:
                case FlowDirection.BottomUp:
                    Dock = DockStyle.Fill;
                    break;
                case FlowDirection.LeftToRight:
                case FlowDirection.RightToLeft:
                    Dock = DockStyle.Top;
                    Height = HorizontalButtonHeight;
                    break;
            }

            FlowDirection = flowDirection;
            WrapContents = false;
            Margin = new Padding(0);
            Padding = new Padding(0);
            // Refits the children whenever the panel is resized, as long as it has any children.
            SizeChanged += ThisSizeChanged;
        }

        /// <summary>
        /// The new button takes the average size of the existing buttons. For example, two buttons
        /// of heights 40 and 50 give a new height of 45. With no buttons yet, it keeps
        /// VerticalMaxButtonHeight.
        /// </summary>
        public Button AddButton(string name, string text)
        {
            int buttonsCount, buttonsTotalHeight, buttonsTotalWidth;
            GetAllButtonsDimensions(out buttonsCount, out buttonsTotalHeight, out buttonsTotalWidth);//do nothing if button is called for the first time

            // The leading separator is added only to an empty panel, so only the first button has
            // one before it.
            if (Controls.Count == 0)
                Controls.Add(new LineBetweenControls());

            var button = new Button
            {
                Text = text,
                Name = name,
                Height = VerticalMaxButtonHeight,
                Margin = new Padding(0),
                Padding = new Padding(0),
                FlatStyle = FlatStyle.Flat,
                TabStop = false,
            };
            button.FlatAppearance.BorderSize = 0;
            button.MinimumSize = new Size(0, button.Font.Height); //Adding this line because of boarders between Buttons
            if (buttonsCount != 0)
            {
                button.Height = buttonsTotalHeight / buttonsCount;
                button.Width = buttonsTotalWidth / buttonsCount;
            }
            Controls.Add(button);
            button.Click += OnButtonClicked;
            Controls.Add(new LineBetweenControls());
            // Called directly so the new button is fitted at once rather than on the next resize.
            ThisSizeChanged(new object(), new EventArgs());

            return button;
        }

        /// <summary>
        /// Removes the separators as well as the buttons, so the next AddButton adds a new leading
        /// separator.
        /// </summary>
        public void ClearButtons()
        {
            Controls.Clear();
        }

        private void OnButtonClicked(object sender, EventArgs e)
        {
            foreach (Control control in Controls)
            {
                // Only exact Button instances are reset; separators and Button subclasses keep
                // their colour.
                if (control.GetType() == typeof(Button))
                    control.BackColor = Color.Transparent;
            }
            var send = sender as Button;
            if (send != null)
                send.BackColor = SystemColors.Highlight;
            // Copies the delegate to a local first, so a handler that unsubscribes between the
            // check and the call cannot cause a null invocation.
            var temp = ButtonClicked;
            if (temp != null) temp(sender, e);
        }

        /// <summary>
        /// The space for buttons is the panel extent minus all non-button children, which are the
        /// separators. Vertical example: Height 200 with three buttons and four 2-pixel lines
        /// leaves 192, or 64 each, which is capped at VerticalMaxButtonHeight 50. At Height 100 it
        /// leaves 92, giving 30 each. Horizontal lists have no cap: the remaining width is split
        /// evenly, and integer division drops the remainder.
        /// </summary>
        private void AdjustButtonsDimensions()
        {
            int buttonsCount, buttonsTotalHeight, buttonsTotalWidth;
            GetAllButtonsDimensions(out buttonsCount, out buttonsTotalHeight, out buttonsTotalWidth);
            if (buttonsCount < 1) return; //do nothing if there are no buttons

            int containerCount, containerTotalHeight, containerTotalWidth;
            GetAllControlsDimensions(out containerCount, out containerTotalHeight, out containerTotalWidth);
            switch (FlowDirection)
            {
                case FlowDirection.TopDown:
                case FlowDirection.BottomUp:
                    var newHeight = Height - (containerTotalHeight - buttonsTotalHeight);
                    if (newHeight/buttonsCount < VerticalMaxButtonHeight)
                        SetButtonsHeight(newHeight/buttonsCount, buttonsCount);
                    else 
                        SetButtonsHeight(VerticalMaxButtonHeight, buttonsCount); //Set to max height
                    break;
                case FlowDirection.LeftToRight:
                case FlowDirection.RightToLeft:
                    var newWidth = Width - (containerTotalWidth - buttonsTotalWidth);
                    SetButtonsWidth(newWidth/buttonsCount);
                    break;
            }
        }

        private void SetButtonsHeight(int newHeight, int countButtons)
        {
			try
			{
				SuspendLayout();
				foreach (Control control in Controls)
				{
					if (control.GetType() == typeof (Button))
					{
						// A button never goes below font height plus 5; a 13-pixel font gives 18.
						// When that floor applies, the panel scrolls instead of squeezing the
						// buttons further.
						var minHeight = control.Font.Height + 5;
						if (newHeight >= minHeight)
						{
							control.Height = newHeight;
							AutoScroll = false;
						}
						else
						{
							control.Height = minHeight;
							// The scroll area covers every button at the floor plus one more
							// separator than there are buttons. Three buttons at 18 with 2-pixel
							// separators give 3*18 + 4*2 = 62.
							AutoScrollMinSize = new Size(0, (countButtons)*(minHeight)+(countButtons+1)*LineThicknessBetweenButtons); //Makes sense because of testing for AutoScroll in ThisSizeChanged() // + 2 for boarders
							AutoScroll = true;
							HScroll = true;
						}
					}
				}
				return;
			}
			finally
			{
				ResumeLayout();
			}
	    }

        private void SetButtonsWidth(int newWidth)
        {
            foreach (Control control in Controls)
            {
                if (control.GetType() == typeof(Button))
                {
                    control.Width = newWidth;
                }
            }
            return;
        }

        /// <summary>
        /// Sums exact-type Button children only. All outputs are zero when there are none, which
        /// AddButton and AdjustButtonsDimensions test for.
        /// </summary>
        private void GetAllButtonsDimensions(out int buttonsCount, out int buttonsTotalHeight,
                                             out int buttonsTotalWidth)
        {
            buttonsCount = 0;
            buttonsTotalHeight = 0;
            buttonsTotalWidth = 0;
            foreach (Control control in Controls)
            {
                if (control.GetType() == typeof (Button))
                {
                    buttonsCount++;
                    buttonsTotalHeight += control.Height;
                    buttonsTotalWidth += control.Width;
                }
            }
        }

        /// <summary>
        /// Sums over all children, separators included, so subtracting the button totals yields the
        /// separators' share.
        /// </summary>
        private void GetAllControlsDimensions(out int controlsCount, out int controlsTotalHeight,
                                              out int controlsTotalWidth)
        {
            controlsCount = 0;
            controlsTotalHeight = 0;
            controlsTotalWidth = 0;
            foreach (Control control in Controls)
            {
                controlsCount++;
                controlsTotalHeight += control.Height;
                controlsTotalWidth += control.Width;
            }
        }

        /// <summary>
        /// Does nothing on an empty panel. Separators are sized before AdjustButtonsDimensions
        /// measures them, because it subtracts their current extent from the available space.
        /// </summary>
        private void ThisSizeChanged(object sender, EventArgs e)
        {
            if (Controls.Count == 0) return;
            //For SetButtonsHeight - SetButtonsWidth
            try
            {
                switch (FlowDirection)
                {
                    case FlowDirection.TopDown:
                    case FlowDirection.BottomUp:
                        SuspendLayout();
                        foreach (Control control in Controls)
                            if (control.GetType() == typeof(LineBetweenControls))
                                control.Height = 2;
                        AdjustButtonsDimensions();
                        foreach (Control control in Controls)
                        {
                            // Widths are set after the button heights, so VScroll reflects the new
                            // layout. While the vertical scroll bar shows, the children are
                            // narrowed by its width.
                            if (VScroll)
                                control.Width = Width - SystemInformation.VerticalScrollBarWidth;
                            else 
                                control.Width = Width;
                        }
                        break;

                    case FlowDirection.LeftToRight:
                    case FlowDirection.RightToLeft:
                        foreach (Control control in Controls)
                            control.Height = HorizontalButtonHeight;
                        foreach (Control control in Controls)
                            if (control.GetType() == typeof (LineBetweenControls))
                            {
                                control.Width = 2;
                                // Only the trailing separator docks right, which pins it to the
                                // far edge of the strip.
                                if (Controls.IndexOf(control) == Controls.Count - 1)
                                    control.Dock = DockStyle.Right;
                            }
                        AdjustButtonsDimensions();
                        break;
                }
            }
            finally
            {
                ResumeLayout();
            }
        }
    }

    /// <summary>
    /// Thin separator drawn with a 3D border. AutoSize is off, so ButtonList alone sets its size.
    /// </summary>
    internal class LineBetweenControls : Label
    {
        public LineBetweenControls()
        {
            AutoSize = false;
            BorderStyle = BorderStyle.Fixed3D;
            Padding = new Padding(0);
            Margin = new Padding(0);
        }
    }
}
