/*
 * Base for platform drag-and-drop handlers: it keeps two maps from data-type string to permitted
 * DragDropEffects, one for types this object can drag out and one for types it accepts, and
 * exposes events that subclasses raise through the Emit methods. Subclasses supply the source
 * object and start drags via BeginDrag, and registering a drop type calls OnDropDestinationAdded
 * so a subclass can react.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Ui.DragDrop {
    public abstract class AbstractDragDropHandler : AbstractDisposable {
        /// <summary>
        /// Both maps start out null and are only ever assigned the result of DictionaryHelper.Add;
        /// lookups and enumerations treat null as no registered types.
        /// </summary>
        private Dictionary<string, DragDropEffects> dragSourceTypes;
        private Dictionary<string, DragDropEffects> dropDestinationTypes;

        public event EventHandler<AbstractDragEventArgs> DragMove;
        public event EventHandler DragLeave;
        public event EventHandler<DragFinishedEventArgs> DragFinished;
        public event EventHandler<AbstractDragEventArgs> DragDrop;

        protected abstract object DragSourceObject { get; }

        protected void EmitDragMove(AbstractDragEventArgs args) {
            var handler = DragMove;
            if (handler != null) {
                // Move, finish and drop are raised with DragSourceObject as sender, while
                // DragLeave below uses this handler itself, so listeners must not assume one
                // sender type across all four events.
                handler(this.DragSourceObject, args);
            }
        }

        protected void EmitDragLeave() {
            var handler = DragLeave;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        protected void EmitDragFinished(bool canceled) {
            var handler = DragFinished;
            if (handler != null) {
                handler(this.DragSourceObject, new DragFinishedEventArgs(canceled));
            }
        }

        protected void EmitDragDrop(AbstractDragEventArgs args) {
            var handler = DragDrop;
            if (handler != null) {
                handler(this.DragSourceObject, args);
            }
        }

        public void AddDragSource(string type, DragDropEffects dragDropEffects) {
            this.dragSourceTypes = DictionaryHelper.Add(this.dragSourceTypes, type, dragDropEffects);
        }

        /// <summary>
        /// Returns false with None when nothing was registered or the type is unknown; otherwise
        /// gives the effects stored for that type.
        /// </summary>
        public bool GetDragSource(string type, out DragDropEffects dragDropEffects) {
            if (this.dragSourceTypes == null) {
                dragDropEffects = DragDropEffects.None;
                return false;
            }
            return this.dragSourceTypes.TryGetValue(type, out dragDropEffects);
        }

        public void AddDropDestination(string type, DragDropEffects dragDropEffects) {
            this.dropDestinationTypes = DictionaryHelper.Add(this.dropDestinationTypes, type, dragDropEffects);
            // The hook runs after every registration, once per added type, after the map has been
            // updated.
            OnDropDestinationAdded();
        }

        public bool GetDropDestination(string type, out DragDropEffects dragDropEffects) {
            if (this.dropDestinationTypes == null) {
                dragDropEffects = DragDropEffects.None;
                return false;
            }
            return this.dropDestinationTypes.TryGetValue(type, out dragDropEffects);
        }

        /// <summary>
        /// Begins a drag&amp;drop operation which drops data of the specified data type (may be null).
        /// </summary>
        /// <param name="format">Implementation-defined format of the data. May be null.</param>
        /// <param name="data">The data object to drag and drop.</param>
        /// <param name="dragDropEffects">Actions which are permitted by the drag operation.</param>
        public abstract void BeginDrag(string format, object data, DragDropEffects dragDropEffects);

        /// <summary>
        /// Gets all registered drag source types.
        /// </summary>
        /// <returns>The drag source types.</returns>
        public IEnumerable<string> EnumerateDragSourceTypes() {
            // Being an iterator, this check runs on the first MoveNext rather than at the call, so
            // types registered after the call but before enumeration are still seen.
            if (this.dragSourceTypes == null) {
                yield break;
            }
            foreach (var type in this.dragSourceTypes.Keys) {
                yield return type;
            }
        }

        /// <summary>
        /// Gets all registered drop destination types.
        /// </summary>
        /// <returns>The drop destination types.</returns>
        public IEnumerable<string> EnumerateDropDestinationTypes() {
            if (this.dropDestinationTypes == null) {
                yield break;
            }
            foreach (var type in this.dropDestinationTypes.Keys) {
                yield return type;
            }
        }

        /// <summary>
        /// Empty by default; subclasses override it to react when a drop type is added.
        /// </summary>
        protected virtual void OnDropDestinationAdded() {
        }
    }
}
