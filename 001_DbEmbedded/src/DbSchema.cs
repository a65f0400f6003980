/*
 * Keeps one schema's in-memory model in step with two XML trees. One is a metadata element that
 * describes the schema and its sequences, tables and views. The other is a data element, named
 * after the schema, under the parent database's data tree. The constructor builds a child object
 * per metadata element, subscribes to its remove and rename events and indexes it by OID and by
 * name; views share the table dictionaries and table handlers. Add methods and setters raise a
 * cancellable Changing event, mutate XML and indexes, then raise Changed, while Dispose, reached
 * from Remove, parent disposal or the finalizer, unhooks every subscription and drops all
 * references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Data;
using System.Collections.Specialized;

using SharedLibrary.Tool;

namespace DbEmbedded
{
    /// <summary>
    /// Object model for one schema, backed by its metadata XElement and by a data XElement under
    /// the parent database.
    /// </summary>
    public class DbSchema : IDbObject
    {
        #region Fields

        /// <summary>
        /// Sequences are indexed twice, by OID and by name; both dictionaries must hold the same
        /// objects, so every add, remove and rename updates the pair together.
        /// </summary>
        private Dictionary<    long    ,  DbSequence   > _dicoOidToDbSequence  ;
        private Dictionary<    string  ,  DbSequence   > _dicoNameToDbSequence  ;
        /// <summary>
        /// The table dictionaries also hold views, since DbView instances are stored here; tables
        /// and views therefore share one name space, separate from sequences.
        /// </summary>
        private Dictionary<    long    ,  DbTable      > _dicoOidToDbTable     ;
        private Dictionary<    string  ,  DbTable      > _dicoNameToDbTable    ;


        #endregion

        #region Constructing

        public DbSchema(XElement xDbSchema,DbDatabase parentDbDatabase)
        {
            // Both arguments are needed at once: the repository, the owner lookup and the data
            // tree all come from the parent database.
            if (xDbSchema == null || parentDbDatabase==null) { throw new ArgumentNullException(); }

            this.RootDbRepository = parentDbDatabase.RootDbRepository;
            this.ParentDbDatabase = parentDbDatabase;
            // Subscribing here makes this schema dispose itself when its database is disposed,
            // through OnParentDbDatabaseDisposed.
            this.ParentDbDatabase.OnDisposed += OnParentDbDatabaseDisposed;

            this.XDbSchema = xDbSchema;
            // The annotation lets code holding only the XElement reach this object; Dispose
            // removes it again by type.
            this.XDbSchema.AddAnnotation(this);

            // Each container element is created when absent, so later loops and Add methods can
            // rely on XDbSequences, XDbTables and XDbViews being non-null.
            this.XDbSequences = this.XDbSchema.Element("sequences");
            if (this.XDbSequences == null) { this.XDbSchema.Add(this.XDbSequences = new XElement("sequences")); }

            this.XDbTables = this.XDbSchema.Element("tables");
            if (this.XDbTables == null) { this.XDbSchema.Add(this.XDbTables = new XElement("tables")); }

            this.XDbViews = this.XDbSchema.Element("views");
            if (this.XDbViews == null) { this.XDbSchema.Add(this.XDbViews = new XElement("views")); }

            this._dicoOidToDbSequence = new Dictionary<long, DbSequence>();
            this._dicoNameToDbSequence = new Dictionary<string, DbSequence>();

            this._dicoOidToDbTable = new Dictionary<long, DbTable>();
            this._dicoNameToDbTable = new Dictionary<string, DbTable>();

            #region Analyse xDbSchema XElement .

            // The explicit long cast on a missing OID attribute throws ArgumentNullException,
            // while the string cast on a missing name yields null and is rejected just below.
            this.Oid = (long)(this.XDbSchema.Attribute("OID"));
            this.Name = (string)this.XDbSchema.Attribute("name");
            if (string.IsNullOrEmpty(this.Name)) { throw new ConstraintException(); }

            // The owner OID must resolve to a role in the same repository, otherwise construction
            // fails with ConstraintException.
            DbRole owner = this.RootDbRepository.Role((long)this.XDbSchema.Attribute("OWNER"));
            if (owner == null) { throw new ConstraintException(); }
            // Hooking the owner's Removing event lets OnDbOwnerRemoving veto deletion of the role
            // while this schema uses it.
            this.Owner = owner; this.Owner.Removing += OnDbOwnerRemoving;

            this.Comment = (string)this.XDbSchema.Attribute("COMMENT");

            #endregion

            #region Analyse xDataSchema XElement and create if not exist.

            // The data element is looked up by the schema name, so the name must be a valid XML
            // element name; for a schema named public with OID 42 the result is an element public
            // carrying OID="42".
            this.XDataSchema = ParentDbDatabase.XDataDatabase.Element(Name);

            if (this.XDataSchema == null) { ParentDbDatabase.XDataDatabase.Add(this.XDataSchema = new XElement(Name)); }
            // The OID attribute is added only when missing, so an existing data element keeps
            // whatever OID it already has.
            if (this.XDataSchema.Attribute("OID") == null) { this.XDataSchema.Add(new XAttribute("OID", Oid)); }

            #endregion

            #region Analyse Sequences , Tables and Views XElement .
            // Dictionary.Add throws ArgumentException on a repeated key, so two sequence elements
            // with the same OID or the same name make construction fail.
            foreach (XElement xDbSequence in this.XDbSequences.Elements("sequence"))
            {
                DbSequence dbSequence = new DbSequence(xDbSequence,this);

                #region attach event

                dbSequence.Removing +=OnDbSequenceRemoving;
                dbSequence.Removed +=OnDbSequenceRemoved;

                dbSequence.NameChanging +=OnDbSequenceNameChanging;
                dbSequence.NameChanged +=OnDbSequenceNameChanged;

                #endregion

                // Indexing happens after event hookup, matching the order used by AddSequence.
                this._dicoOidToDbSequence.Add(dbSequence.Oid, dbSequence);
                this._dicoNameToDbSequence.Add(dbSequence.Name,dbSequence);
            }

            foreach (XElement xDbTable in this.XDbTables.Elements("table"))
            {
                DbTable dbTable = new DbTable(xDbTable, this);

                #region attach event

                dbTable.Removing += OnDbTableRemoving;
                dbTable.Removed += OnDbTableRemoved;

                dbTable.NameChanging += OnDbTableNameChanging;
                dbTable.NameChanged += OnDbTableNameChanged;

                #endregion

                this._dicoOidToDbTable.Add(dbTable.Oid, dbTable);
                this._dicoNameToDbTable.Add(dbTable.Name, dbTable);
            }

            // Views are wired to the table handlers, so their renames and removals update the
            // shared table dictionaries and raise the table collection events, not the view ones.
            foreach (XElement xDbView in this.XDbViews.Elements("view"))
            {
                DbView dbView = new DbView(xDbView, this);
                
                #region attach event

                dbView.Removing += OnDbTableRemoving;
                dbView.Removed += OnDbTableRemoved;

                dbView.NameChanging += OnDbTableNameChanging;
                dbView.NameChanged += OnDbTableNameChanged;

                #endregion

                // A view whose OID or name already belongs to a table throws here, because both
                // kinds share these dictionaries.
                this._dicoOidToDbTable.Add(dbView.Oid, dbView);
                this._dicoNameToDbTable.Add(dbView.Name, dbView);
            }

            #endregion
        }

        /// <summary>
        /// The finalizer can run on an object whose constructor threw part way, which is why
        /// Dispose checks every field for null.
        /// </summary>
        ~DbSchema()
        {
            Dispose();
        }

        #endregion

        #region Properties : IDbObject interface

        /// <summary>
        /// Metadata element of the schema; nulled by Dispose, so callers must check IsDisposed
        /// first.
        /// </summary>
        public XElement XDbSchema { get; private set; }
        public DbRepository RootDbRepository { get; private set; }

        public DbDatabase ParentDbDatabase { get; private set; }

        public XElement XDbSequences { get; private set; }
        public XElement XDbTables { get; private set; }
        public XElement XDbViews { get; private set; }

        /// <summary>
        /// Element in the parent database's data tree whose element name equals the schema name;
        /// SetName renames it.
        /// </summary>
        public XElement XDataSchema { get; private set; }

        #endregion

        #region Properties : SQL attribute

        public long Oid { get; private set; }
        public string Name { get; private set; }

        public DbRole Owner { get; private set; }
        public string Comment { get; private set; }

        #endregion

        #region Methods : Dispose IDisposable interface

        public event EventHandler OnDisposing;
        public event EventHandler OnDisposed;
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Runs its body only once; a second call, or the finalizer after an explicit dispose, does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (!IsDisposed)
            {
                // OnDisposing is raised while all references are still set, so listeners can still
                // read the schema.
                if (this.OnDisposing != null) { OnDisposing(this, new EventArgs()); }

                #region detach event

                if (ParentDbDatabase != null) { ParentDbDatabase.OnDisposed -= OnParentDbDatabaseDisposed; }

                if (Owner != null) { Owner.Removing -= OnDbOwnerRemoving; }

                // Each sequence subscription made in the constructor or AddSequence is undone, so
                // the children no longer hold delegates into this schema.
                if (this._dicoOidToDbSequence != null)
                foreach (DbSequence dbSequence in this._dicoOidToDbSequence.Select<KeyValuePair<long, DbSequence>, DbSequence>(kvp => kvp.Value))
                {
                    dbSequence.Removing -= OnDbSequenceRemoving;
                    dbSequence.Removed -= OnDbSequenceRemoved;

                    dbSequence.NameChanging -= OnDbSequenceNameChanging;
                    dbSequence.NameChanged -= OnDbSequenceNameChanged;
                }

                // This loop also covers views, because they live in the table dictionary.
                if (this._dicoOidToDbTable != null)
                foreach (DbTable dbTable in this._dicoOidToDbTable.Select<KeyValuePair<long, DbTable>, DbTable>(kvp => kvp.Value))
                {
                    dbTable.Removing -= OnDbTableRemoving;
                    dbTable.Removed -= OnDbTableRemoved;

                    dbTable.NameChanging -= OnDbTableNameChanging;
                    dbTable.NameChanged -= OnDbTableNameChanged;
                }

                #endregion

                if (this.XDbSchema != null) { this.XDbSchema.RemoveAnnotations(typeof(DbSchema)); }

                // The dictionaries are cleared before being nulled, so any enumerable already
                // returned by Sequences or Tables, which still references the dictionary, yields
                // nothing afterwards.
                if (this._dicoOidToDbSequence != null) { this._dicoOidToDbSequence.Clear(); }
                if (this._dicoNameToDbSequence != null) { this._dicoNameToDbSequence.Clear(); }

                if (this._dicoOidToDbTable != null) { this._dicoOidToDbTable.Clear(); }
                if (this._dicoNameToDbTable != null) { this._dicoNameToDbTable.Clear(); }
                
                this.XDbSchema = null;
                this.RootDbRepository = null;
                this.ParentDbDatabase = null;
                this.XDbSequences = null;
                this.XDbTables = null;
                this.XDbViews = null;

                this.Owner = null;

                this._dicoOidToDbSequence = null;
                this._dicoNameToDbSequence = null;
                this._dicoOidToDbTable = null;
                this._dicoNameToDbTable = null;

                // IsDisposed is set before OnDisposed fires, so listeners see the object as
                // finished and its guarded methods throw.
                this.IsDisposed = true;
                if (this.OnDisposed != null) { OnDisposed(this, new EventArgs()); }
            }
        }

        /// <summary>
        /// Handler hooked in the constructor; disposing the parent database cascades into this
        /// schema.
        /// </summary>
        private void OnParentDbDatabaseDisposed(object sender, EventArgs eventargs) { Dispose(); }

        #endregion

        #region Methods : IDbObject interface

        public event PropertyChangingCancelEventHandler Removing = null;
        public event PropertyChangedEventHandler Removed = null;     //     Raised after the removal event
        /// <summary>
        /// Returns false when a Removing listener cancels, true after the schema has been removed
        /// and disposed; it throws if already disposed.
        /// </summary>
        public bool Remove()
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            if (this.Removing != null)
            {
                // The proposed new value for a removal is null.
                PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(null);
                Removing(this, eventargs);
                if (eventargs.Cancel) { return false; }
            }

            // Both the metadata element and the data element are detached from their parents, so
            // the schema disappears from both trees.
            this.XDbSchema.Remove();
            this.XDataSchema.Remove();

            // Removed fires before Dispose, so handlers still see a live object with its OID and
            // name.
            if (this.Removed != null) { this.Removed(this, new PropertyChangedEventArgs(this)); }

            Dispose();

            return true;
        }

        /// <summary>
        /// Searches sequences first, then tables and views by OID, then asks each table or view for
        /// a nested object with that OID; returns null when nothing matches.
        /// </summary>
        public IDbObject DbObject(long oid)
        {
            DbSequence foundSequence = Sequence(oid);
            if (foundSequence != null) { return foundSequence; }

            DbTable foundTable = Table(oid);
            if (foundTable != null) { return foundTable; }

            // FirstOrDefault stops at the first table whose lookup returns non-null, so later
            // tables are not queried.
            return Tables().Select(obj => obj.DbObject(oid)).FirstOrDefault(obj => obj != null);

        }

        #region NameChanging

        public event PropertyChangingCancelEventHandler NameChanging = null;
        public event PropertyChangedEventHandler NameChanged = null;      //       Raised after the change is actual made

        /// <summary>
        /// Returns false when a NameChanging listener cancels and true when the name is unchanged
        /// or was changed; null or empty names throw ArgumentException.
        /// </summary>
        public bool SetName(string name)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            if (string.IsNullOrEmpty(name)) { throw new ArgumentException(); }

            if (this.Name != name)
            {
                if (NameChanging != null)
                {
                    PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(name);

                    NameChanging(this, eventargs);

                    if (eventargs.Cancel) { return false; }
                }

                // The changed arguments carry the old name, captured before the update; renaming
                // public to sales passes public to NameChanged handlers.
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(this.Name);

                // The data element is renamed first so it stays matched to the schema name, then
                // the property and the metadata attribute follow.
                this.XDataSchema.Name = name;
                this.Name = name;
                this.XDbSchema.SetAttributeValue("name", this.Name);

                if (this.NameChanged != null) { this.NameChanged(this, args); }
            }
            return true;
        }

        #endregion

        #region OwnerChanging

        public event PropertyChangingCancelEventHandler OwnerChanging = null;
        public event PropertyChangedEventHandler OwnerChanged = null;     //       Raised after the change is actual made

        /// <summary>
        /// Accepts only a role from the same repository; roles are compared by OID, so an equal OID
        /// counts as no change and returns true without events.
        /// </summary>
        public bool SetOwner(DbRole owner)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            if (owner == null) { throw new ArgumentNullException(); }
            if (owner.RootDbRepository != this.RootDbRepository) { throw new ArgumentException(); }

            if (owner.Oid != this.Owner.Oid)
            {
                if (OwnerChanging != null)
                {
                    PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(owner);

                    OwnerChanging(this, eventargs);

                    if (eventargs.Cancel) { return false; }
                }

                // The changed arguments carry the previous owner role.
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(this.Owner);

                // The veto on role removal moves from the old owner to the new one, so only the
                // current owner is protected.
                this.Owner.Removing -= OnDbOwnerRemoving;
                this.Owner = owner;
                this.Owner.Removing += OnDbOwnerRemoving;
                this.XDbSchema.SetAttributeValue("OWNER", this.Owner.Oid);

                if (this.OwnerChanged != null) { this.OwnerChanged(this, args); }
            }
            return true;
        }

        /// <summary>
        /// Always cancels, so the role that owns this schema cannot be removed while this schema
        /// holds its subscription.
        /// </summary>
        private void OnDbOwnerRemoving(object sender,PropertyChangingCancelEventArgs args)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            args.Cancel = true;    //       Can not remove Owner Role
        }

        #endregion

        #region CommentChanging

        public event PropertyChangingCancelEventHandler CommentChanging = null;
        public event PropertyChangedEventHandler CommentChanged = null;     //       Raised after the change is actual made

        /// <summary>
        /// Null is a valid comment; changing to null sets the COMMENT attribute to null, which
        /// SetAttributeValue treats as removing it.
        /// </summary>
        public bool SetComment(string comment)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            if (this.Comment != comment)
            {
                if (CommentChanging != null)
                {
                    PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(comment);

                    CommentChanging(this, eventargs);

                    if (eventargs.Cancel) { return false; }
                }

                PropertyChangedEventArgs args = new PropertyChangedEventArgs(this.Comment);

                this.Comment = comment;
                this.XDbSchema.SetAttributeValue("COMMENT", this.Comment);

                if (this.CommentChanged != null) { this.CommentChanged(this, args); }
            }
            return true;
        }

        #endregion

        #endregion

        #region Methods : Sequence interface

        public event CollectionChangingCancelEventHandler DbSequenceCollectionChanging = null;
        public event CollectionChangedEventHandler DbSequenceCollectionChanged = null;

        /// <summary>
        /// Creates, registers and returns a new sequence, or returns null when a
        /// DbSequenceCollectionChanging listener cancels; a null or empty name or a null owner
        /// throws ArgumentNullException, a zero increment ArgumentException, and a duplicate
        /// sequence name ConstraintException.
        /// </summary>
        public DbSequence AddSequence(
            string name,
            DbRole owner,
            long current,
            long start,
            long min,
            long max,
            long inc,
            bool cycle,
            string comment = null)
        {
            #region check

            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            if (string.IsNullOrEmpty(name) || owner == null) { throw new ArgumentNullException(); }
            if (inc == 0) { throw new ArgumentException(); }

            // Only sequence names are checked, since sequences keep their own name dictionary
            // apart from tables and views.
            DbSequence foundSequence = Sequence(name);
            if (foundSequence != null) { throw new ConstraintException(); }

            #endregion

            // NextSystemOid is called before listeners are asked, so it runs even when the add is
            // later cancelled.
            XElement xSequence = new XElement("sequence",
                new XAttribute("OID", RootDbRepository.NextSystemOid()),
                new XAttribute("name", name),
                new XAttribute("OWNER", owner.Oid),
                new XAttribute("current", current),
                new XAttribute("START", start),
                new XAttribute("MINVALUE", min),
                new XAttribute("MAXVALUE", max),
                new XAttribute("INCREMENT", inc),
                new XAttribute("CYCLE", cycle));

            if (comment != null) { xSequence.SetAttributeValue("COMMENT", comment); }

            // The DbSequence is built from the detached element before any listener is asked, so a
            // constructor exception leaves both trees and dictionaries untouched.
            foundSequence = new DbSequence(xSequence, this);   // may throw exception !!!

            if (this.DbSequenceCollectionChanging != null)
            {
                CollectionChangingCancelEventArgs eventargs = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, new DbSequence[] { foundSequence });
                this.DbSequenceCollectionChanging(this, eventargs);
                // On cancel the sequence is disposed and its element was never attached, so
                // nothing is left behind.
                if (eventargs.Cancel) { foundSequence.Dispose(); return null; }
            }

            // The element joins the metadata tree only after listeners have agreed.
            XDbSequences.Add(xSequence);

            #region attach event

            foundSequence.Removing += OnDbSequenceRemoving;
            foundSequence.Removed += OnDbSequenceRemoved;

            foundSequence.NameChanging += OnDbSequenceNameChanging;
            foundSequence.NameChanged += OnDbSequenceNameChanged;

            #endregion

            // OID and name entries are added together so the two dictionaries stay in step.
            this._dicoOidToDbSequence.Add(foundSequence.Oid, foundSequence);
            this._dicoNameToDbSequence.Add(foundSequence.Name, foundSequence);

            if (this.DbSequenceCollectionChanged != null) { this.DbSequenceCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new DbSequence[] { foundSequence })); }

            return foundSequence;
        }

        /// <summary>
        /// Returns null when no sequence has this OID.
        /// </summary>
        public DbSequence Sequence(long oid)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            DbSequence foundSequence;
            if(this._dicoOidToDbSequence.TryGetValue(oid,out foundSequence)) { return foundSequence; }
            return null;
        }

        /// <summary>
        /// Dictionary lookup by name is case-sensitive, and a null name throws
        /// ArgumentNullException from TryGetValue.
        /// </summary>
        public DbSequence Sequence(string name)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            DbSequence foundSequence;
            if (this._dicoNameToDbSequence.TryGetValue(name, out foundSequence)) { return foundSequence; }
            return null;
        }

        /// <summary>
        /// Returns a lazy projection over the live dictionary; changing the sequence set while
        /// enumerating throws InvalidOperationException.
        /// </summary>
        public IEnumerable<DbSequence> Sequences()
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }
            
            return this._dicoOidToDbSequence.Select<KeyValuePair<long, DbSequence>, DbSequence>(kvp => kvp.Value);
        }

        /// <summary>
        /// Never sets Cancel, so sequence renames are not vetoed by the schema.
        /// </summary>
        public void OnDbSequenceNameChanging(object sender, PropertyChangingCancelEventArgs eventargs)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

        }

        /// <summary>
        /// Re-keys the name dictionary using the old name carried in the event arguments; renaming
        /// s1 to s2 removes key s1 and adds s2, and Add throws if another sequence already uses s2.
        /// </summary>
        public void OnDbSequenceNameChanged(object sender, PropertyChangedEventArgs eventargs)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            DbSequence dbSequence = sender as DbSequence;

            this._dicoNameToDbSequence.Remove(eventargs.OldValue as string);
            this._dicoNameToDbSequence.Add(dbSequence.Name, dbSequence);
        }

        /// <summary>
        /// Turns a child's removal request into a DbSequenceCollectionChanging Remove notification
        /// and copies the listener's decision back; with no listener, Cancel is left as the child
        /// set it.
        /// </summary>
        public void OnDbSequenceRemoving(object sender, PropertyChangingCancelEventArgs eventargs)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            if (this.DbSequenceCollectionChanging != null)
            {
                CollectionChangingCancelEventArgs args = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new DbSequence[] { sender as DbSequence });
                
                this.DbSequenceCollectionChanging(this, args);

                eventargs.Cancel = args.Cancel;
            }
        }

        /// <summary>
        /// Runs after the sequence is gone; it unhooks all four handlers and drops both index
        /// entries before announcing the removal.
        /// </summary>
        public void OnDbSequenceRemoved(object sender, PropertyChangedEventArgs eventargs)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            DbSequence dbSequence = sender as DbSequence;

            #region detach event

            dbSequence.Removing -= OnDbSequenceRemoving;
            dbSequence.Removed -= OnDbSequenceRemoved;

            dbSequence.NameChanging -= OnDbSequenceNameChanging;
            dbSequence.NameChanged -= OnDbSequenceNameChanged;

            #endregion

            // Relies on the sequence still reporting its OID and name when Removed fires.
            this._dicoOidToDbSequence.Remove(dbSequence.Oid);
            this._dicoNameToDbSequence.Remove(dbSequence.Name);

            if (this.DbSequenceCollectionChanged != null) { this.DbSequenceCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new DbSequence[] { sender as DbSequence })); }
        }

        #endregion

        #region Methods : Table

        public event CollectionChangingCancelEventHandler DbTableCollectionChanging = null;
        public event CollectionChangedEventHandler DbTableCollectionChanged = null;

        /// <summary>
        /// Creates, registers and returns a new table, or null when a DbTableCollectionChanging
        /// listener cancels; the duplicate-name check covers views as well as tables.
        /// </summary>
        public DbTable AddTable(
            string name,
            DbRole owner,
            DbTablespace tablespace = null,
            string comment = null)
        {
            #region check

            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            if (string.IsNullOrEmpty(name) || owner == null) { throw new ArgumentNullException(); }

            // Without a tablespace the parent database's default is used; an explicit one from
            // another repository throws ConstraintException.
            if (tablespace == null) { tablespace = this.ParentDbDatabase.DefaultTablespace; }
            else if (tablespace.RootDbRepository != RootDbRepository) { throw new ConstraintException(); }

            DbTable foundTable = Table(name);
            if (foundTable != null) { throw new ConstraintException(); }

            #endregion

            XElement xTable = new XElement("table",
                new XAttribute("OID", RootDbRepository.NextSystemOid()),
                new XAttribute("name", name),
                new XAttribute("OWNER", owner.Oid),
                new XAttribute("TABLESPACE", tablespace.Oid));

            if (comment != null) { xTable.SetAttributeValue("COMMENT", comment); }

            // The table is built before listeners are asked, so a constructor exception changes
            // nothing.
            foundTable = new DbTable(xTable, this);   // may throw exception !!!

            if (this.DbTableCollectionChanging != null)
            {
                CollectionChangingCancelEventArgs eventargs = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, new DbTable[] { foundTable });
                this.DbTableCollectionChanging(this, eventargs);
                // A cancelled table is disposed and its element never reaches XDbTables.
                if (eventargs.Cancel) { foundTable.Dispose(); return null; }
            }

            XDbTables.Add(xTable);

            #region attach event

            foundTable.Removing += OnDbTableRemoving;
            foundTable.Removed += OnDbTableRemoved;

            foundTable.NameChanging += OnDbTableNameChanging;
            foundTable.NameChanged += OnDbTableNameChanged;

            #endregion

            // Indexed under both keys after events are hooked, as in the constructor.
            this._dicoOidToDbTable.Add(foundTable.Oid, foundTable);
            this._dicoNameToDbTable.Add(foundTable.Name, foundTable);

            if (this.DbTableCollectionChanged != null) { this.DbTableCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new DbTable[] { foundTable })); }

            return foundTable;
        }

        /// <summary>
        /// Returns a table or a view, since both share this dictionary, or null when the OID is
        /// unknown.
        /// </summary>
        public DbTable Table(long oid)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            DbTable foundTable;
            if (this._dicoOidToDbTable.TryGetValue(oid, out foundTable)) { return foundTable; }
            return null;
        }

        /// <summary>
        /// Returns a table or view by exact, case-sensitive name, or null.
        /// </summary>
        public DbTable Table(string name)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            DbTable foundTable;
            if (this._dicoNameToDbTable.TryGetValue(name, out foundTable)) { return foundTable; }
            return null;
        }

        /// <summary>
        /// Lazy projection that includes views as well as tables.
        /// </summary>
        public IEnumerable<DbTable> Tables()
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            return this._dicoOidToDbTable.Select<KeyValuePair<long, DbTable>, DbTable>(kvp => kvp.Value);
        }

        /// <summary>
        /// Never sets Cancel, so table and view renames pass without a veto from the schema.
        /// </summary>
        public void OnDbTableNameChanging(object sender, PropertyChangingCancelEventArgs eventargs)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }
        }

        /// <summary>
        /// Handles both tables and views; renaming orders to orders2 removes key orders and adds
        /// orders2, and Add throws if that name is already taken.
        /// </summary>
        public void OnDbTableNameChanged(object sender, PropertyChangedEventArgs eventargs)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            DbTable dbTable = sender as DbTable;

            this._dicoNameToDbTable.Remove(eventargs.OldValue as string);
            this._dicoNameToDbTable.Add(dbTable.Name, dbTable);
        }

        /// <summary>
        /// Forwards a table's or view's removal request to DbTableCollectionChanging and copies the
        /// listener's Cancel back to the child.
        /// </summary>
        public void OnDbTableRemoving(object sender, PropertyChangingCancelEventArgs eventargs)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            if (this.DbTableCollectionChanging != null)
            {
                CollectionChangingCancelEventArgs args = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new DbTable[] { sender as DbTable });

                this.DbTableCollectionChanging(this, args);

                eventargs.Cancel = args.Cancel;
            }
        }

        /// <summary>
        /// Unhooks the child and removes it from both dictionaries before raising
        /// DbTableCollectionChanged; views removed this way raise the table event too.
        /// </summary>
        public void OnDbTableRemoved(object sender, PropertyChangedEventArgs eventargs)
        {
            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            DbTable dbTable = sender as DbTable;

            #region detach event

            dbTable.Removing -= OnDbTableRemoving;
            dbTable.Removed -= OnDbTableRemoved;

            dbTable.NameChanging -= OnDbTableNameChanging;
            dbTable.NameChanged -= OnDbTableNameChanged;

            #endregion

            this._dicoOidToDbTable.Remove(dbTable.Oid);
            this._dicoNameToDbTable.Remove(dbTable.Name);

            if (this.DbTableCollectionChanged != null) { this.DbTableCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new DbTable[] { sender as DbTable })); }
        }

        #endregion

        #region Methods : View interface

        public event CollectionChangingCancelEventHandler DbViewCollectionChanging = null;
        public event CollectionChangedEventHandler DbViewCollectionChanged = null;

        /// <summary>
        /// Creates, registers and returns a new view, or null when a DbViewCollectionChanging
        /// listener cancels; the comment parameter has no default but may be null.
        /// </summary>
        public DbView AddView(
            string name,
            DbRole owner,
            string comment)
        {
            #region check

            if (IsDisposed) { throw new ApplicationException("Object Disposed"); }

            if (string.IsNullOrEmpty(name) || owner == null) { throw new ArgumentNullException(); }

            // Table lookup covers views too, so a view cannot take the name of any table or view.
            if (Table(name) != null) { throw new ConstraintException(); }

            #endregion

            XElement xView = new XElement("view",
                new XAttribute("OID", RootDbRepository.NextSystemOid()),
                new XAttribute("name", name),
                new XAttribute("OWNER", owner.Oid));

            if (comment != null) { xView.SetAttributeValue("COMMENT", comment); }

            // Built before listeners are asked, so a constructor exception leaves everything
            // unchanged.
            DbView foundView = new DbView(xView ,this);   // may throw exception !!!

            if (this.DbViewCollectionChanging != null)
            {
                CollectionChangingCancelEventArgs eventargs = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, new DbView[] { foundView });
                this.DbViewCollectionChanging(this, eventargs);
                if (eventargs.Cancel) { foundView.Dispose(); return null; }
            }

            // The element is attached only after listeners agree.
            XDbViews.Add(xView);

            #region attach event

            // Table handlers are reused, so later renames and removals of this view go through the
            // table dictionaries and table events.
            foundView.Removing += OnDbTableRemoving;
            foundView.Removed += OnDbTableRemoved;

            foundView.NameChanging += OnDbTableNameChanging;
            foundView.NameChanged += OnDbTableNameChanged;

            #endregion

            // Stored in the shared table dictionaries, which is why Table and Tables also return
            // views.
            this._dicoOidToDbTable.Add(foundView.Oid, foundView);
            this._dicoNameToDbTable.Add(foundView.Name, foundView);

            if (this.DbViewCollectionChanged != null) { this.DbViewCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new DbView[] { foundView })); }

            return foundView;
        }

        #endregion
    }
}
