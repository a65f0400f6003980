/*
 * Keeps one edge, centre or size of a source control at a fixed distance from a value read from
 * one or more target controls. CreateDependencyDraw reads the current layout and stores the gap
 * between the target value and the source value. For Equal the target value comes from a single
 * target; otherwise it is the Min, Max, sum, or first-minus-rest of all targets. Each call to
 * ResetGeometry recomputes that gap and, when it has changed, shifts or resizes the source control
 * by the difference, leaving the stored gap untouched. Disposal drops the control references and
 * raises OnDisposed once, after which ResetGeometry throws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SharedLibrary.Tool;

namespace FormsLibraryAddons
{
    #region Class DependencyDraw
    public class DependencyDraw : SharedLibrary.Tool.IDisposable, System.IDisposable
    {
        /// <summary>
        /// Sets how target values are combined. Equal uses only the first target; Min and Max take
        /// the smallest or largest; Somme adds them; FirstSubOther subtracts every later target
        /// from the first, so values 10, 30 and 5 give -25.
        /// </summary>
        public enum Action
        {
            Equal,
            Min,
            Max,
            Somme,
            FirstSubOther
        }

        /// <summary>
        /// Top, Left, Width and Heigth map to control bounds. Middle and Center are the vertical
        /// and horizontal midpoints, and Bottom and Rigth are the far edges, as read by Value.
        /// </summary>
        public enum Property
        {
            Top,
            Middle,
            Bottom,
            Left,
            Center,
            Rigth,
            Width,
            Heigth,
        }

        #region Attributes
        // Control d'origine
        private Control _ctrlFrom;
        /// <summary>
        /// Source property that ResetGeometry reads and changes.
        /// </summary>
        private Property _propertyFrom;
        /// <summary>
        /// Always false as set by CreateDependencyDraw, so the source is always measured by its
        /// actual size.
        /// </summary>
        private bool _usePreferredFrom;

        // Action à exectuer
        private Action _actionProcess;

        // Contole destinataire
        private Property[] _propertiesTo;
        /// <summary>
        /// Parallel to _propertiesTo and _usePreferred: index i of each array describes the same
        /// target.
        /// </summary>
        private Control[] _ctrlsTo;
        /// <summary>
        /// Per-target choice of PreferredSize instead of the current size when ResetGeometry reads
        /// a target.
        /// </summary>
        private bool[] _usePreferred;

        // Offset
        private int _offset;
        #endregion
        #region Properties
        public bool IsDisposed { get; private set; }
        #endregion
        #region Events
        public event PropertyChangedEventHandler OnDisposed;
        #endregion
        #region Constructors/Desctructors
        /// <summary>
        /// Constructeur par défaut interdit
        /// </summary>
        private DependencyDraw()
        {
        }

        ~DependencyDraw() => Dispose(false);
        #endregion
        #region Interfaces Implementations (IDisposable)
        /// <summary>
        /// Libérer les resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reference fields are cleared on every call, including from the finalizer. OnDisposed
        /// fires only on the first explicit Dispose, and subscribers are dropped afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            //Libérer les ressources gérées et non gérées est ils sont encore accessible           
            _ctrlFrom = null;
            _propertiesTo = null;
            _ctrlsTo = null;

            // Indique que les ressources ont été libérées et ne seront plus accessibles
            if (disposing && !IsDisposed)
            {
                // Marquage du flag de libération
                IsDisposed = true;
                OnDisposed?.Invoke(this, new PropertyChangedEventArgs(false));
            }

            OnDisposed = null;
        }
        #endregion
        #region Static Methods
        /// <summary>
        /// Creation d'une draw dependency
        /// </summary>
        /// <param name="ctrlFrom">Control origine</param>
        /// <param name="propertyFrom">Propriete origine</param>
        /// <param name="action">L'action faite par rapport aux controles cibles</param>
        /// <param name="propertiesCtrlsTo">Propriété et Control cibles</param>
        public static DependencyDraw CreateDependencyDraw(Control ctrlFrom, Property propertyFrom, Action action, params object[] propertiesCtrlsTo)
        {
            // Contrôle des parametres
            if (ctrlFrom == null)
                throw new ArgumentNullException();
            // Targets come as triples of Property, Control and bool, so the length must be a
            // non-zero multiple of three; 0, 2 or 4 arguments are rejected.
            if (propertiesCtrlsTo.Length <= 1 || propertiesCtrlsTo.Length % 3 != 0)
                throw new ArgumentException();

            var retVal = new DependencyDraw
            {
                _ctrlFrom = ctrlFrom,
                _propertyFrom = propertyFrom,
                _usePreferredFrom = false,
                _actionProcess = action,
            };

            // For Equal only the first triple is read; further triples are accepted but ignored.
            // The baseline gap is measured from actual sizes, without preferred sizes.
            if (action == Action.Equal)
            {
                if (!(propertiesCtrlsTo[0] is Property) || !(propertiesCtrlsTo[1] is Control))
                    throw new ArgumentException();

                retVal._propertiesTo = new[] { (Property)propertiesCtrlsTo[0] };
                retVal._ctrlsTo = new[] { (Control)propertiesCtrlsTo[1] };
                retVal._usePreferred = new[] { (bool)propertiesCtrlsTo[2] };

                // Example: a source Left of 100 and a target Left of 150 give an offset of 50,
                // which ResetGeometry later restores.
                retVal._offset = Value(retVal._ctrlsTo[0], retVal._propertiesTo[0], false) -
                                 Value(retVal._ctrlFrom, retVal._propertyFrom, false);

                return retVal;
            }

            // Allocates one slot per triple. Each triple is type-checked before use, and a
            // mismatch throws ArgumentException.
            retVal._propertiesTo = new Property[propertiesCtrlsTo.Length / 3];
            retVal._ctrlsTo = new Control[propertiesCtrlsTo.Length / 3];
            retVal._usePreferred = new bool[propertiesCtrlsTo.Length / 3];

            for (int i = 0; i < propertiesCtrlsTo.Length / 3; i++)
            {
                if (!(propertiesCtrlsTo[i * 3] is Property) || !(propertiesCtrlsTo[i * 3 + 1] is Control) || !(propertiesCtrlsTo[i * 3 + 2] is bool))
                    throw new ArgumentException();

                retVal._propertiesTo[i] = (Property)propertiesCtrlsTo[i * 3];
                retVal._ctrlsTo[i] = (Control)propertiesCtrlsTo[i * 3 + 1];
                retVal._usePreferred[i] = (bool)propertiesCtrlsTo[i * 3 + 2];

                // Folds target values into _offset as a running aggregate: the first target seeds
                // it and later ones combine with it. For Max with target Bottoms of 80 and 120,
                // the aggregate becomes 120.
                switch (action)
                {
                    case Action.Min:
                        if (i == 0) retVal._offset = Value(retVal._ctrlsTo[0], retVal._propertiesTo[0], false);
                        else retVal._offset = System.Math.Min(retVal._offset, Value(retVal._ctrlsTo[i], retVal._propertiesTo[i], false));
                        break;
                    case Action.Max:
                        if (i == 0) retVal._offset = Value(retVal._ctrlsTo[0], retVal._propertiesTo[0], false);
                        else retVal._offset = System.Math.Max(retVal._offset, Value(retVal._ctrlsTo[i], retVal._propertiesTo[i], false));
                        break;

                    case Action.Somme:
                        if (i == 0) retVal._offset = Value(retVal._ctrlsTo[0], retVal._propertiesTo[0], false);
                        else retVal._offset += Value(retVal._ctrlsTo[i], retVal._propertiesTo[i], false);
                        break;
                    case Action.FirstSubOther:
                        if (i == 0) retVal._offset = Value(retVal._ctrlsTo[0], retVal._propertiesTo[0], false);
                        else retVal._offset -= Value(retVal._ctrlsTo[i], retVal._propertiesTo[i], false);
                        break;
                    // Reached only for values outside the enum, since Equal returned earlier.
                    default: throw new Exception();
                }
            }
            // The stored gap is the aggregate minus the source value; an aggregate of 120 and a
            // source Top of 90 give 30.
            retVal._offset = retVal._offset - Value(retVal._ctrlFrom, retVal._propertyFrom, false);

            return retVal;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Recalculer le décalage
        /// </summary>
        public void ResetGeometry()
        {
            // Disposal cleared the control arrays, so going on would hit null references.
            if (IsDisposed)
                throw new Exception();

            int offsetNew = 0;
            if (_actionProcess == Action.Equal)
            {
                // Compares the current gap with the stored one, reading the target with its
                // preferred-size flag.
                offsetNew = Value(_ctrlsTo[0], _propertiesTo[0], _usePreferred[0]) - Value(_ctrlFrom, _propertyFrom, _usePreferredFrom);

                // The source is moved by the change in the gap, not set to an absolute value.
                // Example: with a stored gap of 50, the target Left moves from 150 to 170 and the
                // gap becomes 70. The source Left then moves by 20, from 100 to 120, and the gap
                // is 50 again. _offset is never updated, so repeated calls keep the original gap.
                if (offsetNew != _offset)
                    AddToValue(_ctrlFrom, _propertyFrom, offsetNew - _offset);

                return;
            }

            // Same fold as in CreateDependencyDraw, but targets are read with their preferred-size
            // flags. A target whose PreferredSize differs from its size therefore shifts the
            // source even when nothing has moved.
            for (int i = 0; i < _propertiesTo.Length; i++)
            {
                switch (_actionProcess)
                {
                    case Action.Min:
                        if (i == 0) offsetNew = Value(_ctrlsTo[0], _propertiesTo[0], _usePreferred[0]);
                        else offsetNew = System.Math.Min(offsetNew, Value(_ctrlsTo[i], _propertiesTo[i], _usePreferred[i]));
                        break;
                    case Action.Max:
                        if (i == 0) offsetNew = Value(_ctrlsTo[0], _propertiesTo[0], _usePreferred[0]);
                        else offsetNew = System.Math.Max(offsetNew, Value(_ctrlsTo[i], _propertiesTo[i], _usePreferred[i]));
                        break;

                    case Action.Somme:
                        if (i == 0) offsetNew = Value(_ctrlsTo[0], _propertiesTo[0], _usePreferred[0]);
                        else offsetNew += Value(_ctrlsTo[i], _propertiesTo[i], _usePreferred[i]);
                        break;
                    case Action.FirstSubOther:
                        if (i == 0) offsetNew = Value(_ctrlsTo[0], _propertiesTo[0], _usePreferred[0]);
                        else offsetNew -= Value(_ctrlsTo[i], _propertiesTo[i], _usePreferred[i]);
                        break;
                    default: throw new Exception();
                }
            }
            // Subtracts the source value and adjusts the source by any change in the gap, as in
            // the Equal case.
            offsetNew = offsetNew - Value(_ctrlFrom, _propertyFrom, _usePreferredFrom);
            if (offsetNew != _offset)
                AddToValue(_ctrlFrom, _propertyFrom, offsetNew - _offset);
        }

        /// <summary>
        /// Top and Left ignore preferred. For the other properties, preferred swaps in
        /// PreferredSize combined with the current Top or Left. Example: Top 20, Height 40 and a
        /// preferred height of 30 give a Middle of 40, or 35 with preferred.
        /// </summary>
        public static int Value(Control ctrl, Property property, bool preferred)
        {
            switch (property)
            {
                case Property.Top: return ctrl.Top;
                case Property.Middle:
                    if (preferred) return ctrl.Top + ctrl.PreferredSize.Height / 2;
                    return ctrl.Top + ctrl.Height / 2;
                case Property.Bottom:
                    if (preferred) return ctrl.Top + ctrl.PreferredSize.Height;
                    return ctrl.Bottom;
                case Property.Left: return ctrl.Left;
                case Property.Center:
                    if (preferred) return ctrl.Left + ctrl.PreferredSize.Width / 2;
                    return ctrl.Left + ctrl.Width / 2;
                case Property.Rigth:
                    if (preferred) return ctrl.Left + ctrl.PreferredSize.Width;
                    return ctrl.Right;
                case Property.Width:
                    if (preferred) return ctrl.PreferredSize.Width;
                    return ctrl.Width;
                case Property.Heigth:
                    if (preferred) return ctrl.PreferredSize.Height;
                    return ctrl.Height;
                default: throw new Exception();
            }
        }

        /// <summary>
        /// Position properties move the control along their axis instead of resizing it, so adding
        /// 10 to Bottom or Rigth shifts the whole control by 10. Only Width and Heigth change the
        /// size, and they keep Left and Top fixed.
        /// </summary>
        public static void AddToValue(Control ctrl, Property property, int offset)
        {
            switch (property)
            {
                case Property.Top:
                case Property.Middle:
                case Property.Bottom:
                    ctrl.Location = ctrl.Location + new Size(0, offset);
                    break;
                case Property.Left:
                case Property.Center:
                case Property.Rigth:
                    ctrl.Location = ctrl.Location + new Size(offset, 0);
                    break;
                case Property.Width:
                    ctrl.Width += offset;
                    break;
                case Property.Heigth:
                    ctrl.Height += offset;
                    break;
                default: throw new Exception();
            }
        }
        #endregion
    }
    #endregion
}
