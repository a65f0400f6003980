using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Math2D;

namespace ZALRIVO.Common.Ui.Layout
{
    /// <summary>
    /// Static helpers that split space among weighted layout sections and place, align and size
    /// rectangles. All results are plain numbers; nothing here keeps state between calls.
    /// </summary>
    public static class LayoutHelpers
    {
        // This function takes a list of sections and returns an array of calculated widths. Returns
        // false if there are no sections or if they cannot be shrunk to fit.
        public static bool GetAbsoluteSizes(uint totalSize, IEnumerable<ILayoutSection> sections, out uint[] widths)
        {
            // Remember the remaining total sizes
            int remainingTotalSize = (int)totalSize;

            // Also remember the total size available for fixed and dynamic flags
            int totalShrinkSize = (int)totalSize, totalGrowSize = (int)totalSize;
            
            // Remember total weights
            uint totalShrinkWeight = 0u, totalGrowWeight = 0u;

            // The sequence is copied once so it is enumerated only once, because the loops below
            // walk it up to three times.
            List<ILayoutSection> sectionList = new List<ILayoutSection>(sections);
            int sectionCount = sectionList.Count;

            // An empty sequence yields false and a null array, the same as a shrink that cannot be
            // done.
            if (sectionCount > 0) {
                // Create result array
                uint[] tmpwidths = new uint[sectionCount];

                uint i = 0;
                foreach (ILayoutSection s in sectionList) {
                    uint weight = s.Weight;
                    // A zero weight counts as one, so every growable or shrinkable section still
                    // takes a share of any change.
                    if (weight == 0) {
                        weight = 1;
                    }
                    uint sizeRequest = s.SizeRequest;
                    
                    // Init result with size request
                    tmpwidths[i] = sizeRequest;
                    
                    // Calculate values for the active flags for growable and shrinkable sections

                    if (s.Flags.HasFlag(LayoutFlags.Grow)) {
                        // totalGrowSize adds the request back here and takes it away again further
                        // down, so growable requests stay in the pool. It ends up as total size
                        // minus the fixed requests only, which the grow pass then shares out.
                        totalGrowWeight += weight;
                        totalGrowSize += (int)sizeRequest;
                    }
                    if (s.Flags.HasFlag(LayoutFlags.Shrink)) {
                        totalShrinkWeight += weight;
                    }

                    // After the loop, remainingTotalSize is total size minus every request. A
                    // negative value means the sections overflow and a positive value means there
                    // is spare space.
                    totalGrowSize -= (int)sizeRequest;
                    remainingTotalSize -= (int)sizeRequest;
                    ++i;
                }

                // On overflow only sections flagged Shrink give up space. With no such section the
                // layout cannot fit and the method returns false.
                if (remainingTotalSize < 0) {
                    if (totalShrinkWeight > 0) {
                        int tmpTotalShrinkNeeded = -remainingTotalSize;
                        uint lastShrinkedSectionIndex = 0;
                        i = 0;
                        foreach (ILayoutSection s in sectionList) {
                            if (s.Flags.HasFlag(LayoutFlags.Shrink)) {
                                uint weight = s.Weight;
                                if (weight == 0) {
                                    weight = 1;
                                }
                                
                                // Each share is rounded up with Ceiling, so the sections together
                                // may give back a little more than needed. The correction below
                                // returns that excess to the last shrunk section. Example: need 5,
                                // two equal weights, each gives Ceiling(2.5) = 3, total 6, so 1
                                // goes back to the last.
                                float shrinkFactor = (float)weight / totalShrinkWeight;

                                uint sizeToShrink = (uint)Math.Ceiling(tmpTotalShrinkNeeded * shrinkFactor);
                                // The subtraction is unsigned, so a share larger than the
                                // section's request is limited to that request and stops at zero.
                                sizeToShrink = Math.Min(sizeToShrink, tmpwidths[i]);
                                tmpwidths[i] -= sizeToShrink;
                                remainingTotalSize += (int)sizeToShrink;
                                lastShrinkedSectionIndex = i;
                            }
                            ++i;
                        }
                        // Any share a section could not give fully is taken from the other
                        // shrinkable sections in order.
                        if (remainingTotalSize < 0) {
                            i = 0;
                            foreach (ILayoutSection s in sectionList) {
                                if (remainingTotalSize < 0 && s.Flags.HasFlag(LayoutFlags.Shrink)) {
                                    uint extra = Math.Min(tmpwidths[i], (uint)(-remainingTotalSize));
                                    tmpwidths[i] -= extra;
                                    remainingTotalSize += (int)extra;
                                }
                                ++i;
                            }
                            if (remainingTotalSize < 0) {
                                widths = null;
                                return false;
                            }
                        }
                        // Add remainder size to last shrinked item in list
                        tmpwidths[lastShrinkedSectionIndex] += (uint)remainingTotalSize;
                        widths = tmpwidths.ToArray();
                        return true;
                    } else {
                        widths = null;
                        return false;
                    }
                } else if (remainingTotalSize > 0) {
                    // Growable sections are set to a share of the pool rather than having it added
                    // to their request. With no Grow section the growFactor stays 0 and the final
                    // remainder still goes to index 0.
                    float growFactor = 0;
                    if (totalGrowWeight > 0) {
                        growFactor = totalGrowSize / (float)totalGrowWeight;
                    }
                    uint lastGrowedSectionIndex = 0;
                    i = 0;
                    foreach (ILayoutSection s in sectionList) {
                        if (s.Flags.HasFlag(LayoutFlags.Grow)) {
                            uint weight = s.Weight;
                            if (weight == 0) {
                                weight = 1;
                            }
                            // Each share is rounded down with Floor, and the leftover goes to the
                            // last growable section. Example: pool 10, weights 1 and 2, growFactor
                            // 3.33, shares 3 and 6, and the last section gets 1 more, ending at 7.
                            uint sizeToGrow = (uint)Math.Floor(weight * growFactor);
                            tmpwidths[i] = sizeToGrow;
                            totalGrowSize -= (int)sizeToGrow;
                            lastGrowedSectionIndex = i;
                        }
                        ++i;
                    }
                    // Add remainder size to last growed item in list
                    tmpwidths[lastGrowedSectionIndex] += (uint)totalGrowSize;
                }
                // The exact-fit case reaches this point directly, and every section keeps its own
                // size request.
                widths = tmpwidths.ToArray();
                return true;
            } else {
                widths = null;
                return false;
            }
        }
        /// <summary>
        /// Calculates the top left corner position of a content rectangle inside a destination rectangle.
        /// </summary>
        /// <param name="destinationRectangle">The destination rectangle.</param>
        /// <param name="contentWidth">Width of the content to place inside.</param>
        /// <param name="contentHeight">Height of the content to place inside.</param>
        /// <param name="xAlignment">Horizontal alignment of the content inside the destination rectangle. Left =
        /// 0, center = 0.5, right = 1.</param>
        /// <param name="yAlignment">Vertical alignment of the content inside the destination rectangle. Top = 
        /// 0, middle = 0.5, bottom = 1</param>
        /// <param name="x">X coordinate of content rectangle (top left)</param>
        /// <param name="y">Y coordinate of content rectangle (top left)</param>
        public static void GetRectanglePosition(IRectangle destinationRectangle, double contentWidth, double contentHeight, double xAlignment, double yAlignment, out double x, out double y)
        {
            // The remaining space is negative when the content is larger than the destination, so
            // the content moves left or up by the overflow times the alignment.
            double remainingWidth = destinationRectangle.Width - contentWidth;
            double remainingHeight = destinationRectangle.Height - contentHeight;
            x = destinationRectangle.X + remainingWidth * xAlignment;
            y = destinationRectangle.Y + remainingHeight * yAlignment;
        }

        /// <summary>
        /// Calculates the top left corner position of a content rectangle inside a destination rectangle.
        /// </summary>
        /// <param name="destinationRectangle">The destination rectangle.</param>
        /// <param name="contentWidth">Width of the content to place inside.</param>
        /// <param name="contentHeight">Height of the content to place inside.</param>
        /// <param name="xAlignment">Horizontal alignment of the content inside the destination rectangle. Left =
        /// 0, center = 0.5, right = 1.</param>
        /// <param name="yAlignment">Vertical alignment of the content inside the destination rectangle. Top = 
        /// 0, middle = 0.5, bottom = 1</param>
        /// <param name="x">X coordinate of content rectangle (top left)</param>
        /// <param name="y">Y coordinate of content rectangle (top left)</param>
        public static void GetRectanglePosition(Rectangle2D destinationRectangle, double contentWidth, double contentHeight, double xAlignment, double yAlignment, out double x, out double y)
        {
            double remainingWidth = destinationRectangle.Width - contentWidth;
            double remainingHeight = destinationRectangle.Height - contentHeight;
            x = destinationRectangle.X + remainingWidth * xAlignment;
            y = destinationRectangle.Y + remainingHeight * yAlignment;
        }

        /// <summary>
        /// Moves a rectangle into another rectangle, adhering to a certain horizontal and vertical spacing
        /// and text position
        /// </summary>
        /// <param name="rectangleToLayout">The rectangle to layout inside the destination rectangle</param>
        /// <param name="destinationRectangle">The destination rectangle</param>
        /// <param name="horizontalSpacing">Horizontal spacing to adhere if there's enough space</param>
        /// <param name="verticalSpacing">Vertical spacing to adhere if there's enough space</param>
        /// <param name="layoutX">X coordinate of moved rectangle</param>
        /// <param name="layoutY">Y coordinate of moved rectangle</param>
        /// <param name="position">Horizontal and vertical text position</param>
        public static void LayoutRectangle(Rectangle rectangleToLayout, Rectangle destinationRectangle,
            double horizontalSpacing, double verticalSpacing, out double layoutX, out double layoutY, TextPosition position)
        {
            // Left and Right keep the spacing away from the near edge, while Center ignores the
            // spacing. Any other value falls back to Left.
            switch (position.HorizontalTextPosition)
            {
                case HorizontalTextPosition.Left:
                    layoutX = destinationRectangle.X + horizontalSpacing;
                    break;
                case HorizontalTextPosition.Center:
                    // Width is cast to long before the subtraction so a wider rectangle gives a
                    // negative offset instead of an unsigned wraparound. This assumes the Width
                    // type is unsigned, which the cast suggests.
                    layoutX = destinationRectangle.X + ((long)destinationRectangle.Width - rectangleToLayout.Width) * 0.5;
                    break;
                case HorizontalTextPosition.Right:
                    layoutX = destinationRectangle.X - horizontalSpacing + destinationRectangle.Width - rectangleToLayout.Width;
                    break;
                default:
                    // If no horizontal position is defined, assume HorizontalTextPosition.Left
                    layoutX = destinationRectangle.X + horizontalSpacing;
                    break;
            }
            
            switch (position.VerticalTextPosition)
            {
                case VerticalTextPosition.Top:
                    layoutY = destinationRectangle.Y + verticalSpacing;
                    break;
                case VerticalTextPosition.Center:
                    // Height is cast to long for the same reason as Width above, so an oversized
                    // rectangle is centred with a negative offset.
                    layoutY = destinationRectangle.Y + ((long)destinationRectangle.Height - rectangleToLayout.Height) * 0.5;
                    break;
                case VerticalTextPosition.Bottom:
                    layoutY = destinationRectangle.Y - verticalSpacing + destinationRectangle.Height - rectangleToLayout.Height;
                    break;
                default:
                    // If no vertical position is defined, assume VerticalTextPosition.Top
                    layoutY = destinationRectangle.Y + verticalSpacing;
                    break;
            }
        }

        /// <summary>
        /// Moves a rectangle into another rectangle, adhering to a certain horizontal and vertical spacing
        /// and text position
        /// </summary>
        /// <param name="rectangleToLayout">The rectangle to layout inside the destination rectangle</param>
        /// <param name="destinationRectangle">The destination rectangle</param>
        /// <param name="horizontalSpacing">Horizontal spacing to adhere if there's enough space</param>
        /// <param name="verticalSpacing">Vertical spacing to adhere if there's enough space</param>
        /// <param name="layoutX">X coordinate of moved rectangle</param>
        /// <param name="layoutY">Y coordinate of moved rectangle</param>
        /// <param name="position">Horizontal and vertical text position</param>
        public static void LayoutRectangle(Rectangle2D rectangleToLayout, Rectangle2D destinationRectangle,
            double horizontalSpacing, double verticalSpacing, out double layoutX, out double layoutY, TextPosition position)
        {
            // This overload follows the same rules as the Rectangle version. Rectangle2D sizes are
            // subtracted without a cast.
            switch (position.HorizontalTextPosition)
            {
                case HorizontalTextPosition.Left:
                    layoutX = destinationRectangle.X + horizontalSpacing;
                    break;
                case HorizontalTextPosition.Center:
                    layoutX = destinationRectangle.X + (destinationRectangle.Width - rectangleToLayout.Width) * 0.5;
                    break;
                case HorizontalTextPosition.Right:
                    layoutX = destinationRectangle.X - horizontalSpacing + destinationRectangle.Width - rectangleToLayout.Width;
                    break;
                default:
                    // If no horizontal position is defined, assume HorizontalTextPosition.Left
                    layoutX = destinationRectangle.X + horizontalSpacing;
                    break;
            }
            
            switch (position.VerticalTextPosition)
            {
                case VerticalTextPosition.Top:
                    layoutY = destinationRectangle.Y + verticalSpacing;
                    break;
                case VerticalTextPosition.Center:
                    layoutY = destinationRectangle.Y + (destinationRectangle.Height - rectangleToLayout.Height) * 0.5;
                    break;
                case VerticalTextPosition.Bottom:
                    layoutY = destinationRectangle.Y - verticalSpacing + destinationRectangle.Height - rectangleToLayout.Height;
                    break;
                default:
                    // If no vertical position is defined, assume VerticalTextPosition.Top
                    layoutY = destinationRectangle.Y + verticalSpacing;
                    break;
            }
        }

        /// <summary>
        /// Gets the width and height of an image that has been rotated.
        /// </summary>
        /// <param name="rotationRadians">The rotation in radians</param>
        /// <param name="imageWidth">Width of the image</param>
        /// <param name="imageHeight">Height of the image</param>
        /// <param name="rotatedWidth">Width of the rotated image</param>
        /// <param name="rotatedHeight">Height of the rotated image</param>
        public static void GetRotatedSize(double rotationRadians, uint imageWidth, uint imageHeight, out uint rotatedWidth, out uint rotatedHeight)
        {
            // Transform (0, 0), (imageWidth, 0), (imageWidth, imageHeight), (0, imageHeight)
            Transform2 transform = new Transform2();
            // Only the rotation is applied, so the result depends on the angle and the image size
            // and not on the origin.
            transform.Rotate(rotationRadians);

            // The extents start at opposite extremes so the first transformed corner sets both the
            // minimum and the maximum.
            double x2Max = double.MinValue;
            double x2Min = double.MaxValue;
            double y2Max = double.MinValue;
            double y2Min = double.MaxValue;
            double xt = 0, yt = 0;
            transform.Transform(ref xt, ref yt);
            x2Max = Math.Max(x2Max, xt);
            x2Min = Math.Min(x2Min, xt);
            y2Max = Math.Max(y2Max, yt);
            y2Min = Math.Min(y2Min, yt);
            xt = imageWidth;
            yt = 0;
            transform.Transform(ref xt, ref yt);
            x2Max = Math.Max(x2Max, xt);
            x2Min = Math.Min(x2Min, xt);
            y2Max = Math.Max(y2Max, yt);
            y2Min = Math.Min(y2Min, yt);
            xt = imageWidth;
            yt = imageHeight;
            transform.Transform(ref xt, ref yt);
            x2Max = Math.Max(x2Max, xt);
            x2Min = Math.Min(x2Min, xt);
            y2Max = Math.Max(y2Max, yt);
            y2Min = Math.Min(y2Min, yt);
            xt = 0;
            yt = imageHeight;
            transform.Transform(ref xt, ref yt);
            x2Max = Math.Max(x2Max, xt);
            x2Min = Math.Min(x2Min, xt);
            y2Max = Math.Max(y2Max, yt);
            y2Min = Math.Min(y2Min, yt);

            // The span is truncated toward zero when it is cast to uint. Example: 100x50 rotated
            // by 90 degrees gives a span near 50 by 100, and a float error just under 50 would
            // become 49.
            rotatedWidth = (uint)(x2Max - x2Min);
            rotatedHeight = (uint)(y2Max - y2Min);
        }

        /// <summary>
        /// Calculates the top left corner position of a content rectangle inside a destination rectangle.
        /// </summary>
        /// <param name="destinationRectangle">The destination rectangle.</param>
        /// <param name="contentWidth">Width of the content to place inside.</param>
        /// <param name="contentHeight">Height of the content to place inside.</param>
        /// <param name="textPosition">Horizontal and vertical text position</param>
        /// <param name="x">X coordinate of content rectangle (top left)</param>
        /// <param name="y">Y coordinate of content rectangle (top left)</param>
        public static void GetRectanglePosition(Rectangle destinationRectangle, double contentWidth, double contentHeight, TextPosition textPosition, 
            out double x, out double y)
        {
            // This overload turns the TextPosition into alignment fractions and then uses the same
            // formula as the numeric overloads, without any spacing.
            double xAlignment, yAlignment;
            textPosition.GetAlignment(out xAlignment, out yAlignment);

            double remainingWidth = destinationRectangle.Width - contentWidth;
            double remainingHeight = destinationRectangle.Height - contentHeight;
            x = destinationRectangle.X + remainingWidth * xAlignment;
            y = destinationRectangle.Y + remainingHeight * yAlignment;
        }

        /// <summary>
        /// Calculates the top left corner position of a content rectangle inside a destination rectangle.
        /// </summary>
        /// <param name="destinationRectangle">The destination rectangle.</param>
        /// <param name="contentWidth">Width of the content to place inside.</param>
        /// <param name="contentHeight">Height of the content to place inside.</param>
        /// <param name="xAlignment">Horizontal alignment of the content inside the destination rectangle. Left =
        /// 0, center = 0.5, right = 1.</param>
        /// <param name="yAlignment">Vertical alignment of the content inside the destination rectangle. Top = 
        /// 0, middle = 0.5, bottom = 1</param>
        /// <param name="x">X coordinate of content rectangle (top left)</param>
        /// <param name="y">Y coordinate of content rectangle (top left)</param>
        public static void GetRectanglePosition(Rectangle destinationRectangle, double contentWidth, double contentHeight, double xAlignment, double yAlignment, out double x, out double y)
        {
            double remainingWidth = destinationRectangle.Width - contentWidth;
            double remainingHeight = destinationRectangle.Height - contentHeight;
            x = destinationRectangle.X + remainingWidth * xAlignment;
            y = destinationRectangle.Y + remainingHeight * yAlignment;
        }
    }
}
