/*
 * Base for control implementations that render through an IRenderContext and ask their host for a
 * relayout or repaint through two events. Assigning GenericControl drives the input wiring: the
 * control is asked to create a pointer handler and a key handler, and the previous ones are
 * disposed when replaced or when the control is cleared. While a pointer handler is attached, its
 * click, press and release events are routed to virtual methods that subclasses override; the base
 * versions do nothing.
 */
using System;
using ZALRIVO.Common.Ui.Input;

namespace ZALRIVO.Common.Ui.Controls {
    public abstract class AbstractGenericControlImplementation : IGenericControlImplementation {
        private AbstractKeyInputHandler keyInputHandler;
        private IGenericControl genericControl;

        public abstract void Render(IRenderContext renderContext);

        public event EventHandler UpdateLayoutRequest;
        public event EventHandler InvalidateRequest;

        protected void EmitUpdateLayoutRequest() {
            // Copying the delegate to a local first means a subscriber detaching between the null
            // check and the call cannot cause a NullReferenceException.
            var handler = UpdateLayoutRequest;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        protected void EmitInvalidateRequest() {
            var handler = InvalidateRequest;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        protected AbstractPointerInputHandler PointerInputHandler { get; private set; }

        /// <summary>
        /// The old handler is unsubscribed from all three button events, and disposed if asked,
        /// before the new one is stored and subscribed, so a replaced handler's events no longer
        /// reach this object; passing the current handler again does nothing, avoiding double
        /// subscription.
        /// </summary>
        protected void SetButtonEventHandler(AbstractPointerInputHandler newEventHandler, bool disposePreviousHandler) {
            if (newEventHandler != this.PointerInputHandler) {
                if (this.PointerInputHandler != null) {
                    this.PointerInputHandler.ButtonClick -= ButtonEventHandlerOnButtonClick;
                    this.PointerInputHandler.ButtonPressed -= ButtonEventHandlerOnButtonPressed;
                    this.PointerInputHandler.ButtonReleased -= ButtonEventHandlerOnButtonReleased;
                    if (disposePreviousHandler) {
                        this.PointerInputHandler.Dispose();
                    }
                }
                this.PointerInputHandler = newEventHandler;
                if (this.PointerInputHandler != null) {
                    this.PointerInputHandler.ButtonClick += ButtonEventHandlerOnButtonClick;
                    this.PointerInputHandler.ButtonPressed += ButtonEventHandlerOnButtonPressed;
                    this.PointerInputHandler.ButtonReleased += ButtonEventHandlerOnButtonReleased;
                }
            }
        }

        /// <summary>
        /// Unlike the pointer path, the key handler is only stored and optionally disposed; no
        /// events are subscribed here.
        /// </summary>
        protected void SetKeyEventHandler(AbstractKeyInputHandler newInputHandler, bool disposePreviousHandler) {
            if (newInputHandler != this.keyInputHandler) {
                if (this.keyInputHandler != null) {
                    if (disposePreviousHandler) {
                        this.keyInputHandler.Dispose();
                    }
                }
                this.keyInputHandler = newInputHandler;
            }
        }


        protected virtual void ButtonEventHandlerOnButtonClick(object sender, ButtonEventArgs args) {
            
        }

        protected virtual void ButtonEventHandlerOnButtonPressed(object sender, ButtonEventArgs args) {
        }
        protected virtual void ButtonEventHandlerOnButtonReleased(object sender, ButtonEventArgs args) {
        }


        public IGenericControl GenericControl {
            get {
                return this.genericControl;
            }
            set {
                // Setting the same control again is ignored, so its handlers are not recreated; a
                // new or null control disposes both current handlers, including any set earlier
                // through the protected setters.
                if (value != this.genericControl) {
                    this.genericControl = value;
                    if (this.genericControl != null) {
                        SetButtonEventHandler(this.genericControl.CreateButtonEventHandler(), true);
                        SetKeyEventHandler(this.genericControl.CreateKeyEventHandler(), true);
                    } else {
                        SetButtonEventHandler(null, true);
                        SetKeyEventHandler(null, true);
                    }
                }
            }
        }
    }
}
