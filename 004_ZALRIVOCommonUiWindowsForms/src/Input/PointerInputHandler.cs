/*
 * Turns a Control's raw mouse down, up, move and capture-changed events into the base class's
 * generic press, release, click, multi-click, move and drag events. Each single press records its
 * raw position in PressedButtons. When nothing is recorded, moves emit Moved. Otherwise each
 * stored press is compared against the pointer, and a drag starts once half the system drag size
 * is exceeded. Releases emit the release, drop the record, ungrab when the last button goes, and
 * then emit a click or a drag-finished. Pointer capture is tracked in a flag, and losing capture
 * while grabbed discards all press records.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Input
{
    public class PointerInputHandler : AbstractPointerInputHandler
    {
        public Func<Control, Point, Point, Point> PointTranslationFunc { get; set; }

        /// <summary>
        /// Only buttons in this set are processed; presses and releases of other buttons return
        /// false and change no state.
        /// </summary>
        private HashSet<ButtonId> handledButtons = new HashSet<ButtonId> 
        {
            ButtonId.Left,
            ButtonId.Middle,
            ButtonId.Right,
        };

        public void SetHandledButtons(params ButtonId[] buttons)
        {
            // The set is replaced, not extended, so calling this with no arguments disables all
            // press and release handling.
            handledButtons = new HashSet<ButtonId>(buttons); 
        }

        private Control eventSource;

        public Control EventSource
        {
            get { return eventSource; }
            set
            {
                // Assigning the control that is already attached is a no-op, which prevents
                // duplicate handler subscriptions.
                if(value != eventSource)
                {
                    if(eventSource != null)
                    {
                        // The old control is unhooked before the new one is hooked, so it stops
                        // feeding this handler.
                        eventSource.MouseDown -= EventSourceOnMouseDownEvent;
                        eventSource.MouseUp -= EventSourceOnMouseUpEvent;
                        eventSource.MouseMove -= EventSourceOnMouseMove;
                        eventSource.MouseCaptureChanged -= EventSourceOnMouseCaptureChanged;
                    }

                    eventSource = value;

                    if(eventSource != null)
                    {
                        eventSource.MouseDown += EventSourceOnMouseDownEvent;
                        eventSource.MouseUp += EventSourceOnMouseUpEvent;
                        eventSource.MouseMove += EventSourceOnMouseMove;
                        eventSource.MouseCaptureChanged += EventSourceOnMouseCaptureChanged;
                    }
                }
            }
        }

        public PointerInputHandler()
        {
            // The system drag rectangle sets the drag threshold: a drag starts on moving more than
            // half its width or height, for example more than 2 pixels for a 4-pixel size.
            var dragSize = SystemInformation.DragSize;
            DragThreshold = new Size((uint)dragSize.Width, (uint)dragSize.Height);
        }

        public PointerInputHandler(Control eventSource)
            : this()
        {
            EventSource = eventSource;
        }

        protected override void Dispose(bool disposing)
        {
            // On explicit disposal the property setter unhooks all four mouse handlers. The
            // finalizer path only drops the reference without touching the control.
            if(disposing)
            {
                EventSource = null;
            }
            else
            {
                eventSource = null;
            }

            base.Dispose(disposing);
        }

        public static uint GetButtonPressCount(MouseEventArgs buttonEvent)
        {
            // Clicks is the click count Windows Forms reports for this press: 1 for a single
            // press, 2 for the second press of a double click, and so on.
            return (uint)buttonEvent.Clicks;
        }

        private void TranslatePoint(Control widget,
            double originalX, double originalY,
            double originalXRoot, double originalYRoot,
            out int translatedX, out int translatedY)
        {
            // The casts truncate toward zero before any translation is applied.
            translatedX = (int) originalX;
            translatedY = (int) originalY;

            if(PointTranslationFunc != null)
            {
                var translatedPoint = PointTranslationFunc(widget, new Point(translatedX, translatedY), new Point((int)originalXRoot, (int)originalYRoot));
                translatedX = translatedPoint.X;
                translatedY = translatedPoint.Y;
            }
        }

        private ButtonId GetGenericButtonId(MouseButtons nativeButtonId)
        {
            switch(nativeButtonId)
            {
                case MouseButtons.Left: return ButtonId.Left;
                case MouseButtons.Middle: return ButtonId.Middle;
                case MouseButtons.Right: return ButtonId.Right;
                // Any other button, such as XButton1, maps to Unknown. Unknown is not in the
                // default handled set, so those events are ignored.
                default: return ButtonId.Unknown;
            }
        }

        private bool OnButtonPress(object sender, ButtonId buttonId, uint count, MouseEventArgs mouseEventArgs)
        {
            // Returning false tells the caller the event was not handled.
            if(!handledButtons.Contains(buttonId))
                return false;

            if(PressedButtons.ContainsKey(buttonId))
            {
                // Send synthesized button release for the given button id before we 
                // send the button press. This covers improperly handled cases where
                // the native toolkit does not send a proper release event for some reason.
                OnButtonRelease(sender, buttonId, mouseEventArgs);
            }

            // Only a count of 1 records a press. Counts 2 and 3 emit double or triple click
            // without a record, so the following MouseUp finds no record and emits no release.
            // Higher counts do nothing but still return true.
            switch(count)
            {
                case 1:
                    // The stored position is in raw control coordinates, matching what move and
                    // release events compare it with; only the emitted press includes the offsets.
                    long rootX = mouseEventArgs.X + OffsetX;
                    long rootY = mouseEventArgs.Y + OffsetY;

                    // For example, with OffsetX 100, a press at X 5 stores 5 and emits 105.
                    PressedButtons.Add(buttonId, new ButtonPressInfo(mouseEventArgs.X, mouseEventArgs.Y, count));
                    return EmitButtonPress(GetGenericButtonId(mouseEventArgs.Button), rootX, rootY, count, mouseEventArgs);

                case 2:
                    OnButtonDoubleClick(sender, mouseEventArgs);
                    break;

                case 3:
                    OnButtonTripleClick(sender, mouseEventArgs);
                    break;
            }

            return true;
        }

        private bool OnButtonRelease(object sender, ButtonId buttonId, MouseEventArgs buttonEvent)
        {
            if(!handledButtons.Contains(buttonId))
                return false;

            ButtonPressInfo buttonPressInfo;
            // A release with no recorded press, such as after a double click or after capture loss
            // cleared the records, emits nothing and returns false.
            if(PressedButtons.TryGetValue(buttonId, out buttonPressInfo))
            {
                long rootX = buttonEvent.X + OffsetX;
                long rootY = buttonEvent.Y + OffsetY;

                // The release is emitted while the record still exists; the re-check below covers
                // handlers that changed PressedButtons during the emit.
                EmitButtonRelease(buttonId, rootX, rootY, buttonEvent);

                if(PressedButtons.ContainsKey(buttonId))
                {
                    PressedButtons.Remove(buttonId);

                    // Capture is released only when the last recorded button goes up, so a
                    // multi-button drag keeps the grab.
                    if(PressedButtons.Count == 0)
                    {
                        Ungrab();
                    }

                    // A click is emitted only if no drag started and the press carries no NoClick
                    // flag. Otherwise drag-finished reports the stored raw start position and the
                    // raw release position.
                    switch(buttonPressInfo.Count)
                    {
                        case 1:
                            if(!buttonPressInfo.Dragging)
                            {
                                if(!buttonPressInfo.Flags.HasFlag(ButtonPressFlags.NoClick))
                                {
                                    OnButtonClick(sender, buttonEvent);
                                }
                            }
                            else
                            {
                                OnDraggingFinished(sender,
                                    new ButtonDragEventArgs(buttonId,
                                        buttonPressInfo.X, buttonPressInfo.Y,
                                        buttonEvent.X, buttonEvent.Y,
                                        buttonEvent));
                            }
                            break;
                    }
                }

                // Returns true even if a handler removed the record during the release emit.
                return true;
            }

            return false;
        }

        protected void OnButtonClick(object sender, MouseEventArgs buttonEvent)
        {
            // Click, double click and triple click report raw control coordinates without OffsetX
            // or OffsetY, unlike press and release.
            EmitButtonClick(GetGenericButtonId(buttonEvent.Button), buttonEvent.X, buttonEvent.Y, buttonEvent);
        }

        protected void OnButtonDoubleClick(object sender, MouseEventArgs buttonEvent)
        {
            EmitButtonDoubleClick(GetGenericButtonId(buttonEvent.Button), buttonEvent.X, buttonEvent.Y, buttonEvent);
        }

        protected void OnButtonTripleClick(object sender, MouseEventArgs buttonEvent)
        {
            EmitButtonTripleClick(GetGenericButtonId(buttonEvent.Button), buttonEvent.X, buttonEvent.Y, buttonEvent);
        }

        private void OnMoved(int x, int y, MouseEventArgs mouseEventArgs)
        {
            EmitMoved(x, y, mouseEventArgs);
        }

        protected void OnDraggingStarted(object sender, ButtonDragEventArgs args)
        {
            EmitDraggingStarted(args);
        }

        protected void OnDraggingMotion(object sender, ButtonDragEventArgs args)
        {
            EmitDraggingMotion(args);
        }

        protected void OnDraggingFinished(object sender, ButtonDragEventArgs args)
        {
            EmitDraggingFinished(args);
        }

        /// <summary>
        /// These offsets are added only to emitted press and release coordinates; stored positions,
        /// moves, clicks and drag arguments stay in raw control coordinates.
        /// </summary>
        public long OffsetX;
        public long OffsetY;

        private void EventSourceOnMouseDownEvent(object sender, MouseEventArgs args)
        {
            var nativeButtonId = args.Button;
            var buttonCount = GetButtonPressCount(args);

            OnButtonPress(sender, GetGenericButtonId(nativeButtonId), buttonCount, args);
        }

        private void EventSourceOnMouseUpEvent(object sender, MouseEventArgs args)
        {
            OnButtonRelease(sender, GetGenericButtonId(args.Button), args);
        }

        private void EventSourceOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            int currentX = mouseEventArgs.X;
            int currentY = mouseEventArgs.Y;

            // The loop iterates a copy, so handlers run from inside it can add or remove press
            // records without breaking the enumeration.
            var buttonPressInfos = new Dictionary<ButtonId, ButtonPressInfo>(PressedButtons);

            if(buttonPressInfos.Count > 0)
            {
                foreach(var pair in buttonPressInfos)
                {
                    var buttonPressInfo = pair.Value;

                    if(buttonPressInfo.Dragging)
                    {
                        var dragArgs = new ButtonDragEventArgs(pair.Key, buttonPressInfo.X, buttonPressInfo.Y,
                                                               currentX, currentY, mouseEventArgs);
                        OnDraggingMotion(sender, dragArgs);
                    }
                    else
                    {
                        // The threshold is strict and uses integer halves: with a drag width of 5,
                        // the half is 2, so a horizontal move of 3 starts a drag and a move of 2
                        // does not.
                        if(Math.Abs(buttonPressInfo.X - currentX) > DragThreshold.Width / 2
                           || Math.Abs(buttonPressInfo.Y - currentY) > DragThreshold.Height / 2)
                        {
                            buttonPressInfo.Dragging = true;

                            var dragArgs = new ButtonDragEventArgs(pair.Key, buttonPressInfo.X, buttonPressInfo.Y,
                                                                    currentX, currentY, mouseEventArgs);
                            // The drag start and the first motion share the same arguments, so
                            // listeners also get a motion for the move that crossed the threshold.
                            OnDraggingStarted(sender, dragArgs);

                            OnDraggingMotion(sender, dragArgs);
                        }
                    }
                }
            }
            else
            {
                // Moved fires only when no press is recorded. While a button is held, moves below
                // the threshold produce no event at all.
                OnMoved(currentX, currentY, mouseEventArgs);
            }
        }

        /// <summary>
        /// Set by Grab and cleared by Ungrab or by capture loss while grabbed.
        /// </summary>
        public object GrabContextObject { get; private set; }

        private bool isPointerGrabbed;

        public override void Grab(object contextObject)
        {
            // A second Grab while already grabbed is ignored and keeps the first context object.
            if(!isPointerGrabbed)
            {
                eventSource.Capture = true;
                isPointerGrabbed = true;
                GrabContextObject = contextObject;
            }
        }

        public override void Ungrab()
        {
            if(isPointerGrabbed)
            {
                eventSource.Capture = false;
                isPointerGrabbed = false;
                GrabContextObject = null;
            }
        }

        private void EventSourceOnMouseCaptureChanged(object sender, EventArgs eventArgs)
        {
            // If capture changes while this handler believes it holds the grab, the grab state and
            // every press record are dropped. Later releases of those buttons then emit nothing.
            if(isPointerGrabbed)
            {
                isPointerGrabbed = false;
                GrabContextObject = null;
                PressedButtons.Clear();
            }
        }
    }
}
