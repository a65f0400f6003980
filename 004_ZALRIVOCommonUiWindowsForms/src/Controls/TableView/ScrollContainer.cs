/*
 * A scrolling panel hosts child controls and sizes each IScrollContainerChild to the client width
 * and to the larger of its requested height and the client height. It also scrolls when a child
 * asks it to. The current scroll offset is cached in displayPosition on scroll bar moves, wheel
 * turns and focus changes, and it is reapplied after each resize so that relayout keeps the view
 * where it was. Children report size changes and scroll requests through events hooked in AddChild
 * and unhooked in RemoveChild. The panel's back color follows the back color of its added
 * children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView;
using System.Diagnostics.Contracts;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
  using Point = System.Drawing.Point;
  using Rectangle = System.Drawing.Rectangle;

  public class ScrollContainer : Panel
  {
    /// <summary>
    /// Last known DisplayRectangle location, which is a negative offset into the content;
    /// OnSizeChanged writes it back after resizing the child.
    /// </summary>
    private Point displayPosition = default(Point);

    public ScrollContainer()
    {
      // With AutoScroll the panel shows scroll bars once the child's bounds exceed the client
      // area, which is how a tall size request becomes scrollable.
      AutoScroll = true;
      SetStyle(ControlStyles.AllPaintingInWmPaint |
               ControlStyles.OptimizedDoubleBuffer |
               ControlStyles.DoubleBuffer,
               true);
      Scroll += OnScroll;
    }
    private void OnScroll(object sender, ScrollEventArgs scrollEventArgs)
    {
      // Caches the offset after the scroll bar has moved the display rectangle.
      this.displayPosition = this.DisplayRectangle.Location;
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
      base.OnMouseWheel(e);

      // Caches the offset after the base class has handled the wheel.
      this.displayPosition = this.DisplayRectangle.Location;
    }

    /// <summary>
    /// The panel calls ScrollToControl when a child becomes active; for the panel itself or a
    /// direct child, returning the current location keeps the view from jumping to the focused
    /// control.
    /// </summary>
    protected override Point ScrollToControl(Control activeControl)
    {
      if ((activeControl == this) || (activeControl.Parent == this))
      {
        this.displayPosition = this.DisplayRectangle.Location;

        return this.displayPosition;
      }
      else
      {
        return base.ScrollToControl(activeControl);
      }
    }

    public void AddChild(Control control)
    {
      Controls.Add(control);

      var scrollContainerChild = control as IScrollContainerChild;
      if (scrollContainerChild != null)
      {
        scrollContainerChild.SizeRequestChanged += ScrollContainerChildOnSizeRequestChanged;
        scrollContainerChild.ScrollToRectangleRequest += ScrollContainerChildOnScrollToRectangleRequest;
        // A zero client height is not passed on, so the child keeps its earlier VisibleHeight
        // until a later resize sets it.
        if (ClientRectangle.Height > 0)
          scrollContainerChild.VisibleHeight = (uint) ClientRectangle.Height;
      }
      control.BackColorChanged += ControlOnBackColorChanged;
      // Applies the child's current color now, not only on its next change.
      ControlOnBackColorChanged(control, EventArgs.Empty);

      // Runs the layout at once so the new child gets its bounds without waiting for a real
      // resize.
      OnSizeChanged(EventArgs.Empty);
    }

    public void RemoveChild(Control control)
    {
      // Controls that are not children are ignored, and their handlers are left untouched.
      if (Controls.Contains(control))
      {
        Controls.Remove(control);
        var scrollContainerChild = control as IScrollContainerChild;
        if (scrollContainerChild != null)
        {
          scrollContainerChild.SizeRequestChanged -= ScrollContainerChildOnSizeRequestChanged;
          scrollContainerChild.ScrollToRectangleRequest -= ScrollContainerChildOnScrollToRectangleRequest;
        }
        control.BackColorChanged -= ControlOnBackColorChanged;
      }
    }

    private void ControlOnBackColorChanged(object sender, EventArgs eventArgs)
    {
      var control = sender as Control;
      if (control != null)
        this.BackColor = control.BackColor;
    }

    /// <summary>
    /// Scrolls to the requested rectangle and reports the change back through the optional
    /// callback; the horizontal part is always 0.
    /// </summary>
    private void ScrollContainerChildOnScrollToRectangleRequest(Rectangle rectangle, ScrollToRectangleResponseHandler response)
    {
      double scrolledByX, scrolledByY;
      this.ScrollTo(rectangle, out scrolledByX, out scrolledByY);
      if (response != null)
        response(scrolledByX, scrolledByY);
    }

    /// <summary>
    /// Works only vertically: the scroll position is the negated DisplayRectangle.Y, the view spans
    /// from that position to position plus client height minus one, and the rectangle is compared
    /// against that span. Example: with height 100 at position 0, a rectangle with Y 150 and height
    /// 20 has bottom 169, which is beyond 99, so the position becomes 169 - 100 = 69 and
    /// scrolledByY is 69. A rectangle above the view instead scrolls its top to the view top;
    /// otherwise nothing moves.
    /// </summary>
    private void ScrollTo(Rectangle rectangle, out double scrolledByX, out double scrolledByY)
    {
      var displayRect = this.DisplayRectangle;
      var scrollPos = -displayRect.Y;
      var visibleHeight = this.ClientRectangle.Height;
      var top = scrollPos;
      var bottom = top;
      var viewBottom = bottom + visibleHeight - 1;
      var rectTop = rectangle.Y;
      var rectBottom = rectangle.Y + rectangle.Height - 1;
      // check if the rectangle which shall be made visible is above the bottom of the visible view area
      if (viewBottom < rectBottom)
      {
        // then scroll to display the complete rectangle
        var scrollPosition = rectBottom - visibleHeight;
        // SetDisplayRectLocation takes the negated scroll position.
        SetDisplayRectLocation(displayRect.X, -scrollPosition);
        scrolledByX = 0;
        scrolledByY = scrollPosition - scrollPos;
      }
      // check if the rectangle which shall be made visible is at the top of the visible view area
      else if (rectTop < top)
      {
        // then scroll to display the complete rectangle
        var scrollPosition = rectTop;
        SetDisplayRectLocation(displayRect.X, -scrollPosition);
        scrolledByX = 0;
        scrolledByY = scrollPosition - scrollPos;
      } else
      {
        // the rectangle is completely visible, so no scrolling is neccessary
        scrolledByX = 0;
        scrolledByY = 0;
      }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      // Lays out only the first IScrollContainerChild found, because the loop breaks after it;
      // other controls are skipped.
      foreach (var obj in Controls)
      {
        var control = obj as Control;
        if (control != null)
        {
          var treeListView = control as IScrollContainerChild;
          if (treeListView != null)
          {
            var sizeRequest = treeListView.GetSizeRequest();
            var clientRect = ClientRectangle;
            var clientWidth = clientRect.Width;
            treeListView.VisibleHeight = (uint)clientRect.Height;
            // Both operands are the client width, so the child always gets exactly that width.
            var width = Math.Max(clientWidth, clientRect.Width);
            var height = Math.Max(sizeRequest.Height, clientRect.Height);
            // The child is placed at AutoScrollPosition so that it lines up with the current
            // scroll offset.
            control.SetBounds(AutoScrollPosition.X, AutoScrollPosition.Y, width, height);
            // Reapplies the cached offset after the child's bounds have changed.
            SetDisplayRectLocation(displayPosition.X, displayPosition.Y);
            break;
          }
        }
      }
      base.OnSizeChanged(e);
    }

    /// <summary>
    /// Resizes the requesting child with the same width and height rule as OnSizeChanged, but
    /// leaves VisibleHeight and the cached offset as they are.
    /// </summary>
    private void ScrollContainerChildOnSizeRequestChanged(IScrollContainerChild scrollContainerChild)
    {
      var sizeRequest = scrollContainerChild.GetSizeRequest();
      var clientRectangle = ClientRectangle;
      var width = Math.Max(clientRectangle.Width, clientRectangle.Width);
      var height = Math.Max(sizeRequest.Height, clientRectangle.Height);
      var control = scrollContainerChild as Control;
      if (control != null)
        control.SetBounds(this.AutoScrollPosition.X, AutoScrollPosition.Y, width, height);
    }
  }
}
