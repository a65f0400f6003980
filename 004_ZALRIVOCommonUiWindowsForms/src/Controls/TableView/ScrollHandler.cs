namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    /// <summary>
    /// A scroll handler implementation which could act as an 'almost' mediator between a 
    /// content viewing  controll and a scroll bar.
    /// </summary>
    public class ScrollHandler
    {
        /// <summary>
        /// <para>
        /// An even which is raised once the scroll position of this scroll handler has been changed.
        /// </para>
        /// </summary>
        public event ScrollHandlerEvent ScrollPositionChanged;

        /// <summary>
        /// Raised by SetContentBounds with the content width and height, computed as max minus min
        /// on each axis.
        /// </summary>
        public event ScrollHandlerContentSizeEvent ContentSizeChanged;

        /// <summary>
        /// The minimum x position of the content coordinate space.
        /// </summary>
        public long ContentMinX { get; private set; }

        /// <summary>
        /// The maximum x position of the content coordinate space.
        /// </summary>
        public long ContentMaxX { get; private set; }

        /// <summary>
        /// The minimum y position of the content coordinate space.
        /// </summary>
        public long ContentMinY { get; private set; }

        /// <summary>
        /// The maximum y position of the content coordinate space.
        /// </summary>
        public long ContentMaxY { get; private set; }

        /// <summary>
        /// <para>
        /// The scroll x position of this scroll handler.
        /// </para>
        /// </summary>
        public long ScrollPositionX
        {
          get { return 0; }
        }
        /// <summary>
        /// <para>
        /// The scroll y position of this scroll handler.
        /// </para>
        /// </summary>
        public long ScrollPositionY
        {
          get { return 0; }
        }

        /// <summary>
        /// Stores the bounds as given, with no ordering check, then reports the size. For bounds
        /// 10..110 by 0..50 the event receives 100 and 50.
        /// </summary>
        public void SetContentBounds(long minX, long minY, long maxX, long maxY)
        {
            ContentMinX = minX;
            ContentMinY = minY;
            ContentMaxX = maxX;
            ContentMaxY = maxY;
            if (ContentSizeChanged != null)
                ContentSizeChanged(maxX - minX, maxY - minY);
        }

    /// <summary>
    /// A method which translates @arg x and @arg y (both inside the content coordinate space) into coordinates
    /// inside the current scroll (view) coordinate space.
    /// </summary>
    /// <param name="x">
    /// The x coordinate inside the content coordinate space.
    /// </param>
    /// <param name="y">
    /// The y coordinate inside the content coordinate space.
    /// </param>
    /// <param name="scrolledX">
    /// The x coordinate inside the current scroll (view) coordinate space.
    /// </param>
    /// <param name="scrolledY">
    /// The y coordinate inside the current scroll (view) coordinate space.
    /// </param>
    public void TranslatePoint(long x, long y, out long scrolledX, out long scrolledY)
      {
        // The translation adds the current scroll position to each content coordinate, so the
        // result moves together with ScrollPositionX and ScrollPositionY.
        scrolledX = x + ScrollPositionX;
        scrolledY = y + ScrollPositionY;
      }

    public void SetScrollPosition(long scrollPositionX, long scrollPositionY)
      {
      }
	}
}
