/*
 * Wraps one database definition stored as XML and keeps it in step with a separate data element
 * under its tablespace's location. The constructor reads and repairs the definition's attributes,
 * resolves the owner and tablespaces through the root repository, and loads every schema child
 * into two lookup dictionaries, by OID and by name. Each setter follows the same sequence:
 * validate, skip if the value is unchanged, raise a cancellable Changing event, store the value,
 * write the XML attribute, then raise Changed with the old value. Handlers on the owner, the
 * tablespaces and the default schema cancel their removal while this object refers to them.
 * Dispose undoes every subscription and is triggered by the repository's own disposal, by Remove,
 * or by the finalizer.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using SharedLibrary.Tool;

namespace DbEmbedded
{
    public class DbDatabase : IDbObject, System.IDisposable
    {
        public XElement XDbDatabase { get; private set; }
        public DbRepository RootDbRepository { get; private set; }
        public XElement XDbSchemas { get; private set; }
        public XElement XDataDatabase { get; private set; }
        public long Oid { get; private set; }
        public string Name { get; private set; }
        public DbRole Owner { get; private set; }
        public DbTablespace Tablespace { get; private set; }
        public int ConnectionLimit { get; private set; }
        public DbTablespace DefaultTablespace { get; private set; }
        public DbSchema DefaultSchema { get; private set; }
        public string Comment { get; private set; }
        /// <summary>
        /// Both dictionaries hold the same DbSchema instances and must change together: the
        /// constructor, AddSchema, the name-change handler and the removal handler each update
        /// both.
        /// </summary>
        Dictionary<long, DbSchema> _dicoOidToDbSchema;
        Dictionary<string, DbSchema> _dicoNameToDbSchema;

        public DbDatabase(XElement xDbDatabase, DbRepository dbRepository)
        {
            // The finalizer calls Dispose, which dereferences RootDbRepository. Suppressing
            // finalization here keeps the finalizer from running on an object whose fields were
            // never set.
            if (xDbDatabase == null || dbRepository == null)
            {
                GC.SuppressFinalize(this);
                throw new ArgumentNullException();
            }

            // shortcut definitions
            RootDbRepository = dbRepository;
            // The database disposes itself when its repository is disposed. Dispose removes this
            // subscription again.
            RootDbRepository.OnDisposed += OnRootDbRepositoryDisposed;
            XDbDatabase = xDbDatabase;
            // The annotation lets code holding only the XElement find this wrapper. Dispose
            // removes it.
            XDbDatabase.AddAnnotation(this);
            XDbSchemas = XDbDatabase.Element("schemas");
            // A missing schemas container is created so that the schema loop and AddSchema always
            // have a parent element.
            if (XDbSchemas == null) XDbDatabase.Add(XDbSchemas = new XElement("schemas"));
            _dicoOidToDbSchema = new Dictionary<long, DbSchema>();
            _dicoNameToDbSchema = new Dictionary<string, DbSchema>();

            // Database Id
            Oid = (long)XDbDatabase.Attribute("OID");

            // Database name
            Name = (string)XDbDatabase.Attribute("name");
            // The explicit XAttribute conversions to long throw when the attribute is absent, but
            // the string conversion yields null. An absent or empty name is therefore rejected
            // here.
            if (string.IsNullOrEmpty(Name)) throw new ConstraintException();

            // owner
            long ownerOid = (long)XDbDatabase.Attribute("OWNER");
            DbRole owner = RootDbRepository.Role(ownerOid);
            if (owner == null) throw new ConstraintException();
            Owner = owner;

            // While this handler is attached, the owning role cannot be removed, because the
            // handler always cancels.
            Owner.Removing += OnDbOwnerRemoving;

            // Database Tablespace
            long tablespaceOid = (long)XDbDatabase.Attribute("TABLESPACE");
            Tablespace = RootDbRepository.Tablespace(tablespaceOid);
            if (Tablespace == null) throw new ConstraintException();
            Tablespace.Removing += OnDbTablespaceRemoving;

            // Database data
            XDataDatabase = Tablespace.XLocation.Element(Name);
            // The data element is named after the database and placed under the tablespace's
            // location. It is created on first load and stamped with the database OID if that
            // attribute is missing. A name that is not a valid XML name makes XElement throw.
            if (XDataDatabase == null) Tablespace.XLocation.Add(XDataDatabase = new XElement(Name));
            if (XDataDatabase.Attribute("OID") == null) XDataDatabase.Add(new XAttribute("OID", Oid));

            XAttribute attribute;

            // Database Connectionlimit
            attribute = XDbDatabase.Attribute("CONNECTION_LIMIT");
            if (attribute == null)
            {
                // -1 is the lowest stored value. A missing attribute is written back as -1, so the
                // next load takes the else branch.
                ConnectionLimit = -1; // connection limit max (value number of connection)
                XDbDatabase.SetAttributeValue("CONNECTION_LIMIT", ConnectionLimit);
            }
            else
            {
                ConnectionLimit = (int)attribute;
                // Values below -1 are clamped and persisted. For example, a stored -5 becomes -1,
                // and -1 is written back to the XML.
                if (ConnectionLimit < -1)
                {
                    ConnectionLimit = -1;
                    XDbDatabase.SetAttributeValue("CONNECTION_LIMIT", ConnectionLimit);
                }
            }

            //Database default Tablespace
            attribute = XDbDatabase.Attribute("DefaultTablespace");
            if (attribute == null)
            {
                // With no default tablespace recorded, the database's own tablespace is used and
                // its OID is written back.
                DefaultTablespace = Tablespace;
                XDbDatabase.SetAttributeValue("DefaultTablespace", DefaultTablespace.Oid);
            }
            else
            {
                tablespaceOid = (long)XDbDatabase.Attribute("DefaultTablespace");
                // When the OID matches the main tablespace, the already resolved object is reused
                // instead of being looked up again.
                if (tablespaceOid == Tablespace.Oid)
                {
                    DefaultTablespace = Tablespace;
                }
                else
                {
                    DbTablespace tablespace = RootDbRepository.Tablespace(tablespaceOid);
                    if (tablespace == null) throw new ConstraintException();
                    DefaultTablespace = tablespace;
                }
            }
            // This guard is attached even when DefaultTablespace is the same object as Tablespace,
            // so such a tablespace carries two cancelling handlers.
            DefaultTablespace.Removing += OnDefaultTablespaceRemoving;

            // description
            Comment = (string)XDbDatabase.Attribute("COMMENT");

            //Schemas
            foreach (XElement xschema in XDbSchemas.Elements("schema"))
            {
                // Each schema gets four handlers so this database can veto its removal, reindex it
                // on rename and drop it once removed. Dictionary.Add throws if two schema elements
                // share an OID or a name.
                DbSchema dbSchema = new DbSchema(xschema, this);
                dbSchema.Removing += OnDbSchemaRemoving;
                dbSchema.Removed += OnDbSchemaRemoved;
                dbSchema.NameChanging += OnDbSchemaNameChanging;
                dbSchema.NameChanged += OnDbSchemaNameChanged;
                _dicoOidToDbSchema.Add(dbSchema.Oid, dbSchema);
                _dicoNameToDbSchema.Add(dbSchema.Name, dbSchema);
            }

            //Database default Schema
            attribute = XDbDatabase.Attribute("DefaultSchema");
            if (attribute == null)
            {
                if (_dicoNameToDbSchema.Count != 0)
                {
                    // When no default is recorded, whichever schema the name dictionary enumerates
                    // first becomes the default and is persisted. With no schemas at all,
                    // DefaultSchema stays null and no attribute is written.
                    DefaultSchema = _dicoNameToDbSchema.First().Value;
                    XDbDatabase.SetAttributeValue("DefaultSchema", DefaultSchema.Oid);
                }
            }
            else
            {
                long schemaOid = (long)attribute;
                // A recorded default OID that matches no loaded schema is a constraint violation.
                if (!_dicoOidToDbSchema.TryGetValue(schemaOid, out DbSchema value))
                    throw new ConstraintException();
                DefaultSchema = value;
            }
            if(DefaultSchema != null) DefaultSchema.Removing += OnDefaultSchemaRemoving;
        }

        ~DbDatabase()
        {
            // The finalizer reuses Dispose, so unsubscription and clearing run even if the caller
            // never disposed the object.
            Dispose();
        }

        #region Dispose

        public event EventHandler OnDisposing;
        public event EventHandler OnDisposed;
        public bool IsDisposed { get; private set; }
        public void Dispose()
        {
            // The IsDisposed guard makes repeated calls harmless, which matters because Dispose
            // can be reached from Remove, the repository event and the finalizer.
            if (!IsDisposed)
            {
                // OnDisposing fires while all references are still valid. OnDisposed fires only
                // after IsDisposed is set.
                if (OnDisposing != null) OnDisposing(this, new EventArgs());

                RootDbRepository.OnDisposed -= OnRootDbRepositoryDisposed;
                // A constructor that failed can leave the owner and the tablespaces null.
                if (Owner != null) Owner.Removing -= OnDbOwnerRemoving;
                if (Tablespace != null) Tablespace.Removing -= OnDbTablespaceRemoving;
                if (DefaultTablespace != null) DefaultTablespace.Removing -= OnDefaultTablespaceRemoving;
                // Every schema loaded or added has the four handlers attached, so all four are
                // detached here before the dictionaries are cleared.
                foreach (DbSchema dbSchema in _dicoNameToDbSchema.Select((KeyValuePair<string, DbSchema> kvp) => { return kvp.Value; }))
                {
                    dbSchema.Removing -= OnDbSchemaRemoving;
                    dbSchema.Removed -= OnDbSchemaRemoved;
                    dbSchema.NameChanging -= OnDbSchemaNameChanging;
                    dbSchema.NameChanged -= OnDbSchemaNameChanged;
                }
                if(DefaultSchema != null) DefaultSchema.Removing -= OnDefaultSchemaRemoving;

                // Only annotations of this type are removed. Other annotations on the element
                // stay.
                XDbDatabase.RemoveAnnotations(typeof(DbDatabase));
                _dicoNameToDbSchema.Clear();
                _dicoOidToDbSchema.Clear();

                XDbDatabase = null;
                RootDbRepository = null;
                XDbSchemas = null;
                Owner = null;
                Tablespace = null;
                DefaultTablespace = null;
                DefaultSchema = null;
                _dicoNameToDbSchema = null;
                _dicoOidToDbSchema = null;

                // Set after cleanup, so every public member that checks IsDisposed keeps working
                // until the references are gone.
                IsDisposed = true;
                if (OnDisposed != null) OnDisposed(this, new EventArgs());
            }
        }

        private void OnRootDbRepositoryDisposed(object sender, PropertyChangedEventArgs eventargs)
        {
            Dispose();
        }

        #endregion

        #region Removing

        public event PropertyChangingCancelEventHandler Removing;
        public event PropertyChangedEventHandler Removed;
        /// <summary>
        /// Returns false, changing nothing, if any Removing subscriber cancels. Otherwise it
        /// deletes both the definition element and the data element from their XML trees, raises
        /// Removed, and disposes this object.
        /// </summary>
        public bool Remove()
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");
            if (Removing != null)
            {
                // The Removing arguments carry no new value, because removal has none.
                PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(null);
                Removing(this, eventargs);
                if (eventargs.Cancel) return false;
            }

            XDbDatabase.Remove();
            XDataDatabase.Remove();

            if (Removed != null) Removed(this, new PropertyChangedEventArgs(this));

            // Dispose runs after Removed, so Removed handlers can still read this object's state.
            Dispose(); // a removed database is disposed

            return true;
        }

        #endregion

        #region Long Manage

        /// <summary>
        /// Looks the OID up among this database's schemas first. If that fails, it asks each schema
        /// in turn and returns the first non-null result, or null when nothing matches. The search
        /// stops at the first schema that finds the OID.
        /// </summary>
        public IDbObject DbObject(long oid)
        {
            DbSchema dbSchema = Schema(oid);
            if (dbSchema != null) return dbSchema;
            return Schemas().Select<DbSchema, IDbObject>((DbSchema obj) => { return obj.DbObject(oid); }).FirstOrDefault((IDbObject obj) => { return obj != null; });
        }

        #endregion

        #region Name management

        public event PropertyChangingCancelEventHandler NameChanging;
        public event PropertyChangedEventHandler NameChanged;
        public bool SetName(string name)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            // A null or empty name throws. Setting the current name returns true without raising
            // any event.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException();

            if (name != Name)
            {
                if (NameChanging != null)
                {
                    PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(name);
                    NameChanging(this, eventargs);
                    if (eventargs.Cancel) return false;
                }

                // The old name is captured before assignment so NameChanged reports what was
                // replaced.
                PropertyChangedEventArgs eventargs2 = new PropertyChangedEventArgs(Name);
                Name = name;
                XDbDatabase.SetAttributeValue("name", Name);
                // Renaming the data element keeps it under the element name matching the database
                // name, as the constructor expects on the next load.
                XDataDatabase.Name = Name;
                if (NameChanged != null) NameChanged(this, eventargs2);
            }
            return true;
        }

        #endregion

        #region Owner management

        public event PropertyChangingCancelEventHandler OwnerChanging;
        public event PropertyChangedEventHandler OwnerChanged;
        public bool SetOwner(DbRole owner)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            if (owner == null)
                throw new ArgumentNullException();

            // Roles from another repository are rejected. Owners are compared by OID, not by
            // reference.
            if(owner.RootDbRepository != RootDbRepository)
                throw new ArgumentException();

            if (owner.Oid != Owner.Oid)
            {
                if (OwnerChanging != null)
                {
                    PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(owner);
                    OwnerChanging(this, eventargs);
                    if (eventargs.Cancel) return false;
                }

                PropertyChangedEventArgs eventargs2 = new PropertyChangedEventArgs(Owner);
                // The removal guard moves from the old owner to the new one, so only the current
                // owner is protected against removal.
                Owner.Removing -= OnDbOwnerRemoving;
                Owner = owner;
                Owner.Removing += OnDbOwnerRemoving;
                XDbDatabase.SetAttributeValue("OWNER", Owner.Oid);
                if (OwnerChanged != null) OwnerChanged(this, eventargs2);
            }
            return true;
        }

        private void OnDbOwnerRemoving(object sender, PropertyChangingCancelEventArgs args)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            // Cancelling here blocks removal of any role that currently owns this database.
            args.Cancel = true;
        }

        #endregion

        #region Tablespace management

        public event PropertyChangingCancelEventHandler TablespaceChanging;
        public event PropertyChangedEventHandler TablespaceChanged;
        public bool SetTablespace(DbTablespace tablespace)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            if (tablespace == null)
                throw new ArgumentNullException();

            // Only tablespaces of the same repository are accepted. Comparison is by OID.
            if (tablespace.RootDbRepository != RootDbRepository)
                throw new ArgumentException();

            if (tablespace.Oid != Tablespace.Oid)
            {
                if (TablespaceChanging != null)
                {
                    PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(tablespace);
                    TablespaceChanging(this, eventargs);
                    if (eventargs.Cancel) return false;
                }

                PropertyChangedEventArgs eventargs2 = new PropertyChangedEventArgs(Tablespace);
                // The guard handler follows the current tablespace so that only it is protected
                // against removal.
                Tablespace.Removing -= OnDbTablespaceRemoving;
                Tablespace = tablespace;
                Tablespace.Removing += OnDbTablespaceRemoving;
                XDbDatabase.SetAttributeValue("TABLESPACE", Tablespace.Oid);
                if (TablespaceChanged != null) TablespaceChanged(this, eventargs2);
            }
            return true;
        }

        private void OnDbTablespaceRemoving(object sender, PropertyChangingCancelEventArgs args)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");
            // Removing the database's current tablespace is always vetoed.
            args.Cancel = true;
        }

        #endregion

        #region ConnectionLimit Management

        public event PropertyChangingCancelEventHandler ConnectionLimitChanging;
        public event PropertyChangedEventHandler ConnectionLimitChanged;
        public bool SetConnectionLimit(int connectionLimit)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            // Clamping happens before the equality check. With the limit already at -1, calling
            // this with -3 clamps to -1, sees no change and returns true without raising events.
            if (connectionLimit < -1)
                connectionLimit = -1;

            if (connectionLimit != ConnectionLimit)
            {
                if (ConnectionLimitChanging != null)
                {
                    PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(connectionLimit);
                    ConnectionLimitChanging(this, eventargs);
                    if (eventargs.Cancel) return false;
                }

                // The Changed arguments carry the previous limit.
                PropertyChangedEventArgs eventargs2 = new PropertyChangedEventArgs(ConnectionLimit);
                ConnectionLimit = connectionLimit;
                XDbDatabase.SetAttributeValue("CONNECTION_LIMIT", ConnectionLimit);
                if (ConnectionLimitChanged != null) ConnectionLimitChanged(this, eventargs2);
            }
            return true;
        }

        #endregion

        #region DefaultTablespace management

        public event PropertyChangingCancelEventHandler DefaultTablespaceChanging;
        public event PropertyChangedEventHandler DefaultTablespaceChanged;
        public bool SetDefaultTablespace(DbTablespace defaultTablespace)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            if (defaultTablespace == null)
                throw new ArgumentNullException();

            // The new default must come from the same repository. Comparison with the current
            // default is by OID.
            if (defaultTablespace.RootDbRepository != RootDbRepository)
                throw new ArgumentException();

            if (defaultTablespace.Oid != DefaultTablespace.Oid)
            {
                if (DefaultTablespaceChanging != null)
                {
                    PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(defaultTablespace);
                    DefaultTablespaceChanging(this, eventargs);
                    if (eventargs.Cancel) return false;
                }

                PropertyChangedEventArgs eventargs2 = new PropertyChangedEventArgs(DefaultTablespace);
                // The guard moves with the default. The main tablespace keeps its own separate
                // guard.
                DefaultTablespace.Removing -= OnDefaultTablespaceRemoving;
                DefaultTablespace = defaultTablespace;
                DefaultTablespace.Removing += OnDefaultTablespaceRemoving;
                XDbDatabase.SetAttributeValue("DefaultTablespace", DefaultTablespace.Oid);
                if (DefaultTablespaceChanged != null) DefaultTablespaceChanged(this, eventargs2);
            }
            return true;
        }

        private void OnDefaultTablespaceRemoving(object sender, PropertyChangingCancelEventArgs args)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");
            // The current default tablespace cannot be removed while it is referenced here.
            args.Cancel = true;
        }

        #endregion

        #region DefaultSchema management

        public event PropertyChangingCancelEventHandler DefaultDefaultSchemaChanging;
        public event PropertyChangedEventHandler DefaultDefaultSchemaChanged;
        public bool SetDefaultSchema(DbSchema defaultSchema)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            if (defaultSchema == null)
                throw new ArgumentNullException();

            // The schema must belong both to this repository and to this database.
            if (defaultSchema.RootDbRepository != RootDbRepository || defaultSchema.ParentDbDatabase != this)
                throw new ArgumentException();

            if (defaultSchema.Oid != DefaultSchema.Oid)
            {
                if (DefaultDefaultSchemaChanging != null)
                {
                    PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(defaultSchema);
                    DefaultDefaultSchemaChanging(this, eventargs);
                    if (eventargs.Cancel) return false;
                }

                PropertyChangedEventArgs eventargs2 = new PropertyChangedEventArgs(DefaultSchema);
                // The removal guard moves from the previous default schema to the new one.
                DefaultSchema.Removing -= OnDefaultSchemaRemoving;
                DefaultSchema = defaultSchema;
                DefaultSchema.Removing += OnDefaultSchemaRemoving;
                XDbDatabase.SetAttributeValue("DefaultSchema", DefaultSchema.Oid);
                if (DefaultDefaultSchemaChanged != null) DefaultDefaultSchemaChanged(this, eventargs2);
            }
            return true;
        }

        private void OnDefaultSchemaRemoving(object sender, PropertyChangingCancelEventArgs args)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");
            // Removing the current default schema is vetoed unconditionally.
            args.Cancel = true;
        }

        #endregion

        #region Comment management

        public event PropertyChangingCancelEventHandler CommentChanging;
        public event PropertyChangedEventHandler CommentChanged;
        public bool SetComment(string comment)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            // Null is accepted. SetAttributeValue with a null value removes the COMMENT attribute
            // instead of writing an empty one.
            if (comment != Comment)
            {
                if (CommentChanging != null)
                {
                    PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(comment);
                    CommentChanging(this, eventargs);
                    if (eventargs.Cancel) return false;
                }

                PropertyChangedEventArgs eventargs2 = new PropertyChangedEventArgs(Comment);
                Comment = comment;
                XDbDatabase.SetAttributeValue("COMMENT", Comment);
                if (CommentChanged != null) CommentChanged(this, eventargs2);
            }
            return true;
        }

        #endregion

        #region DbSchema management

        public event CollectionChangingCancelEventHandler DbSchemaCollectionChanging;

        public event CollectionChangedEventHandler DbSchemaCollectionChanged;
        public DbSchema AddSchema(string name, DbRole owner, string comment)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            // Schema names are unique within the database: an existing name raises
            // ConstraintException before any XML is built.
            if (string.IsNullOrEmpty(name) || owner == null) throw new ArgumentNullException();

            DbSchema schema = Schema(name);

            if (schema != null) throw new ConstraintException();

            //Create new Schema
            XElement xschema = new XElement("schema", new object[]{
                new XAttribute("OID", RootDbRepository.NextSystemOid()),
                new XAttribute("name", name),
                new XAttribute("OWNER", owner.Oid)});

            if (comment != null) xschema.SetAttributeValue("COMMENT", comment);

            // The wrapper is built from the detached element before the veto, so Changing
            // subscribers receive a real DbSchema. On cancel it is disposed and null is returned,
            // and the element never enters the tree.
            schema = new DbSchema(xschema, this);

            if (DbSchemaCollectionChanging != null)
            {
                CollectionChangingCancelEventArgs eventargs = new CollectionChangingCancelEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, new DbSchema[] { schema });
                DbSchemaCollectionChanging(this, eventargs);
                if (eventargs.Cancel)
                {
                    schema.Dispose();
                    return null;
                }
            }

            // The element joins the definition tree only after approval, so a cancelled add leaves
            // the XML untouched.
            XDbSchemas.Add(xschema);

            // Add to pool
            schema.Removing += OnDbSchemaRemoving;
            schema.Removed += OnDbSchemaRemoved;
            schema.NameChanging += OnDbSchemaNameChanging;
            schema.NameChanged += OnDbSchemaNameChanged;
            _dicoOidToDbSchema.Add(schema.Oid, schema);
            _dicoNameToDbSchema.Add(schema.Name, schema);

            // A count of one means this is now the only schema, so it becomes the default, gets
            // the removal guard and is persisted.
            if(_dicoNameToDbSchema.Count == 1)
            {
                DefaultSchema = _dicoNameToDbSchema.First().Value;
                DefaultSchema.Removing += OnDefaultSchemaRemoving;
                XDbDatabase.SetAttributeValue("DefaultSchema", DefaultSchema.Oid);
            }

            // The Changed event fires last, after the dictionaries and the default are consistent.
            if (DbSchemaCollectionChanged != null) DbSchemaCollectionChanged(this, new CollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, new DbSchema[] { schema }));

            return schema;
        }

        public DbSchema Schema(long oid)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            if (_dicoOidToDbSchema.TryGetValue(oid, out DbSchema value))
                return value;
            return null;
        }
        public DbSchema Schema(string name)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            // Dictionary lookup throws ArgumentNullException for a null name rather than returning
            // null.
            if (_dicoNameToDbSchema.TryGetValue(name, out DbSchema value))
                return value;
            return null;
        }

        public IEnumerable<DbSchema> Schemas()
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            // The result is a lazy view over the live dictionary. Adding or removing schemas while
            // a caller enumerates it makes the enumeration throw.
            return _dicoOidToDbSchema.Select((KeyValuePair<long, DbSchema> kvp) => { return kvp.Value; });
        }

        public void OnDbSchemaNameChanging(object sender, PropertyChangingCancelEventArgs eventargs) 
        {
            // This handler only checks disposal and never cancels a schema rename.
            if (IsDisposed) throw new ApplicationException("Object Disposed");
        }

        public void OnDbSchemaNameChanged(object sender, PropertyChangedEventArgs eventargs)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");
            DbSchema dbSchema = sender as DbSchema;
            // The name index is re-keyed using the old name carried in the event arguments. Add
            // throws if the new name is already in use by another schema.
            _dicoNameToDbSchema.Remove(eventargs.OldValue as string);
            _dicoNameToDbSchema.Add(dbSchema.Name, dbSchema);
        }

        public void OnDbSchemaRemoving(object sender, PropertyChangingCancelEventArgs eventargs)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");

            if (DbSchemaCollectionChanging != null)
            {
                // A schema's own removal request is re-raised as a collection Remove change, and
                // cancelling that event cancels the removal.
                CollectionChangingCancelEventArgs args = new CollectionChangingCancelEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, new DbSchema[] { (DbSchema)sender });
                DbSchemaCollectionChanging(this, args);
                eventargs.Cancel = args.Cancel;
            }
        }
        public void OnDbSchemaRemoved(object sender, PropertyChangedEventArgs eventargs)
        {
            if (IsDisposed) throw new ApplicationException("Object Disposed");
            DbSchema dbSchema = sender as DbSchema;
            // The removed schema is detached and taken out of both indexes so neither dictionary
            // keeps a reference to it.
            dbSchema.Removing -= OnDbSchemaRemoving;
            dbSchema.Removed -= OnDbSchemaRemoved;
            dbSchema.NameChanging -= OnDbSchemaNameChanging;
            dbSchema.NameChanged -= OnDbSchemaNameChanged;
            _dicoOidToDbSchema.Remove(dbSchema.Oid);
            _dicoNameToDbSchema.Remove(dbSchema.Name);

            if(DefaultSchema.Oid == dbSchema.Oid)
            {
                DefaultSchema = null;
                // Setting null removes the DefaultSchema attribute. It is written again only if
                // another schema can take over, chosen as the first entry in the name dictionary.
                XDbDatabase.SetAttributeValue("DefaultSchema", null);
                if (_dicoNameToDbSchema.Count != 0)
                {
                    DefaultSchema = _dicoNameToDbSchema.First().Value;
                    DefaultSchema.Removing += OnDefaultSchemaRemoving;
                    XDbDatabase.SetAttributeValue("DefaultSchema", DefaultSchema.Oid);
                }
            }
            
            // Subscribers learn about the removal only after the indexes and the default have been
            // updated.
            if (DbSchemaCollectionChanged != null) DbSchemaCollectionChanged(this, new CollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, new DbSchema[] { (DbSchema)sender }));
        }

        #endregion
    }
}
