/*
 * Base for pointer input handlers. Derived classes turn native input into calls to the protected
 * Emit methods, which raise the matching public events and return whether any handler was
 * attached. Per-button press state lives in PressedButtons, keyed by ButtonId, which derived
 * classes can fill. IsButtonDown, GetButtonDownPosition and the Set methods read or update that
 * state, and ResetAllPressedButtons clears it and then calls the derived Ungrab.
 */
using System;
using System.Collections.Generic;

using ZALRIVO.Common;
using ZALRIVO.Common.Ui;
using ZALRIVO.Common.Input;
using ZALRIVO.Common.Math2D;


namespace ZALRIVO.Common.Ui.Input
{
    public abstract class AbstractPointerInputHandler : AbstractDisposable, IPointerInputHandler
    {
        #region IPointerInputHandler Members

        public event EventHandler<ButtonEventArgs> ButtonPressed;
        public event EventHandler<ButtonEventArgs> ButtonReleased;
        public event EventHandler<ButtonEventArgs> ButtonClick;
        public event EventHandler<ButtonEventArgs> ButtonDoubleClick;
        public event EventHandler<ButtonEventArgs> ButtonTripleClick;
        public event EventHandler<ButtonDragEventArgs> DraggingStarted;
        public event EventHandler<ButtonDragEventArgs> DraggingMotion;
        public event EventHandler<ButtonDragEventArgs> DraggingFinished;
        public event EventHandler<PointerEventArgs> Moved;

        /// <summary>
        /// Ungrab is also called by ResetAllPressedButtons, so implementations must accept being
        /// called when nothing is grabbed.
        /// </summary>
        public abstract void Grab(object contextObject);
        public abstract void Ungrab();

        #endregion

        /// <summary>
        /// The caller's count is passed through unchanged, unlike the release and click emitters,
        /// which fix the count. A false return means no handler was attached.
        /// </summary>
        protected bool EmitButtonPress(ButtonId buttonId, long x, long y, uint count, object nativeEvent)
        {
            if (ButtonPressed != null)
            {
                ButtonPressed(this, new ButtonEventArgs(buttonId, x, y, count, nativeEvent));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Release events always carry a count of 0.
        /// </summary>
        protected bool EmitButtonRelease(ButtonId buttonId, long x, long y, object nativeEvent)
        {
            if (ButtonReleased != null)
            {
                ButtonReleased(this, new ButtonEventArgs(buttonId, x, y, 0, nativeEvent));
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// The click emitters fix the event count: 1 here, 2 for double and 3 for triple clicks.
        /// </summary>
        protected bool EmitButtonClick(ButtonId buttonId, long x, long y, object nativeEvent)
        {
            if (ButtonClick != null)
            {
                ButtonClick(this, new ButtonEventArgs(buttonId, x, y, 1, nativeEvent));
                return true;
            }
            return false;
        }
        
        protected bool EmitButtonDoubleClick(ButtonId buttonId, long x, long y, object nativeEvent)
        {
            if (ButtonDoubleClick != null)
            {
                ButtonDoubleClick(this, new ButtonEventArgs(buttonId, x, y, 2, nativeEvent));
                return true;
            }
            return false;
        }
        
        protected bool EmitButtonTripleClick(ButtonId buttonId, long x, long y, object nativeEvent)
        {
            if (ButtonTripleClick != null)
            {
                ButtonTripleClick(this, new ButtonEventArgs(buttonId, x, y, 3, nativeEvent));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the other emitters, this one reports nothing back to the caller.
        /// </summary>
        protected void EmitMoved(long x, long y, object nativeEvent)
        {
            if (Moved != null)
            {
                Moved(this, new PointerEventArgs(x, y, nativeEvent));
            }
        }
        
        /// <summary>
        /// The drag emitters take a prebuilt ButtonDragEventArgs, so the drag's start position
        /// reaches handlers unchanged.
        /// </summary>
        protected bool EmitDraggingStarted(ButtonDragEventArgs args)
        {
            if (DraggingStarted != null)
            {
                DraggingStarted(this, args);
                return true;
            }
            return false;
        }
        
        protected bool EmitDraggingMotion(ButtonDragEventArgs args)
        {
            if (DraggingMotion != null)
            {
                DraggingMotion(this, args);
                return true;
            }
            return false;
        }
        
        protected bool EmitDraggingFinished(ButtonDragEventArgs args)
        {
            if (DraggingFinished != null)
            {
                DraggingFinished(this, args);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Flags values can be combined. SetPressedButtonFlags ORs them into a pressed button's
        /// state.
        /// </summary>
        [Flags]
        public enum ButtonPressFlags
        {
            None = 0,
            NoClick = 1
        }

        /// <summary>
        /// Contains state information about a button being pressed
        /// </summary>
        public class ButtonPressInfo
        {
            /// <summary>
            /// Accumulates bits through SetPressedButtonFlags and is never cleared by this class.
            /// </summary>
            public ButtonPressFlags Flags { get; set; }
            
            // Where was this button pressed?
            public long X { get; private set; }
            public long Y { get; private set; }
            
            /// <summary>
            /// Fixed at construction and never changed afterwards.
            /// </summary>
            public uint Count { get; private set; }
            /// <summary>
            /// Set to true by SetIsDragging. Nothing in this class sets it back to false.
            /// </summary>
            public bool Dragging { get; set; }

            public ButtonPressInfo(long x, long y, uint count)
            {
                this.X = x;
                this.Y = y;
                this.Count = count;
            }
        }
 
        /// <summary>
        /// A button counts as down exactly while it has an entry. The dictionary allows at most one
        /// entry per button.
        /// </summary>
        protected Dictionary<ButtonId, ButtonPressInfo> PressedButtons { get; private set; } 
        public Size DragThreshold { get; set; }
        
        protected AbstractPointerInputHandler()
        {
            this.PressedButtons = new Dictionary<ButtonId, ButtonPressInfo>();
        }

        /// <summary>
        /// Detaches every subscriber of the button and drag events, so they are no longer reachable
        /// through this handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ButtonPressed = null;
            ButtonReleased = null;
            ButtonClick = null;
            ButtonDoubleClick = null;
            ButtonTripleClick = null;
            DraggingStarted = null;
            DraggingMotion = null;
            DraggingFinished = null;
        }
        
        public bool IsButtonDown(ButtonId buttonId)
        {
            return PressedButtons.ContainsKey(buttonId);
        }
        
        /// <summary>
        /// Returns the stored press position. For a button pressed at (10, 20), this gives
        /// Point2L(10, 20), and null once the entry is gone.
        /// </summary>
        public Point2L? GetButtonDownPosition(ButtonId buttonId)
        {
            if (PressedButtons.ContainsKey(buttonId))
            {
                ButtonPressInfo info = PressedButtons[buttonId];
                return new Point2L(info.X, info.Y);
            }
            return null;
        }

        /// <summary>
        /// Does nothing for a button without an entry.
        /// </summary>
        public void SetIsDragging(ButtonId buttonId)
        {
            ButtonPressInfo info;
            if (PressedButtons.TryGetValue(buttonId, out info))
            {
                info.Dragging = true;
            }
        }

        /// <summary>
        /// Merges flags by OR, so existing bits stay set. For example, None | NoClick yields
        /// NoClick. This method cannot remove a flag.
        /// </summary>
        public void SetPressedButtonFlags(ButtonId buttonId, ButtonPressFlags flags)
        {
            ButtonPressInfo info;
            if (PressedButtons.TryGetValue(buttonId, out info))
            {
                info.Flags = info.Flags | flags;
            }
        }

        public void ResetPressedButton(ButtonId buttonId)
        {
        }

        /// <summary>
        /// Clears the state before calling Ungrab, so every button reads as up by the time the grab
        /// is released.
        /// </summary>
        public void ResetAllPressedButtons(uint time)
        {
            PressedButtons.Clear();
            Ungrab();
        }
    }
}
