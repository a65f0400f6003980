/*
 * Keeps a list of DependencyDraw objects so their layout rules can be re-applied together:
 * ResetGeometries calls ResetGeometry on each one in list order. Members are subscribed to their
 * OnDisposed event when they enter the list. That subscription is removed when they leave by
 * Remove, Clear or RemoveAll, when they are disposed, or when this collection is disposed. A
 * member disposed elsewhere therefore drops out of the list by itself. Disposing the collection
 * does not dispose its members; it only detaches from them and raises OnDisposed once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SharedLibrary.Tool;

namespace FormsLibraryAddons
{
    #region Class DependenciesDraw
    public class DependenciesDraw : SharedLibrary.Tool.IDisposable, System.IDisposable
    {
        #region Attributes
        private List<DependencyDraw> _dependencies;
        #endregion
        #region Properties
        public bool IsDisposed { get; private set; }
        #endregion
        #region Events
        public event PropertyChangedEventHandler OnDisposed;
        #endregion
        #region Constructors/Desctructors
        /// <summary>
        /// Rejects the whole array if any entry is already disposed, before subscribing to any of
        /// them. Duplicates in the array are not filtered here, unlike in Add and AddRange.
        /// </summary>
        public DependenciesDraw(params DependencyDraw[] dependencies)
        {
            if (dependencies.Any(dependencyDraw => dependencyDraw.IsDisposed))
                throw new ArgumentException("No disposed DependencyDraw are allowed");

            foreach (var ctrl in dependencies)
                ctrl.OnDisposed += DoDependencyDrawDisposed;

            _dependencies = new List<DependencyDraw>(dependencies);
        }

        ~DependenciesDraw() => Dispose(false);
        #endregion
        #region Interfaces Implementations (IDisposable)
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscription and release of the list run on both the explicit path and the finalizer
        /// path. A repeat call finds the list already null and skips them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Désinscription des Events
            if (_dependencies != null)
                foreach (var dependencyDraw in _dependencies)
                    dependencyDraw.OnDisposed -= DoDependencyDrawDisposed;

            _dependencies?.Clear();
            _dependencies = null;

            // OnDisposed is raised at most once, and only on an explicit Dispose.
            if (disposing && !IsDisposed)
            {
                // Marquage du flag de libération
                IsDisposed = true;
                OnDisposed?.Invoke(this, new PropertyChangedEventArgs(false));
            }

            // Clearing the event on every path drops all subscribers, including those added after
            // an earlier Dispose.
            OnDisposed = null;
        }
        #endregion
        #region Callback Methods
        /// <summary>
        /// Runs when a member raises OnDisposed. It detaches from that member and removes it, so
        /// ResetGeometries skips it afterwards.
        /// </summary>
        private void DoDependencyDrawDisposed(object sender, PropertyChangedEventArgs eventArgs)
        {
            (sender as DependencyDraw).OnDisposed -= DoDependencyDrawDisposed;
            _dependencies.Remove(sender as DependencyDraw);
        }
        #endregion
        #region Add Methods
        /// <summary>
        /// Ajout d'un DependencyDraw
        /// </summary>
        /// <param name="dependencyDraw">DependencyDraw</param>
        public void Add(DependencyDraw dependencyDraw)
        {
            if (dependencyDraw == null)
                throw new ArgumentNullException();
            if (dependencyDraw.IsDisposed)
                throw new ArgumentException("No disposed DependencyDraw are allowed");
            // A member already in the list is ignored, so Add never attaches its handler twice.
            if (_dependencies.Contains(dependencyDraw)) return;           

            dependencyDraw.OnDisposed += DoDependencyDrawDisposed;
            _dependencies.Add(dependencyDraw);
        }

        /// <summary>
        /// Ajout d'une liste de DependencyDraw
        /// </summary>
        /// <param name="dependenciesDraw">DependencyDraw</param>
        public void AddRange(IEnumerable<DependencyDraw> dependenciesDraw)
        {
            if (dependenciesDraw == null)
                throw new ArgumentNullException();
            // Materializes the sequence once, so the disposed check and the insertion loop see the
            // same items; an existing array is reused as is. If any item is disposed, nothing is
            // added.
            var dependencyDraws = dependenciesDraw as DependencyDraw[] ?? dependenciesDraw.ToArray();
            if (dependencyDraws.Any(control => control.IsDisposed))
                throw new ArgumentException("No disposed DependencyDraw are allowed");

            // The Contains filter is evaluated lazily against the growing list, so an item
            // repeated within the input is added only once.
            foreach (var dependencyDraw in dependencyDraws.Where(dependencyDraw => !_dependencies.Contains(dependencyDraw)))
            {
                dependencyDraw.OnDisposed += DoDependencyDrawDisposed;  
                _dependencies.Add(dependencyDraw);
            }
        }
        #endregion
        #region Remove Methods
        /// <summary>
        /// Suppression d'un DependencyDraw
        /// </summary>
        /// <param name="dependencyDraw">DependencyDraw</param>
        public DependencyDraw Remove(DependencyDraw dependencyDraw)
        {
            if (dependencyDraw == null)
                throw new ArgumentNullException();
            // Returns null rather than throwing when the item is not a member, so callers can tell
            // whether anything was removed.
            if (!_dependencies.Contains(dependencyDraw))
                return null;
            dependencyDraw.OnDisposed -= DoDependencyDrawDisposed;
            _dependencies.Remove(dependencyDraw);
            return dependencyDraw;
        }

        /// <summary>
        /// Suppression de tous les DependencyDraw
        /// </summary>
        public DependencyDraw[] RemoveAll()
        {
            // The snapshot is taken before Clear, so the caller gets the detached members back in
            // list order.
            var controls = _dependencies.ToArray();
            Clear();
            return controls;
        }

        /// <summary>
        ///  Suppression de tous les DependencyDraw
        /// </summary>
        public void Clear()
        {
            foreach (var dependencyDraw in _dependencies)
                dependencyDraw.OnDisposed -= DoDependencyDrawDisposed;
            _dependencies.Clear();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Mettre à jour les dependances
        /// </summary>
        public void ResetGeometries()
        {
            // Members run in list order. If one member's source control is the target of a later
            // member, the later one reads the already moved position.
            foreach (var dependencyDraw in _dependencies)
                dependencyDraw.ResetGeometry();
        }
        #endregion
    }
    #endregion
}
