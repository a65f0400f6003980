/*
 * Maps a pointer position within an item to a tree drop position by splitting the item into four
 * equal bands: the first means Before, the last After, and the middle two Into when allowed.
 */
using ZALRIVO.Common.Tables;

namespace ZALRIVO.Common.Ui.DragDrop {
    public static class DragDropHelpers {
        public static RelativeTreePosition GetRelativeDropPosition(int dropPositionInsideObject, uint objectSize, bool canDropInto, bool canDropAfter = true) {
            // The position is scaled to a band index; for example 30 in a size of 100 gives 1.2,
            // truncated to 1, so Into if allowed, else Before, while 80 gives 3.2 and falls to
            // default. Positions at or beyond the size also reach default.
            switch ((int)((double)dropPositionInsideObject / objectSize * 4)) {
                case 0:
                    return RelativeTreePosition.Before;
                case 1:
                    if (canDropInto)
                        return RelativeTreePosition.Into;
                    else
                        return RelativeTreePosition.Before;
                case 2:
                    if (canDropInto)
                        return RelativeTreePosition.Into;
                    else
                        return RelativeTreePosition.After;
                default:
                    return RelativeTreePosition.After;
            }
        }

        /// <summary>
        /// Same bands, but honours canDropAfter and reports failure: it returns false, with
        /// dropPosition set to Before, when a third- or fourth-band position allows neither Into
        /// nor After.
        /// </summary>
        public static bool GetRelativeDropPosition(int dropPositionInsideObject, uint objectSize, bool canDropInto, bool canDropAfter, out RelativeTreePosition dropPosition) {
            switch ((int)((double)dropPositionInsideObject / objectSize * 4)) {
                case 0:
                    dropPosition = RelativeTreePosition.Before;
                    return true;
                case 1:
                    if (canDropInto) {
                        dropPosition = RelativeTreePosition.Into;
                        return true;
                    }
                    dropPosition = RelativeTreePosition.Before;
                    return true;
                case 2:
                    if (canDropInto) {
                        dropPosition = RelativeTreePosition.Into;
                        return true;
                    }
                    if (canDropAfter) {
                        dropPosition = RelativeTreePosition.After;
                        return true;
                    }
                    break;
                default:
                    if (canDropAfter) {
                        dropPosition = RelativeTreePosition.After;
                        return true;
                    }
                    if (canDropInto) {
                        dropPosition = RelativeTreePosition.Into;
                        return true;
                    }
                    break;
            }
            dropPosition = RelativeTreePosition.Before;
            return false;
        }
    }
}
