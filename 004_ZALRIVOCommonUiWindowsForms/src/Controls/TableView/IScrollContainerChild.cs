/*
 * Contract between a scroll container and a child. The child reports its desired size, is told its
 * visible height, and can ask to have a rectangle scrolled into view.
 */
using System.Drawing;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    using Size = System.Drawing.Size;

    #region Delegates

    public delegate void SizeRequestChangedDelegate(IScrollContainerChild scrollContainerChild);

    /// <summary>
    /// The container answers through the response callback with the distance it scrolled along each
    /// axis.
    /// </summary>
    public delegate void ScrollToRectangleRequestHandler(System.Drawing.Rectangle rectangle, ScrollToRectangleResponseHandler response);

    public delegate void ScrollToRectangleResponseHandler(double scrolledByX, double scrolledByY);

    #endregion

    public interface IScrollContainerChild
    {
        #region Events

        event ScrollToRectangleRequestHandler ScrollToRectangleRequest;

        event SizeRequestChangedDelegate SizeRequestChanged;

        #endregion

        #region Properties

        uint VisibleHeight
        {
            get;
            set;
        }

        #endregion

        #region Methods

        Size GetSizeRequest();

        #endregion
    }
}
