using System;
using System.Drawing;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.Rendering;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.ToolTip
{
	using Point = System.Drawing.Point;

	/// <summary>
	/// Hover tooltip for a tree view. It shows a separate form on MouseHover and hides it again on
	/// mouse movement or loss of capture.
	/// </summary>
	internal class TableTreeViewToolTip<TKey>: IDisposable
	{
		public class PopupEventArgs: EventArgs
		{
			/// <summary>
			///   X position of the control's client area where to show the tool tip
			/// </summary>
			public int X;

			/// <summary>
			///   Y position of the control's client area where to show the tool tip
			/// </summary>
			public int Y;

			/// <summary>
			///   Minimum Width of the tool tip text
			/// </summary>
			public uint MinWidth;

			/// <summary>
			///   Minimum height of the tool tip text
			/// </summary>
			public uint MinHeight;

			/// <summary>
			///   Width of the tool tip text. If not set, it will be expanded to fit the text if needed
			/// </summary>
			public uint? Width;

			/// <summary>
			///   Height of the tool tip text. If not set, it will be expanded to fit the text if needed
			/// </summary>
			public uint? Height;

			/// <summary>
			///   Cancel the showing of the tool tip if set to true
			/// </summary>
			public bool Cancel;

			/// <summary>
			///   Title of the tool tip
			/// </summary>
			public string ToolTipTitle;

			/// <summary>
			///   Text of the tool tip, null to use the Text of the tree list view
			/// </summary>
			public string ToolTipText;

			/// <summary>
			///   Use monospace font for the tool tip text
			/// </summary>
			public bool ToolTipMonospaceFont;

			/// <summary>
			///   Horizontal padding of the tool tip text
			/// </summary>
			public uint HorizontalPadding = 2;

			/// <summary>
			///   Vertical padding of the tool tip text
			/// </summary>
			public uint VerticalPadding = 2;

			/// <summary>
			///   Constructor
			/// </summary>
			/// <param name="x">X position of the control's client area where to show the tool tip</param>
			/// <param name="y">Y position of the control's client area where to show the tool tip</param>
			public PopupEventArgs(int x, int y)
			{
				X = x;
				Y = y;
				// By default the handler gets no fixed size, so the tooltip is autosized unless
				// the handler sets Width or Height.
				Cancel = false;
			}
		}

		public delegate void PopupEventHandler(object sender, PopupEventArgs popupEventArgs);

		public event PopupEventHandler Popup;

		/// <summary>
		///   Show tool tip
		/// </summary>
		/// <param name="x">X position of the control's client area where to show the tool tip</param>
		/// <param name="y">Y position of the control's client area where to show the tool tip</param>
		private bool Show(int x, int y)
		{
			var originalX = x;
			var originalY = y;
			string toolTipTitle = null;
			var toolTipText = this.Text;
			// With no Popup handler the padding stays 0, not the event-args default of 2.
			uint horizontalPadding = 0, verticalPadding = 0;
			var autosizeWidth = true;
			uint width = 0;
			var autosizeHeight = true;
			uint height = 0;

			var eventHandler = Popup;
			if (eventHandler != null)
			{
				var popupEventArgs = new PopupEventArgs(x, y);
				eventHandler(this, popupEventArgs);
				// A handler can cancel the tooltip. In that case visible stays unchanged and
				// nothing is shown.
				if (popupEventArgs.Cancel)
					return false;

				x = popupEventArgs.X;
				y = popupEventArgs.Y;

				if (popupEventArgs.Width.HasValue)
				{
					autosizeWidth = false;
					width = popupEventArgs.Width.Value;
				}
				if (popupEventArgs.Height.HasValue)
				{
					autosizeHeight = false;
					height = popupEventArgs.Height.Value;
				}

				// MinWidth only takes effect for a fixed width. When autosizing, the measured
				// width overwrites this value later.
				width = Math.Max(width, popupEventArgs.MinWidth);

				horizontalPadding = popupEventArgs.HorizontalPadding;
				verticalPadding = popupEventArgs.VerticalPadding;

				if (popupEventArgs.ToolTipText != null)
				{
					toolTipText = popupEventArgs.ToolTipText;
				}

				toolTipTitle = popupEventArgs.ToolTipTitle;
			}

			// Show actual tool tip
			var topLevelControl = TableTreeView.TopLevelControl ?? TableTreeView;
			if (topLevelControl != null)
			{
				// First translate the event mouse position from the control's space to screen coordinates
				// Then, translate the desired position of the screen coordinates to the form's client area
				var clientPosition = TableTreeView.PointToScreen(new Point(originalX, originalY));
				var controlPosition = TableTreeView.PointToScreen(new Point(x, y));
				x = controlPosition.X;
				y = controlPosition.Y;

				// Measure the form size
				uint minWidth, minHeight, margin;
				// Every combination calls MeasureSize, but only the dimensions still marked for
				// autosizing are written back into width and height. The other outputs go to
				// throwaway variables.
				if (autosizeWidth)
				{
					if (autosizeHeight)
						toolTipForm.MeasureSize(null, null, toolTipTitle, toolTipText, 0, out width, out height, out minWidth, out minHeight, out margin);
					else
					{
						uint minWidth2;
						toolTipForm.MeasureSize(null, null, toolTipTitle, toolTipText, 0, out width, out minWidth2, out minWidth, out minHeight, out margin);
					}
				}
				else
				{
					uint dummyHeight;
					if (autosizeHeight)
						toolTipForm.MeasureSize(null, null, toolTipTitle, toolTipText, width, out dummyHeight, out height, out minWidth, out minHeight, out margin);
					else
					{
						uint dummyMinWidth, dummyMinHeight;
						toolTipForm.MeasureSize(null, null, toolTipTitle, toolTipText, width, out dummyHeight, out dummyMinWidth, out dummyMinHeight, out minHeight, out margin);
					}
				}

				// Prepare for showing
				toolTipForm.Title = toolTipTitle;
				toolTipForm.Text = toolTipText;
				toolTipForm.HorizontalPadding = horizontalPadding;
				toolTipForm.VerticalPadding = verticalPadding;

				// Calculate the rectangle of the form
				var rectangle = UiHelper.AlignPopupRectangleToScreen(clientPosition.X, clientPosition.Y, x, y, width, height);

				// Set bounds, show
				toolTipForm.SetBounds(rectangle.X, rectangle.Y, (int)rectangle.Width, (int)rectangle.Height);
				// The form is shown only once and is then merely moved, so showing it again does
				// not steal focus or flicker.
				if (!toolTipForm.Visible)
					toolTipForm.Show(topLevelControl);

				// Capture changes so that the form is hidden when the captured is lost
				this.TableTreeView.Capture = true;
				// The handler removes itself when it runs, so each Show adds exactly one
				// subscription for one capture change.
				this.TableTreeView.MouseCaptureChanged += TableTreeViewOnMouseCaptureChanged;
			}

			visible = true;
			return true;
		}

		/// <summary>
		///   Hide tool tip
		/// </summary>
		private void Hide()
		{
			// Uncapture
			this.TableTreeView.Capture = false;
			// Guards against a call made after Dispose has already released the form.
			if (toolTipForm != null)
				toolTipForm.Hide();
			visible = false;
		}

		private void TableTreeViewOnMouseCaptureChanged(object sender, EventArgs eventArgs)
		{
			this.TableTreeView.MouseCaptureChanged -= TableTreeViewOnMouseCaptureChanged;
			Hide();
		}

		private void TableTreeViewOnMouseEnter(object sender, EventArgs eventArgs)
		{
		}

		private void TableTreeViewOnMouseLeave(object sender, EventArgs eventArgs)
		{
		}

		private bool visible;
		private int lastMousePositionX, lastMousePositionY;
		public string Text;

		private void TableTreeViewOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
		{
			// Windows Forms can raise MouseMove without the pointer actually moving, so only real
			// movement hides the tooltip or resets the hover.
			if (lastMousePositionX != mouseEventArgs.X || lastMousePositionY != mouseEventArgs.Y)
			{
				lastMousePositionX = mouseEventArgs.X;
				lastMousePositionY = mouseEventArgs.Y;

				if (visible)
				{
					Hide();
				}
				else if (hovered)
				{
					// The caller's reset re-arms hover detection, so a new MouseHover fires at the
					// new position.
					resetMouseEventArgsDelegate();
				}
			}
		}

		private bool hovered;

		private void TableTreeViewOnMouseHover(object sender, EventArgs eventArgs)
		{
			hovered = true;
			if (Show(lastMousePositionX, lastMousePositionY))
				visible = true;
		}

		private TableTreeViewToolTipForm toolTipForm = new TableTreeViewToolTipForm();
		private Action resetMouseEventArgsDelegate;

		public TableTreeViewToolTip(TableTreeView<TKey> tableTreeView, Action resetMouseEventArgsDelegate)
		{
			// Required because the mouse-move handler calls it with no null check.
			if (resetMouseEventArgsDelegate == null)
				throw new ArgumentNullException("resetMouseEventArgsDelegate");

			this.TableTreeView = tableTreeView;
			this.resetMouseEventArgsDelegate = resetMouseEventArgsDelegate;
		}

		public void Dispose()
		{
			if (toolTipForm != null)
			{
				toolTipForm.Hide();
				toolTipForm.Dispose();
				toolTipForm = null;
			}
			// Clearing the view unhooks every event handler and hides the tooltip if it is
			// visible.
			this.TableTreeView = null;
		}

		private TableTreeView<TKey> tableTreeView;

		public TableTreeView<TKey> TableTreeView
		{
			get
			{
				return this.tableTreeView;
			}
			private set
			{
				// Hides the tooltip before switching views, so the capture is released on the old
				// control.
				if (value != this.tableTreeView)
				{
					if (visible)
						Hide();

					if (this.tableTreeView != null)
					{
						this.tableTreeView.Disposed -= TableTreeViewOnDisposed;
						this.tableTreeView.MouseMove -= TableTreeViewOnMouseMove;
						this.tableTreeView.MouseHover -= TableTreeViewOnMouseHover;
						this.tableTreeView.MouseEnter -= TableTreeViewOnMouseEnter;
						this.tableTreeView.MouseLeave -= TableTreeViewOnMouseLeave;
					}

					this.tableTreeView = value;

					if (this.tableTreeView != null)
					{
						this.tableTreeView.MouseMove += TableTreeViewOnMouseMove;
						this.tableTreeView.MouseHover += TableTreeViewOnMouseHover;
						this.tableTreeView.MouseEnter += TableTreeViewOnMouseEnter;
						this.tableTreeView.MouseLeave += TableTreeViewOnMouseLeave;
						this.tableTreeView.Disposed += TableTreeViewOnDisposed;
					}
				}
			}
		}

		private void TableTreeViewOnDisposed(object sender, EventArgs eventArgs)
		{
			// Detaches from the disposed view so that it no longer raises events into this object.
			this.TableTreeView = null;
		}
	}
}
