/*
 * Abstract drag event data: the pointer position is fixed at construction, while subclasses answer
 * queries about the carried data by type string and report the allowed, preferred and chosen
 * effects and whether a drop is possible.
 */
using System;

namespace ZALRIVO.Common.Ui.DragDrop {
    public abstract class AbstractDragEventArgs : EventArgs {
        protected AbstractDragEventArgs(int x, int y) {
            this.X = x;
            this.Y = y;
        }

        public int X { get; private set; }

        public int Y { get; private set; }

        public abstract bool ContainsData(string type);

        public abstract object GetData(string type);

        public abstract DragDropEffects AllowedEffects { get; }

        public abstract DragDropEffects PreferredEffect { get; }

        public abstract DragDropEffects Effect { get; set; }

        public abstract bool CanDrop { get; }
    }
}
