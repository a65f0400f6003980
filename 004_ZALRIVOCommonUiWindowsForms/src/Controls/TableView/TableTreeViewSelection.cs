/*
 * Holds the set of selected tree keys together with a primary key and a selection-start key, and
 * reports changes through the Modified event. Every public mutator runs a protected worker between
 * BeginModification and EndModification. The first BeginModification takes an upgradeable read
 * lock and creates an accumulator that the workers fill with added, updated and removed keys;
 * nested calls only raise a depth counter. When the outermost call ends, the collected keys go to
 * OnModified, which repairs the primary selection, may insert a default key, and raises Modified
 * once the locks are released. Readers take the read lock, and enumeration holds it until it ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System;

using ZALRIVO.Common.Events;
using ZALRIVO.Common.Helpers;


namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    public class TableTreeViewSelection<TKey>
        : AbstractDisposable,
        IEnumerable<TKey>
    {
        /// <summary>
        /// Returns false when there is no default key; OnModified still stores its out value as the
        /// primary key but marks it invalid.
        /// </summary>
        public delegate bool GetDefaultSelectionHandler(out TKey nodeKey);
        public delegate void SelectionModifiedHandler(IEnumerable<TKey> addedNodeKeys, IEnumerable<TKey> updatedNodeKeys, IEnumerable<TKey> removedNodeKeys);
        /// <summary>
        /// Raised once per outermost modification with the accumulator's key lists. The
        /// KeyEqualityComparer setter also raises it directly when a new comparer merges keys.
        /// </summary>
        public event SelectionModifiedHandler Modified;


        /// <summary>
        /// Consulted by OnModified only when the selection has become empty and ExtendedMode lacks
        /// CanBeEmpty.
        /// </summary>
        public GetDefaultSelectionHandler GetDefaultSelectionFunction { get; set; }

        private ExtendedSelectionMode extendedMode;
        /// <summary>
        /// A change runs OnModeChanged, which switches on Mode only, so with Mode unchanged this
        /// setter effectively just stores the value.
        /// </summary>
        public ExtendedSelectionMode ExtendedMode
        {
            get
            {
                return extendedMode;
            }
            set
            {
                if (value != extendedMode)
                {
                    extendedMode = value;
                    OnModeChanged();
                }
            }
        }

        private SelectionMode mode;
        /// <summary>
        /// Assigning a different value runs OnModeChanged, which may trim or clear the selection
        /// and so raise Modified.
        /// </summary>
        public SelectionMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                if (value != mode)
                {
                    mode = value;
                    OnModeChanged();
                }
            }
        }

        /// <summary>
        /// False when no primary key exists; readers then report default(TKey) even though
        /// primarySelectedKey may still hold an old value.
        /// </summary>
        private bool isPrimarySelectionValid;
        //  If not valid this will be the last primary selected value.
        private TKey primarySelectedKey;

        // Kept when one is selected using shift + cursor keys (used to check if current items are still in selection)
        private bool isSelectionStartKeyValid;
        /// <summary>
        /// Set to the first key selected into an empty selection, and kept by the Set overloads
        /// while that key stays selected.
        /// </summary>
        private TKey selectionStartKey;
                
        /// <summary>
        /// Recursion is allowed because workers take the write lock while the public wrapper
        /// already holds the upgradeable lock, and Set calls other workers that take the write lock
        /// again.
        /// </summary>
        private ReaderWriterLockSlim readWriteLock;
        /// <summary>
        /// Nesting depth of BeginModification calls: only the step to 1 creates an accumulator, and
        /// only the return to 0 publishes it.
        /// </summary>
        private uint modificationDepth = 0;

        private HashSet<TKey> selectedKeys = new HashSet<TKey>();
        /// <summary>
        /// Non-null only between the outermost BeginModification and its EndModification; the
        /// wrappers pass it to the workers as a parameter.
        /// </summary>
        protected AddedUpdatedRemovedAccumulator<TKey> ModificationInfo;

        /// <summary>
        /// Never null after construction, because the setter replaces null with
        /// EqualityComparer&lt;TKey&gt;.Default.
        /// </summary>
        private IEqualityComparer<TKey> keyEqualityComparer;


        public TableTreeViewSelection()
        {
            // Assigning null here installs the default comparer and rebuilds selectedKeys with it.
            // The setter takes no lock, which is why it can run before readWriteLock is created.
            KeyEqualityComparer = null;
            readWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        }

        protected override void Dispose(bool disposing)
        {
            // Afterwards readWriteLock is null, so any later member that takes the lock fails with
            // a NullReferenceException.
            if (disposing && readWriteLock != null)
            {
                readWriteLock.Dispose();
                readWriteLock = null;
            }
        }

        /// <summary>
        /// The upgradeable read lock taken here stays held until the matching EndModification, so
        /// only one thread at a time can be inside a modification while plain readers still
        /// proceed. The write lock is held only around the depth update. Nested calls on the same
        /// thread reuse the accumulator created at depth 1.
        /// </summary>
        private AddedUpdatedRemovedAccumulator<TKey> BeginModification()
        {
            readWriteLock.EnterUpgradeableReadLock();
            try
            {
                readWriteLock.EnterWriteLock();

                ++modificationDepth;
                if (modificationDepth == 1)
                {
                    // Started with first level modification
                    ModificationInfo = new AddedUpdatedRemovedAccumulator<TKey>(KeyEqualityComparer);
                }
            }
            finally
            {
                readWriteLock.ExitWriteLock();
            }
            return ModificationInfo;
        }

        /// <summary>
        /// Releases the upgradeable lock taken by the matching BeginModification. At depth 0 the
        /// collected lists are taken and the accumulator is dropped before the locks are released,
        /// so OnModified runs without this modification's locks. Inner calls leave the lists null,
        /// and nothing is raised.
        /// </summary>
        private void EndModification()
        {
            ICollection<TKey> addedIds = null;
            ICollection<TKey> updatedIds = null;
            ICollection<TKey> removedIds = null;

            try
            {
                try
                {
                    readWriteLock.EnterWriteLock();

                    --modificationDepth;
                    if (modificationDepth == 0)
                    {
                        // Ended last level modification
                        addedIds = ModificationInfo.Added;
                        updatedIds = ModificationInfo.Updated;
                        removedIds = ModificationInfo.Removed;

                        ModificationInfo = null;
                    }
                }
                finally
                {
                    readWriteLock.ExitWriteLock();
                }
            }
            finally
            {
                readWriteLock.ExitUpgradeableReadLock();
            }

            if (addedIds != null || updatedIds != null || removedIds != null)
            {
                OnModified(addedIds, updatedIds, removedIds);
            }
        }

        /// <summary>
        /// Groups several public calls into one Modified event: each call inside modificationAction
        /// nests one level deeper, and only this outer EndModification publishes. Example:
        /// Modify(() =&gt; { Add(a); Add(b); }) raises Modified once, not twice.
        /// </summary>
        public void Modify(Action modificationAction)
        {
            try
            {
                BeginModification();
                modificationAction();
            }
            finally
            {
                EndModification();
            }
        }

        /// <summary>
        /// Every public wrapper below has this shape: take the accumulator from BeginModification,
        /// run the protected worker, and call EndModification in finally. This keeps the lock and
        /// the depth balanced even when the worker throws.
        /// </summary>
        public bool SetPrimarySelection(TKey newPrimarySelectedKey)
        {
            try
            {
                AddedUpdatedRemovedAccumulator<TKey> modificationInfo = BeginModification();
                return SetPrimarySelection(newPrimarySelectedKey, modificationInfo);
            }
            finally
            {
                EndModification();
            }
        }

        public bool Add(TKey nodeKey, bool updatePrimarySelection = false)
        {
            try
            {
                AddedUpdatedRemovedAccumulator<TKey> modificationInfo = BeginModification();
                return Add(nodeKey, updatePrimarySelection, modificationInfo);
            }
            finally
            {
                EndModification();
            }
        }

        public bool Add(IEnumerable<TKey> nodeKeys, bool updatePrimarySelection = false)
        {
            try
            {
                AddedUpdatedRemovedAccumulator<TKey> modificationInfo = BeginModification();
                return Add(nodeKeys, updatePrimarySelection, modificationInfo);
            }
            finally
            {
                EndModification();
            }
        }

        public bool Remove(IEnumerable<TKey> nodeKeys)
        {
            try
            {
                AddedUpdatedRemovedAccumulator<TKey> modificationInfo = BeginModification();
                return Remove(nodeKeys, modificationInfo);
            }
            finally
            {
                EndModification();
            }
        }

        public bool Toggle(TKey nodeKey)
        {
            try
            {
                AddedUpdatedRemovedAccumulator<TKey> modificationInfo = BeginModification();
                return Toggle(nodeKey, modificationInfo);
            }
            finally
            {
                EndModification();
            }
        }

        public void Set(TKey newSelectedNodeKey)
        {
            try
            {
                AddedUpdatedRemovedAccumulator<TKey> modificationInfo = BeginModification();
                Set(newSelectedNodeKey, modificationInfo);
            }
            finally
            {
                EndModification();
            }
        }

        public void Set(IEnumerable<TKey> newSelectedNodeKeys)
        {
            try
            {
                AddedUpdatedRemovedAccumulator<TKey> modificationInfo = BeginModification();
                Set(newSelectedNodeKeys, modificationInfo);
            }
            finally
            {
                EndModification();
            }
        }

        public void Set(IEnumerable<TKey> newSelectedNodeKeys, TKey primarySelectedNodeKey)
        {
            try
            {
                AddedUpdatedRemovedAccumulator<TKey> modificationInfo = BeginModification();
                Set(newSelectedNodeKeys, primarySelectedNodeKey, modificationInfo);
            }
            finally
            {
                EndModification();
            }
        }

        public void SetSelected(TKey nodeKey, bool selected)
        {
            try
            {
                AddedUpdatedRemovedAccumulator<TKey> modificationInfo = BeginModification();
                SetSelected(nodeKey, selected, modificationInfo);
            }
            finally
            {
                EndModification();
            }
        }

        public bool Clear()
        {
            try
            {
                AddedUpdatedRemovedAccumulator<TKey> modificationInfo = BeginModification();
                return Clear(modificationInfo);
            }
            finally
            {
                EndModification();
            }
        }

        /// <summary>
        /// Compares the old primary (NullKey when none is valid) with the new key using
        /// KeyEqualityComparer. If they differ, it stores the new key, treats NullKey as no
        /// primary, and records an Update for the new key when valid and for the old one when there
        /// was one. Example: primary A, new B gives Update(B) and Update(A) and returns true; no
        /// primary and new NullKey changes nothing and returns false. The key need not be selected.
        /// </summary>
        protected bool SetPrimarySelection(TKey newPrimarySelectedKey, AddedUpdatedRemovedAccumulator<TKey> modificationInfo)
        {
            TKey oldPrimarySelectedKey = isPrimarySelectionValid ? primarySelectedKey : NullKey;
            bool hasPrimarySelection = isPrimarySelectionValid;
            if (!KeyEqualityComparer.Equals(oldPrimarySelectedKey, newPrimarySelectedKey))
            {
                try
                {
                    readWriteLock.EnterWriteLock();

                    primarySelectedKey = newPrimarySelectedKey;
                    isPrimarySelectionValid = !KeyEqualityComparer.Equals(primarySelectedKey, NullKey);
                    if (isPrimarySelectionValid)
                    {
                        modificationInfo.Update(newPrimarySelectedKey);
                    }
                }
                finally
                {
                    readWriteLock.ExitWriteLock();
                }

                if (hasPrimarySelection)
                {
                    modificationInfo.Update(oldPrimarySelectedKey);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The Contains check outside the write lock relies on the caller's upgradeable lock, which
        /// keeps other modifiers out. An already selected key returns false and leaves the primary
        /// untouched.
        /// </summary>
        protected bool Add(TKey nodeKey, bool updatePrimarySelection, AddedUpdatedRemovedAccumulator<TKey> modificationInfo)
        {
            if (!selectedKeys.Contains(nodeKey))
            {
                try
                {
                    readWriteLock.EnterWriteLock();

                    selectedKeys.Add(nodeKey);
                    // Update modification info with the change
                    modificationInfo.Add(nodeKey);

                    if (updatePrimarySelection)
                    {
                        SetPrimarySelection(nodeKey, modificationInfo);
                    }
                }
                finally
                {
                    readWriteLock.ExitWriteLock();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// With updatePrimarySelection, the primary becomes the last newly added key, not the last
        /// key passed. Example: with selection {A} and nodeKeys [B, A, C], B and C are added and
        /// recorded, and C becomes primary.
        /// </summary>
        protected bool Add(IEnumerable<TKey> nodeKeys, bool updatePrimarySelection, AddedUpdatedRemovedAccumulator<TKey> modificationInfo)
        {
            TKey addedKey = default(TKey);
            try
            {
                readWriteLock.EnterWriteLock();

                bool changed = false;
                foreach (TKey key in nodeKeys)
                {
                    if (selectedKeys.Add(key))
                    {
                        modificationInfo.Add(key);
                        addedKey = key;
                        changed = true;
                    }
                }

                if (changed)
                {
                    if (updatePrimarySelection)
                    {
                        SetPrimarySelection(addedKey, modificationInfo);
                    }
                    return true;
                }
            }
            finally
            {
                readWriteLock.ExitWriteLock();
            }
            return false;
        }

        /// <summary>
        /// Removing the primary only marks it invalid here, without recording an Update or choosing
        /// a successor; OnModified later promotes a remaining key. The selection start is not
        /// touched. Returns true when any key was removed.
        /// </summary>
        protected bool Remove(IEnumerable<TKey> nodeKeys, AddedUpdatedRemovedAccumulator<TKey> modificationInfo)
        {
            try
            {
                readWriteLock.EnterWriteLock();

                bool changed = false;
                HashSet<TKey> removedNodeKeys = new HashSet<TKey>();
                foreach (TKey nodeKey in nodeKeys)
                {
                    if (selectedKeys.Remove(nodeKey))
                    {
                        removedNodeKeys.Add(nodeKey);
                        modificationInfo.Remove(nodeKey);
                        if (isPrimarySelectionValid &&
                            KeyEqualityComparer.Equals(nodeKey, primarySelectedKey))
                        {
                            isPrimarySelectionValid = false;
                        }
                        changed = true;
                    }
                }
                return changed;
            }
            finally
            {
                readWriteLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns whether the key is selected afterwards. A selected key is removed only if
        /// another key remains or CanBeEmpty is set; otherwise it stays and true is returned.
        /// Example: {A, B} with primary A, Toggle(A) removes A and makes B primary; {A} without
        /// CanBeEmpty keeps A.
        /// </summary>
        protected bool Toggle(TKey nodeKey, AddedUpdatedRemovedAccumulator<TKey> modificationInfo)
        {
            if (selectedKeys.Contains(nodeKey))
            {
                if (Count > 1 ||
                    ExtendedMode.HasFlag(ExtendedSelectionMode.CanBeEmpty))
                {
                    try
                    {
                        readWriteLock.EnterWriteLock();

                        selectedKeys.Remove(nodeKey);
                        modificationInfo.Remove(nodeKey);
                        if (selectedKeys.Comparer.Equals(nodeKey, primarySelectedKey))
                        {
                            // The successor is the set's first enumerated key, and a successor
                            // equal to default(TKey) counts as no primary; no Update is recorded
                            // for this change.
                            primarySelectedKey = selectedKeys.FirstOrDefault();
                            isPrimarySelectionValid = !selectedKeys.Comparer.Equals(primarySelectedKey, default(TKey));
                        }
                        if (selectedKeys.Comparer.Equals(nodeKey, selectionStartKey))
                        {
                            selectionStartKey = default(TKey);
                            isSelectionStartKeyValid = false;
                        }
                    }
                    finally
                    {
                        readWriteLock.ExitWriteLock();
                    }
                    return false;
                }
                return true;
            }
            else
            {
                try
                {
                    readWriteLock.EnterWriteLock();

                    selectedKeys.Add(nodeKey);
                    // Update modification info with the change
                    modificationInfo.Add(nodeKey);
                    // A newly toggled key always becomes primary, and it becomes the selection
                    // start when it is the only selected key.
                    SetPrimarySelection(nodeKey, modificationInfo);
                    if (selectedKeys.Count == 1)
                    {
                        // Was empty
                        selectionStartKey = nodeKey;
                        isSelectionStartKeyValid = true;
                    }
                }
                finally
                {
                    readWriteLock.ExitWriteLock();
                }
                return true;
            }
        }

        /// <summary>
        /// Ends with exactly this key selected, as primary and as selection start. The start counts
        /// as valid only when the primary is valid, so passing NullKey leaves neither a valid
        /// primary nor a valid start.
        /// </summary>
        protected void Set(TKey newSelectedNodeKey, AddedUpdatedRemovedAccumulator<TKey> modificationInfo)
        {
            try
            {
                readWriteLock.EnterWriteLock();

                Clear(modificationInfo);
                Add(newSelectedNodeKey, true, modificationInfo);
                SetPrimarySelection(newSelectedNodeKey, modificationInfo);
                selectionStartKey = newSelectedNodeKey;
                isSelectionStartKeyValid = isPrimarySelectionValid;
            }
            finally
            {
                readWriteLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Clear resets the selection start, so it is saved first and restored only if that key is
        /// selected again. Example: with start B, Set([A, B, C]) keeps B as start, and Add makes C
        /// primary. A null argument just clears the selection.
        /// </summary>
        protected void Set(IEnumerable<TKey> newSelectedNodeKeys, AddedUpdatedRemovedAccumulator<TKey> modificationInfo)
        {
            bool hadSelectionStart = isSelectionStartKeyValid;
            TKey selectionStart = selectionStartKey;
            try
            {
                readWriteLock.EnterWriteLock();

                Clear(modificationInfo);

                if (newSelectedNodeKeys != null)
                {
                    Add(newSelectedNodeKeys, true, modificationInfo);
                    if (hadSelectionStart && selectedKeys.Contains(selectionStart))
                    {
                        // Keep selection start if still in selection
                        selectionStartKey = selectionStart;
                        isSelectionStartKeyValid = true;
                    }
                }

                // Ensures that a non-empty result has a primary that is a member, falling back to
                // the set's first enumerated key.
                if (selectedKeys.Count > 0)
                {
                    if (isPrimarySelectionValid)
                    {
                        if (!selectedKeys.Contains(primarySelectedKey))
                        {
                            SetPrimarySelection(selectedKeys.First(), modificationInfo);
                        }
                    }
                    else
                    {
                        SetPrimarySelection(selectedKeys.First(), modificationInfo);
                    }
                }
            }
            finally
            {
                readWriteLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Works like the previous overload, but an explicit primary other than NullKey is added if
        /// missing and made primary. With NullKey, the set's first key, or no key when the set is
        /// empty, becomes primary. A null key list only clears the selection and ignores
        /// primarySelectedNodeKey.
        /// </summary>
        protected void Set(IEnumerable<TKey> newSelectedNodeKeys, TKey primarySelectedNodeKey,
            AddedUpdatedRemovedAccumulator<TKey> modificationInfo)
        {
            bool hadSelectionStart = isSelectionStartKeyValid;
            TKey selectionStart = selectionStartKey;
            try
            {
                readWriteLock.EnterWriteLock();

                Clear(modificationInfo);

                if (newSelectedNodeKeys != null)
                {
                    Add(newSelectedNodeKeys, true, modificationInfo);

                    if (!KeyEqualityComparer.Equals(NullKey, primarySelectedNodeKey))
                    {
                        if (!selectedKeys.Contains(primarySelectedNodeKey))
                        {
                            Add(primarySelectedNodeKey, true, modificationInfo);
                        }
                        SetPrimarySelection(primarySelectedNodeKey, modificationInfo);
                    }
                    else if (selectedKeys.Count > 0)
                    {
                        SetPrimarySelection(selectedKeys.First(), modificationInfo);
                    }
                    else
                    {
                        SetPrimarySelection(NullKey, modificationInfo);
                    }

                    if (hadSelectionStart && selectedKeys.Contains(selectionStart))
                    {
                        // Keep selection start if still in selection
                        selectionStartKey = selectionStart;
                        isSelectionStartKeyValid = true;
                    }
                }
            }
            finally
            {
                readWriteLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Does nothing when the key already has the requested state. Deselecting the primary moves
        /// primary status to the first remaining key, or to none, and may empty the selection even
        /// without CanBeEmpty; OnModified handles that afterwards. Selecting makes the key primary
        /// and, if it is the only one, the selection start.
        /// </summary>
        protected void SetSelected(TKey nodeKey, bool selected, AddedUpdatedRemovedAccumulator<TKey> modificationInfo)
        {
            if (selectedKeys.Contains(nodeKey))
            {
                if (!selected)
                {
                    try
                    {
                        readWriteLock.EnterWriteLock();

                        selectedKeys.Remove(nodeKey);
                        modificationInfo.Remove(nodeKey);
                        if (isPrimarySelectionValid &&
                            KeyEqualityComparer.Equals(nodeKey, primarySelectedKey))
                        {
                            if (selectedKeys.Count > 0)
                            {
                                SetPrimarySelection(selectedKeys.First(), modificationInfo);
                            }
                            else
                            {
                                SetPrimarySelection(NullKey, modificationInfo);
                            }
                        }
                        if (isSelectionStartKeyValid &&
                            KeyEqualityComparer.Equals(nodeKey, selectionStartKey))
                        {
                            selectionStartKey = NullKey;
                            isSelectionStartKeyValid = false;
                        }
                    }
                    finally
                    {
                        readWriteLock.ExitWriteLock();
                    }
                }
            }
            else
            {
                if (selected)
                {
                    try
                    {
                        readWriteLock.EnterWriteLock();

                        selectedKeys.Add(nodeKey);
                        // Update modification info with the change
                        modificationInfo.Add(nodeKey);
                        SetPrimarySelection(nodeKey, modificationInfo);
                        if (selectedKeys.Count == 1)
                        {
                            // Was empty
                            selectionStartKey = nodeKey;
                            isSelectionStartKeyValid = true;
                        }
                    }
                    finally
                    {
                        readWriteLock.ExitWriteLock();
                    }
                }
            }
        }

        /// <summary>
        /// The keys are copied before clearing so the accumulator can record them as removed, and
        /// resetting the primary through SetPrimarySelection records an Update for the old one. On
        /// an empty selection nothing is reset and false is returned.
        /// </summary>
        protected bool Clear(AddedUpdatedRemovedAccumulator<TKey> modificationInfo)
        {
            if (selectedKeys.Count > 0)
            {
                var selection = new List<TKey>(selectedKeys);

                try
                {
                    readWriteLock.EnterWriteLock();

                    selectedKeys.Clear();
                    // Update modification info with the changes
                    modificationInfo.Remove(selection);
                    SetPrimarySelection(NullKey, modificationInfo);
                    selectionStartKey = NullKey;
                    isSelectionStartKeyValid = false;
                    return true;
                }
                finally
                {
                    readWriteLock.ExitWriteLock();
                }
            }
            return false;
        }

        /// <summary>
        /// Count takes the read lock again inside this read lock, which the recursion policy
        /// permits. Zero or several selected keys give default(TKey) and false.
        /// </summary>
        public bool GetSingleSelection(out TKey selectedKey)
        {
            try
            {
                readWriteLock.EnterReadLock();

                if (Count == 1)
                {
                    foreach (TKey key in selectedKeys)
                    {
                        selectedKey = key;
                        return true;
                    }
                }
                selectedKey = default(TKey);
                return false;
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns false and default(TKey) whenever isPrimarySelectionValid is false, even if an
        /// old key is still stored.
        /// </summary>
        public bool GetPrimarySelection(out TKey primarySelectedKey)
        {
            try
            {
                readWriteLock.EnterReadLock();

                if (isPrimarySelectionValid)
                {
                    primarySelectedKey = this.primarySelectedKey;
                    return true;
                }
                primarySelectedKey = default(TKey);
                return false;
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns false and default(TKey) once the start has been reset by Clear, Toggle or
        /// SetSelected.
        /// </summary>
        public bool GetSelectionStart(out TKey selectionStartNodeKey)
        {
            try
            {
                readWriteLock.EnterReadLock();

                if (isSelectionStartKeyValid)
                {
                    selectionStartNodeKey = selectionStartKey;
                    return true;
                }
                selectionStartNodeKey = default(TKey);
                return false;
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
        }

        public int Count
        {
            get
            {
                try
                {
                    readWriteLock.EnterReadLock();
                    return selectedKeys.Count;
                }
                finally
                {
                    readWriteLock.ExitReadLock();
                }
            }
        }

        public bool IsSelected(TKey nodeKey)
        {
            try
            {
                readWriteLock.EnterReadLock();
                return selectedKeys.Contains(nodeKey);
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
        }

        public bool IsSelected(TKey nodeKey, out bool isPrimarySelection)
        {
            try
            {
                readWriteLock.EnterReadLock();

                isPrimarySelection = KeyEqualityComparer.Equals(nodeKey, primarySelectedKey);
                return selectedKeys.Contains(nodeKey);
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
        }

        //  Called after a modification is done.
        public void OnModified(IEnumerable<TKey> addedNodeKeys, IEnumerable<TKey> updatedNodeKeys, IEnumerable<TKey> removedNodeKeys)
        {
            // Repairs the primary selection after the outermost modification. An empty selection
            // without CanBeEmpty gets the key from GetDefaultSelectionFunction, inserted directly;
            // it is absent from this event's lists because the accumulator is already gone.
            // Otherwise an empty selection has no primary. A non-empty selection whose primary is
            // invalid or no longer selected gets the set's first enumerated key.
            try
            {
                readWriteLock.EnterUpgradeableReadLock();

                if (selectedKeys.Count == 0)
                {
                    if (!ExtendedMode.HasFlag(ExtendedSelectionMode.CanBeEmpty))
                    {
                        if (GetDefaultSelectionFunction != null)
                        {
                            TKey defaultSelectedKey;
                            if (GetDefaultSelectionFunction(out defaultSelectedKey))
                            {
                                try
                                {
                                    readWriteLock.EnterWriteLock();

                                    selectedKeys.Add(defaultSelectedKey);
                                    primarySelectedKey = defaultSelectedKey;
                                    isPrimarySelectionValid = true;
                                }
                                finally
                                {
                                    readWriteLock.ExitWriteLock();
                                }
                            }
                            else
                            {
                                try
                                {
                                    readWriteLock.EnterWriteLock();

                                    isPrimarySelectionValid = false;
                                    primarySelectedKey = defaultSelectedKey;
                                }
                                finally
                                {
                                    readWriteLock.ExitWriteLock();
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                readWriteLock.EnterWriteLock();

                                isPrimarySelectionValid = false;
                                primarySelectedKey = default(TKey);
                            }
                            finally
                            {
                                readWriteLock.ExitWriteLock();
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            readWriteLock.EnterWriteLock();

                            isPrimarySelectionValid = false;
                            primarySelectedKey = default(TKey);
                        }
                        finally
                        {
                            readWriteLock.ExitWriteLock();
                        }
                    }
                }
                else
                {
                    if (isPrimarySelectionValid)
                    {
                        if (!selectedKeys.Contains(primarySelectedKey))
                        {
                            if (selectedKeys.Count > 0)
                            {
                                try
                                {
                                    readWriteLock.EnterWriteLock();

                                    isPrimarySelectionValid = false;
                                    // The loop with break takes the first key the HashSet
                                    // enumerates, which in general is not the first key inserted.
                                    foreach (TKey key in selectedKeys)
                                    {
                                        primarySelectedKey = key;
                                        isPrimarySelectionValid = true;
                                        break;
                                    }
                                }
                                finally
                                {
                                    readWriteLock.ExitWriteLock();
                                }
                            }
                            else
                            {
                                try
                                {
                                    readWriteLock.EnterWriteLock();

                                    isPrimarySelectionValid = false;
                                    primarySelectedKey = default(TKey);
                                }
                                finally
                                {
                                    readWriteLock.ExitWriteLock();
                                }
                            }
                        }
                    }
                    else
                    {
                        if (selectedKeys.Count > 0)
                        {
                            try
                            {
                                readWriteLock.EnterWriteLock();

                                isPrimarySelectionValid = false;
                                foreach (TKey key in selectedKeys)
                                {
                                    primarySelectedKey = key;
                                    isPrimarySelectionValid = true;
                                    break;
                                }
                            }
                            finally
                            {
                                readWriteLock.ExitWriteLock();
                            }
                        }
                    }
                }
            }
            finally
            {
                readWriteLock.ExitUpgradeableReadLock();
            }

            // Raised after the upgradeable lock is released, so handlers can read the selection or
            // start new modifications from this thread.
            SelectionModifiedHandler modifiedHandler = Modified;
            if (modifiedHandler != null)
            {
                modifiedHandler(addedNodeKeys, updatedNodeKeys, removedNodeKeys);
            }
        }

        /// <summary>
        /// Switching to Single with more than one key keeps only the valid primary key; without a
        /// valid primary the selection is left unchanged. Browse and Multiple keep everything, and
        /// any other mode clears the selection. Each change goes through a public wrapper and so
        /// raises Modified.
        /// </summary>
        private void OnModeChanged()
        {
            switch (Mode)
            {
                case SelectionMode.Single:
                    TKey selectedKey;
                    if (Count > 1 &&
                        GetPrimarySelection(out selectedKey))
                    {
                        Set(new [] { selectedKey });
                    }
                    break;
                case SelectionMode.Browse:
                case SelectionMode.Multiple:
                    break;
                default:
                    Clear();
                    break;
            }
        }

        /// <summary>
        /// Compared through KeyEqualityComparer to mean no key; it is default(TKey) unless
        /// assigned. Passing it to SetPrimarySelection clears the primary.
        /// </summary>
        public TKey NullKey { get; set; }

        public IEqualityComparer<TKey> KeyEqualityComparer
        {
            get
            {
                return keyEqualityComparer;
            }
            // The rebuild runs on the first assignment or when a different instance is given. It
            // copies the keys into a set using the new comparer, which can only merge keys, never
            // add them. Example: "a" and "A" under a case-insensitive comparer become one key.
            // When the count drops, the deltas from EnumeratorHelper.GetEnumerableDeltas go
            // straight to Modified, outside any modification and without the lock.
            set
            {
                if (keyEqualityComparer == null || !ReferenceEquals(value, keyEqualityComparer))
                {
                    keyEqualityComparer = value ?? EqualityComparer<TKey>.Default;
                    HashSet<TKey> oldSelectedKeys = selectedKeys;
                    selectedKeys = new HashSet<TKey>(selectedKeys, keyEqualityComparer);

                    SelectionModifiedHandler modifiedHandler = Modified;
                    if (modifiedHandler != null &&
                        oldSelectedKeys.Count != selectedKeys.Count)
                    {
                        List<TKey> addedKeys;
                        HashSet<TKey> removedKeys;
                        if (EnumeratorHelper.GetEnumerableDeltas(oldSelectedKeys, selectedKeys, out addedKeys, out removedKeys))
                        {
                            modifiedHandler(addedKeys, null, removedKeys);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The read lock is taken at the first MoveNext and held until the loop ends or the
        /// enumerator is disposed, so other threads cannot modify the selection meanwhile.
        /// Modifying it inside a foreach on the same thread throws, because ReaderWriterLockSlim
        /// does not let a read-lock holder enter the upgradeable or write lock. A valid primary
        /// comes first and is skipped among the rest.
        /// </summary>
        public IEnumerator<TKey> GetEnumerator()
        {
            //  Ensure the primary selected key is the 1st returned.
            try
            {
                readWriteLock.EnterReadLock();

                if (isPrimarySelectionValid)
                {
                    yield return primarySelectedKey;
                    foreach (TKey key in selectedKeys)
                    {
                        if (!primarySelectedKey.Equals(key))
                        {
                            yield return key;
                        }
                    }
                }
                else
                {
                    foreach (TKey key in selectedKeys)
                    {
                        yield return key;
                    }
                }
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Non-generic counterpart with the same ordering and lock behaviour, used by callers that
        /// enumerate through IEnumerable.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            //  Ensure the primary selected key is the 1st returned.
            try
            {
                readWriteLock.EnterReadLock();

                if (isPrimarySelectionValid)
                {
                    yield return primarySelectedKey;
                    foreach (TKey key in selectedKeys)
                    {
                        if (!primarySelectedKey.Equals(key))
                        {
                            yield return key;
                        }
                    }
                }
                else
                {
                    foreach (TKey key in selectedKeys)
                    {
                        yield return key;
                    }
                }
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
        }
    }
}
