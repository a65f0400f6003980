/*
 * Wraps a set of controls so a piece of code can run with layout suspended on all of them, with
 * nested calls counted. SuspendLayout suspends every control on the outermost call, runs the
 * delegate, and resumes them when the last nested call leaves, even if the delegate throws.
 * Controls leave the set when they are disposed, through the Disposed event hooked when they
 * enter. An OnDisposing handler can cancel disposal. When disposal happens inside a suspended
 * call, the control list is kept until the outermost call has resumed layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SharedLibrary.Tool;

namespace FormsLibraryAddons
{
    #region Class SuspendResumeLayout
    public class SuspendResumeLayout : SharedLibrary.Tool.IDisposable, System.IDisposable
    {
        #region Attributes
        /// <summary>
        /// Controls whose layout is suspended and resumed. It is set to null only after disposal,
        /// and only once no call is suspended.
        /// </summary>
        private List<Control> _ctrls;
        #endregion
        #region Properties
        /// <summary>
        /// Nesting depth of SuspendLayout calls, not a flag: 0 when idle, 2 inside one nested call.
        /// </summary>
        public int IsSuspend { get; private set; }
        public bool IsDisposed { get; private set; }
        #endregion
        #region Events
        public event PropertyChangingCancelEventHandler OnDisposing;
        public event PropertyChangedEventHandler OnDisposed;
        #endregion
        #region Constructors/Desctructors
        public SuspendResumeLayout(params Control[] ctrls)
        {
            // The whole array is rejected if any control is already disposed, before any handler
            // is attached. Duplicates are not filtered here.
            if (ctrls.Any(control => control.IsDisposed))
                throw new ArgumentException("Object Disposed");

            foreach (var ctrl in ctrls)
                ctrl.Disposed += OnControlDisposed;

            _ctrls = new List<Control>(ctrls);
        }

        ~SuspendResumeLayout() => Dispose(false);
        #endregion
        #region Interfaces Implementations (IDisposable)
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls, and a finalizer call after an explicit Dispose, return here.
            if (IsDisposed) return;
            // Only the explicit path does work; the finalizer path leaves the list and the
            // handlers as they are.
            if (disposing)
            {
                if (OnDisposing != null)
                {
                    var e = new PropertyChangingCancelEventArgs(true);
                    OnDisposing(this, e);
                    // A handler that sets Cancel leaves the object usable, with its events and
                    // control handlers still attached.
                    if (e.Cancel) return;
                }

                // Désinscription des Events
                foreach (var control in _ctrls)
                    control.Disposed -= OnControlDisposed;

                // Libération de la liste
                if (IsSuspend <= 0)
                    _ctrls.Clear();

                // Libérer les autres ressources gérées             
                if (IsSuspend <= 0)
                    _ctrls = null;

                // Marquage du flag de libération
                IsDisposed = true;
                // While IsSuspend is above zero, the list was kept so the pending SuspendLayout
                // can resume those controls and release the list in its finally block.
                OnDisposed?.Invoke(this, new PropertyChangedEventArgs(false));
            }

            // Event fields are cleared only on the explicit path; a cancelled Dispose returned
            // earlier and keeps them.
            if (!disposing) return;
            // Libération evenements Disposing
            OnDisposing = null;
            OnDisposed = null;
        }
        #endregion
        #region Callback Methods
        /// <summary>
        /// Detaches from a disposed control and drops it, so later suspend or resume calls skip it.
        /// </summary>
        private void OnControlDisposed(object sender, EventArgs eventArgs)
        {
            (sender as Control).Disposed -= OnControlDisposed;
            _ctrls.Remove(sender as Control);
        }
        #endregion
        #region Add Methods
        /// <summary>
        /// Ajout d'un Control
        /// </summary>
        /// <param name="ctrl">Control</param>
        public void Add(Control ctrl)
        {
            if (ctrl == null)
                throw new ArgumentNullException();
            if (ctrl.IsDisposed)
                throw new ArgumentException("Object Disposed");
            // An already tracked control is ignored, so Add attaches the Disposed handler at most
            // once.
            if (_ctrls.Contains(ctrl)) return;

            ctrl.Disposed += OnControlDisposed;
            _ctrls.Add(ctrl);
        }

        /// <summary>
        /// Ajout d'une liste de Control
        /// </summary>
        /// <param name="ctrls">Control</param>
        public void AddRange(IEnumerable<Control> ctrls)
        {
            if (ctrls == null)
                throw new ArgumentNullException();

            // Materialized once, so the disposed check and the loop see the same items; nothing is
            // added if any item is disposed. An item repeated in the input is added once, because
            // Contains checks the growing list.
            var forEachControls = ctrls as Control[] ?? ctrls.ToArray();
            if (forEachControls.Any(control => control.IsDisposed))
                throw new ArgumentException("Object Disposed");

            foreach (Control ctrl in forEachControls)
            {
                if (_ctrls.Contains(ctrl)) continue;
                ctrl.Disposed += OnControlDisposed;
                _ctrls.Add(ctrl);
            }
        }
        #endregion
        #region Remove Methods
        /// <summary>
        /// Suppression d'un Control
        /// </summary>
        /// <param name="ctrl">Control</param>
        public Control Remove(Control ctrl)
        {
            if (ctrl == null)
                throw new ArgumentNullException();
            // Returns null when the control is not tracked.
            if (!_ctrls.Contains(ctrl)) return null;
            ctrl.Disposed -= OnControlDisposed;
            _ctrls.Remove(ctrl);
            return ctrl;
        }

        /// <summary>
        /// Suppression de tous les Control
        /// </summary>
        public Control[] RemoveAll()
        {
            // The snapshot is taken before Clear, so the caller gets the detached controls.
            // Controls removed while a SuspendLayout call is active are not resumed by that call.
            var controls = _ctrls.ToArray();
            Clear();
            return controls;
        }

        /// <summary>
        ///  Suppression de tous les Control
        /// </summary>
        public void Clear()
        {
            foreach (Control ctrl in _ctrls)
                ctrl.Disposed -= OnControlDisposed;
            _ctrls.Clear();
        }
        #endregion
        #region Method
        /// <summary>
        /// Signature of the parameterless work that SuspendLayout runs.
        /// </summary>
        public delegate void Invoke();
        public void SuspendLayout(Invoke method)
        {
            if (IsDisposed)
                throw new Exception();

            // Only the outermost call suspends the controls; nested calls just raise the depth, so
            // each control gets one SuspendLayout per outermost call.
            if (IsSuspend <= 0)
            {
                foreach (var ctrl in _ctrls)
                    ctrl.SuspendLayout();
                IsSuspend = 1;
            }
            else
                IsSuspend++;

            // The finally block makes sure the depth drops, and layout resumes at depth 0, even if
            // method throws.
            try
            {
                method();
            }
            finally
            {
                IsSuspend--;
                // Example: an outer call at depth 1 runs a nested call that raises it to 2. When
                // the nested call ends, the depth falls to 1 and nothing resumes. The end of the
                // outer call brings it to 0 and resumes all controls.
                if (IsSuspend <= 0)
                {
                    foreach (var ctrl in _ctrls)
                        ctrl.ResumeLayout();

                    // Completes a Dispose that ran during suspension and kept the list for this
                    // resume.
                    if (IsDisposed)
                    {
                        _ctrls.Clear();
                        _ctrls = null;
                    }
                }
            }

        }

        /// <summary>
        /// Lets pending layout happen in the middle of a suspended call. It resumes every control,
        /// processes the message queue, then suspends them again, leaving IsSuspend unchanged.
        /// Outside a SuspendLayout call it does nothing.
        /// </summary>
        public void ResumeAndResuspendLayoutOnce()
        {
            if (IsDisposed)
                throw new Exception();

            if (IsSuspend <= 0) return;
            foreach (var ctrl in _ctrls)
                ctrl.ResumeLayout();

            // DoEvents dispatches every queued message, including input, which can run other
            // handlers before layout is suspended again.
            Application.DoEvents();

            foreach (var ctrl in _ctrls)
                ctrl.SuspendLayout();
        }
        #endregion
    }
    #endregion
}
