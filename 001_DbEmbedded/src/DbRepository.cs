/*
 * Keeps an in-memory catalogue of roles, tablespaces and databases on top of an XML "repository"
 * element, and writes every change back into that element. The constructor reads or creates the
 * child sections and builds OID and name lookup maps for each kind of object. Each child object is
 * wired to four private handlers that keep both maps in step when it is renamed or removed. Add
 * methods assign OIDs from a single counter, which is stored in the "systemOID" attribute.
 * Before-and-after collection events let callers veto additions and removals. After Dispose, every
 * public member except Dispose throws.
 */
namespace DbEmbedded
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Data;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using System.Collections.Specialized;
    using SharedLibrary.Tool;
    using SharedLibrary.IO;

    /// <summary>
    /// Owns the XElement tree it wraps, and registers itself as an annotation on the root so that
    /// code holding the element can get back to this object.
    /// </summary>
    public class DbRepository : SharedLibrary.Tool.IDisposable
    {
        /// <summary>
        /// Highest structure version this code accepts; the constructor sets it to 1.0 and rejects
        /// any stored version above it.
        /// </summary>
        public VersionEx StructureVersion;

        /// <summary>
        /// Each kind of object has a pair of maps, one by OID and one by name, holding the same
        /// instances; every add, rename and remove path updates both so they stay in step.
        /// </summary>
        private Dictionary<long, DbRole> _dicoOidToDbRole;
        private Dictionary<string, DbRole> _dicoNameToDbRole;
        private Dictionary<long, DbTablespace> _dicoOidToDbTablespace;
        private Dictionary<string, DbTablespace> _dicoNameToDbTablespace;
        private Dictionary<long, DbDatabase> _dicoOidToDbDatabase;
        private Dictionary<string, DbDatabase> _dicoNameToDbDatabase;

        public DbManager Manager { get; private set; }
        /// <summary>
        /// Root element that all sections and attributes are read from and written to; after
        /// Dispose it is null.
        /// </summary>
        public XElement XDbRepository { get; private set; }

        public XElement XDbRoles { get; private set; }
        public XElement XDbTablespaces { get; private set; }
        public XElement XDbDatabases { get; private set; }

        /// <summary>
        /// Built from the "datatypes" section when it exists; otherwise the set starts empty and
        /// the section is created afterwards.
        /// </summary>
        public DbDataTypeSet DataTypeSet { get; private set; }
        public XElement XDbDataTypes { get; private set; }

        /// <summary>
        /// Set true at the end of the constructor; nothing in this class resets it, not even
        /// Dispose.
        /// </summary>
        public bool IsRepositoryLoaded;
        /// <summary>
        /// Last OID handed out, not the next free one; it is mirrored in the "systemOID" attribute
        /// so it survives a save and reload.
        /// </summary>
        public long SystemOid { get; private set; }
        public event EventHandler RepositoryLoaded;

        /// <summary>
        /// A null element yields a fresh, empty "repository" root. Missing sections and attributes
        /// are created on the element itself, so the caller's XML is changed in place. The load
        /// order is data types, sections, OID counter, version check, then roles, tablespaces and
        /// databases. A duplicate OID or name within one section makes Dictionary.Add throw while
        /// loading.
        /// </summary>
        public DbRepository(XElement xDbRepository, DbManager parentDbManager)
        {
            if (xDbRepository == null)
            {
                XDbRepository = new XElement("repository");
            }
            else
            {
                XDbRepository = xDbRepository;
            }
            this.Manager = parentDbManager;
            // Adds the annotation before anything else, so child objects built below can already
            // find this repository from the element.
            XDbRepository.AddAnnotation(this);

            {
                DataTypeSet = new DbDataTypeSet();

                // Data types are parsed before the sections are created, so only an existing
                // "datatypes" element feeds the set; an empty one is added further down.
                this.XDbDataTypes = XDbRepository.Element("datatypes");
                if (this.XDbDataTypes != null)
                {
                    DataTypeSet.AddSubSimpleTypeRange(this.XDbDataTypes);
                }
            }

            this.XDbRoles = XDbRepository.Element("roles");
            if (this.XDbRoles == null)
            {
                XDbRepository.Add(this.XDbRoles = new XElement("roles"));
            }
            this.XDbTablespaces = XDbRepository.Element("tablespaces");
            if (this.XDbTablespaces == null)
            {
                XDbRepository.Add(this.XDbTablespaces = new XElement("tablespaces"));
            }
            this.XDbDatabases = XDbRepository.Element("databases");
            if (this.XDbDatabases == null)
            {
                XDbRepository.Add(this.XDbDatabases = new XElement("databases"));
            }
            // Created last, and only when the earlier lookup found nothing, so an existing data
            // type section is never replaced.
            if (this.XDbDataTypes == null)
            {
                XDbRepository.Add(this.XDbDataTypes = new XElement("datatypes"));
            }


            {
                // A missing counter starts at 0 and is written back at once, so the first
                // NextSystemOid call returns 1.
                var xLastOID = XDbRepository.Attribute("systemOID");
                if (xLastOID == null)
                {
                    this.SystemOid = 0;
                    XDbRepository.SetAttributeValue("systemOID", SystemOid);
                }
                else
                {
                    // The explicit conversion throws FormatException if the stored text is not a
                    // valid long.
                    this.SystemOid = (long)xLastOID;
                }
            }

            
            this.StructureVersion = new VersionEx(1, 0);
            XAttribute xStructureVersion = XDbRepository.Attribute("structureversion");
            if (xStructureVersion != null)
            {
                // Only versions newer than 1.0 are rejected; equal or older stored versions load
                // unchanged and keep their attribute text.
                if (VersionEx.Parse((string)xStructureVersion, '.') > this.StructureVersion)
                {
                    throw new InvalidDataException("This Structure Version is not supported");
                }
            }
            else
            {
                // A repository without a version attribute is stamped "1.0" so later loads see an
                // explicit version.
                XDbRepository.SetAttributeValue("structureversion", "1.0");
            }
            
            _dicoOidToDbRole = new Dictionary<long, DbRole>();
            _dicoNameToDbRole = new Dictionary<string, DbRole>();
            this._dicoOidToDbTablespace = new Dictionary<long, DbTablespace>();
            this._dicoNameToDbTablespace = new Dictionary<string, DbTablespace>();
            this._dicoOidToDbDatabase = new Dictionary<long, DbDatabase>();
            this._dicoNameToDbDatabase = new Dictionary<string, DbDatabase>();


            // Children are loaded in document order, each wrapping its own XElement; subscribing
            // before the maps are filled means every tracked object already reports renames and
            // removals.
            foreach (var xDbRole in XDbRoles.Elements())
            {
                var newDbRole = new DbRole(xDbRole, this);
                newDbRole.Removing += OnDbRoleRemoving;
                newDbRole.Removed += OnDbRoleRemoved;
                newDbRole.NameChanging += OnDbRoleNameChanging;
                newDbRole.NameChanged += OnDbRoleNameChanged;
                _dicoOidToDbRole.Add(newDbRole.Oid, newDbRole);
                _dicoNameToDbRole.Add(newDbRole.Name, newDbRole);
            }


            foreach (var xDbTablespace in XDbTablespaces.Elements())
            {
                var newDbTablespace = new DbTablespace(xDbTablespace, this);
                newDbTablespace.Removing += OnDbTablespaceRemoving;
                newDbTablespace.Removed += OnDbTablespaceRemoved;
                newDbTablespace.NameChanging += OnDbTablespaceNameChanging;
                newDbTablespace.NameChanged += OnDbTablespaceNameChanged;
                _dicoOidToDbTablespace.Add(newDbTablespace.Oid, newDbTablespace);
                _dicoNameToDbTablespace.Add(newDbTablespace.Name, newDbTablespace);
            }

            foreach (var xDbDatabase in XDbDatabases.Elements())
            {
                var newDbDatabase = new DbDatabase(xDbDatabase, this);
                newDbDatabase.Removing += OnDbDatabaseRemoving;
                newDbDatabase.Removed += OnDbDatabaseRemoved;
                newDbDatabase.NameChanging += OnDbDatabaseNameChanging;
                newDbDatabase.NameChanged += OnDbDatabaseNameChanged;
                _dicoOidToDbDatabase.Add(newDbDatabase.Oid, newDbDatabase);
                _dicoNameToDbDatabase.Add(newDbDatabase.Name, newDbDatabase);
            }

            // RepositoryLoaded is raised from inside the constructor, so only handlers attached
            // before this point can receive it.
            this.IsRepositoryLoaded = true;
            if (this.RepositoryLoaded != null)
            {
                this.RepositoryLoaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// _dicoNameToDbDatabase is nulled by Dispose, so the finalizer only calls Dispose on an
        /// instance that was never disposed.
        /// </summary>
        ~DbRepository()
        {
            if (this._dicoNameToDbDatabase != null)
            {
                this.Dispose();
            }
        }

        public event PropertyChangingCancelEventHandler OnDisposing;
        public event PropertyChangedEventHandler OnDisposed;
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// A second call does nothing. Subscribers to OnDisposing can cancel, and the repository
        /// then stays fully usable. Otherwise the steps run in order: detach handlers from every
        /// child, remove the annotation, clear and null the maps and elements, then raise
        /// OnDisposed.
        /// </summary>
        public void Dispose()
        {
            if (!this.IsDisposed)
            {
                // The args are created with true, which the shared library presumably uses as the
                // initial cancel value; any handler can change Cancel before it is checked.
                if (this.OnDisposing != null)
                {
                    var wCancelEventArgs = new PropertyChangingCancelEventArgs(true);
                    this.OnDisposing(this, wCancelEventArgs);
                    if (wCancelEventArgs.Cancel)
                    {
                        return;
                    }
                }

                // Handlers are detached before the maps are cleared, because later renames or
                // removals on a child would otherwise reach handlers that throw once IsDisposed is
                // set.
                foreach (var kvp in _dicoOidToDbRole)
                {
                    kvp.Value.Removing -= this.OnDbRoleRemoving;
                    kvp.Value.Removed -= this.OnDbRoleRemoved;
                    kvp.Value.NameChanging -= this.OnDbRoleNameChanging;
                    kvp.Value.NameChanged -= this.OnDbRoleNameChanged;
                }

                foreach (var kvp in _dicoOidToDbTablespace)
                {
                    kvp.Value.Removing -= OnDbTablespaceRemoving;
                    kvp.Value.Removed -= OnDbTablespaceRemoved;
                    kvp.Value.NameChanging -= OnDbTablespaceNameChanging;
                    kvp.Value.NameChanged -= OnDbTablespaceNameChanged;
                }

                foreach (var kvp in _dicoOidToDbDatabase)
                {
                    kvp.Value.Removing -= OnDbDatabaseRemoving;
                    kvp.Value.Removed -= OnDbDatabaseRemoved;
                    kvp.Value.NameChanging -= OnDbDatabaseNameChanging;
                    kvp.Value.NameChanged -= OnDbDatabaseNameChanged;
                }

                // Removing the annotation means code that looks the repository up from the XML no
                // longer finds this instance.
                this.XDbRepository.RemoveAnnotations(typeof(DbRepository));

                _dicoOidToDbRole.Clear();
                _dicoNameToDbRole.Clear();
                _dicoOidToDbTablespace.Clear();
                _dicoNameToDbTablespace.Clear();
                _dicoOidToDbDatabase.Clear();
                _dicoNameToDbDatabase.Clear();

                // The XElement tree itself is left intact; only this object's references to it are
                // dropped.
                this.XDbRepository = null;
                this.XDbRoles = null;
                this.XDbTablespaces = null;
                this.XDbDatabases = null;
                this._dicoOidToDbRole = null;
                this._dicoNameToDbRole = null;
                this._dicoOidToDbTablespace = null;
                this._dicoNameToDbTablespace = null;
                this._dicoOidToDbDatabase = null;
                this._dicoNameToDbDatabase = null;
                this.IsDisposed = true;

                if (this.OnDisposed != null)
                {
                    this.OnDisposed(this, new PropertyChangedEventArgs(false));
                }

            }
        }

        public event PropertyChangingEventHandler SystemOidChanging;
        public event PropertyChangedEventHandler SystemOidChanged;
        /// <summary>
        /// Returns the counter plus one. The Changing event receives the old value, and the Changed
        /// event receives SystemOid - 1, which is also the old value. For example, with SystemOid
        /// 5: Changing(5), counter and attribute become 6, Changed(5), return 6.
        /// </summary>
        public long NextSystemOid()
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }


            if (this.SystemOidChanging != null)
            {
                SystemOidChanging(this, new PropertyChangingEventArgs(this.SystemOid));
            }

            // The check comes after the Changing event and before the increment, so at
            // long.MaxValue listeners are notified but the counter and attribute stay unchanged.
            if (this.SystemOid == long.MaxValue)
            {
                throw new OverflowException();
            }

            this.SystemOid++;
            // Writing the attribute on every call keeps the persisted counter equal to the last
            // OID issued.
            XDbRepository.SetAttributeValue("systemOID", this.SystemOid);

            if (this.SystemOidChanged != null)
            {
                SystemOidChanged(this, new PropertyChangedEventArgs(this.SystemOid - 1));
            }

            return this.SystemOid;
        }

        /// <summary>
        /// Searches the three top-level maps first, in the order role, tablespace, database. Only
        /// then does it ask each database in turn for a nested object. Returns null when nothing
        /// matches.
        /// </summary>
        public IDbObject DbObject(long oid)
        {
            var wDbRole = this.Role(oid);
            if (wDbRole != null) { return wDbRole; }

            var wDbTablespace = this.Tablespace(oid);
            if (wDbTablespace != null) { return wDbTablespace; }

            var wDbDatabase = this.Database(oid);
            if (wDbDatabase != null) { return wDbDatabase; }

            // Select is lazy, so FirstOrDefault stops at the first database that returns a
            // non-null object instead of querying them all.
            return Databases().Select((obj) => { return obj.DbObject(oid); }).Where(dbObject => dbObject != null).FirstOrDefault();
        }

        public event CollectionChangingCancelEventHandler DbRolesCollectionChanging;
        public event CollectionChangedEventHandler DbRolesCollectionChanged;
        /// <summary>
        /// Validates, builds a detached "role" element, and lets DbRolesCollectionChanging veto the
        /// add. Only after that does it attach the element and register the role. It returns null
        /// when vetoed.
        /// </summary>
        public DbRole AddRole(string name, bool superuser, bool createDb, bool createRole, bool createUser
                             , bool inherit, bool replication, bool login, string password, bool encrypted
                             , int connectionLimit = -1, DateTime? validUntil = null, string comment = null
                             , IEnumerable<DbRole> memberOf = null)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            // Name is checked first because Role(name) uses it as a dictionary key, which would
            // throw on null.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException();
            }

            // Rejects a name already in use, or any memberOf role that belongs to another
            // repository or is disposed. Both cases throw ConstraintException.
            var wDbRole = this.Role(name);
            if (wDbRole != null || memberOf != null && memberOf.Any(m => m.RootDbRepository != this || m.IsDisposed))
            {
                throw new ConstraintException();
            }

            // Passwords are hashed only when the encrypted flag is set and the text is non-empty;
            // otherwise they are stored as given.
            if (encrypted && !string.IsNullOrEmpty(password))
            {
                password = DbRole.EncryptPassword(password);
            }


            // Attributes are written only when they differ from the defaults this method assumes:
            // the flags SUPERUSER through LOGIN are written only when true, except INHERIT and
            // ENCRYPTED, which are written only when false. The null branches are ignored by the
            // XElement constructor. The OID is taken here, before the veto check, so a cancelled
            // add still advances SystemOid.
            var xDbRole = new XElement("role", new XAttribute("OID", this.NextSystemOid())
                                            , new XAttribute("name", name)
                                            , superuser != false ? (new XAttribute("SUPERUSER", superuser)) : null
                                            , createDb != false ? (new XAttribute("CREATEDB", createDb)) : null
                                            , createRole != false ? (new XAttribute("CREATEROLE", createRole)) : null
                                            , createUser != false ? (new XAttribute("CREATEUSER", createUser)) : null
                                            , inherit != true ? (new XAttribute("INHERIT", inherit)) : null
                                            , replication != false ? (new XAttribute("REPLICATION", replication)) : null
                                            , login != false ? (new XAttribute("LOGIN", login)) : null
                                            , !string.IsNullOrEmpty(password) ? (new XAttribute("PASSWORD", password)) : null
                                            , encrypted != true ? (new XAttribute("ENCRYPTED", encrypted)) : null
                                            , connectionLimit >= 0 ? (new XAttribute("CONNECTION_LIMIT", connectionLimit)) : null
                                            , validUntil != null ? (new XAttribute("VALID_UNTIL", validUntil)) : null
                                            , comment != null ? (new XAttribute("COMMENT", comment)) : null
                                     );

            // Distinct collapses repeated roles, so passing the same parent twice produces one
            // "member_of" entry.
            if (memberOf != null)
            {
                foreach (var wMemberOid in memberOf.Select(m => m.Oid).Distinct())
                {
                    xDbRole.Add(new XElement("member_of", new XAttribute("OIDREF", wMemberOid)));
                }
            }


            // The role object is built on the still-detached element so that veto handlers get a
            // real DbRole to inspect.
            wDbRole = new DbRole(xDbRole, this);

            // On a veto the new role is disposed and its element is never added to the "roles"
            // section, so the XML stays as it was.
            if (this.DbRolesCollectionChanging != null)
            {
                CollectionChangingCancelEventArgs wEventArgs = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, new DbRole[] { wDbRole });
                this.DbRolesCollectionChanging(this, wEventArgs);
                if (wEventArgs.Cancel)
                {
                    wDbRole.Dispose();
                    return null;
                }
            }

            // The element is attached before the maps are updated. A duplicate OID or name in Add
            // would throw after the XML already contains the role.
            this.XDbRoles.Add(xDbRole);
            wDbRole.Removing += this.OnDbRoleRemoving;
            wDbRole.Removed += this.OnDbRoleRemoved;
            wDbRole.NameChanging += this.OnDbRoleNameChanging;
            wDbRole.NameChanged += this.OnDbRoleNameChanged;
            this._dicoOidToDbRole.Add(wDbRole.Oid, wDbRole);
            this._dicoNameToDbRole.Add(wDbRole.Name, wDbRole);

            if (this.DbRolesCollectionChanged != null)
            {
                this.DbRolesCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new DbRole[] { wDbRole }));
            }

            return wDbRole;
        }

        /// <summary>
        /// Returns null for an unknown OID rather than throwing.
        /// </summary>
        public DbRole Role(long oid)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            DbRole wDbRole;
            if (_dicoOidToDbRole.TryGetValue(oid, out wDbRole))
            {
                return wDbRole;
            }

            return null;
        }
        /// <summary>
        /// Returns null for an unknown name; a null name makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public DbRole Role(string name)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            DbRole wDbRole;
            if (_dicoNameToDbRole.TryGetValue(name, out wDbRole))
            {
                return wDbRole;
            }

            return null;
        }
        public IEnumerable<DbRole> Roles()
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }


            // The result is a lazy view over the live map. Adding, removing or renaming roles
            // while it is being enumerated makes the enumerator throw InvalidOperationException.
            return this._dicoOidToDbRole.Select((kvp) => { return kvp.Value; });
        }

        /// <summary>
        /// Only guards against use after Dispose; name conflicts are not checked here, so a rename
        /// to a taken name surfaces when the Changed handler calls Add.
        /// </summary>
        private void OnDbRoleNameChanging(object sender, PropertyChangingCancelEventArgs eventargs)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }
        }
        private void OnDbRoleNameChanged(object sender, PropertyChangedEventArgs eventargs)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }


            var wDbRole = (DbRole)sender;
            // The old name comes from the event args, because the role already carries its new
            // name at this point; removing by wDbRole.Name would remove nothing.
            _dicoNameToDbRole.Remove((string)eventargs.OldValue);
            _dicoNameToDbRole.Add(wDbRole.Name, wDbRole);
        }
        /// <summary>
        /// Turns a single role's removal request into a DbRolesCollectionChanging notice and copies
        /// the collection listener's veto back. When nobody listens, the role's own Cancel value is
        /// left untouched.
        /// </summary>
        private void OnDbRoleRemoving(object sender, PropertyChangingCancelEventArgs eventargs)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            if (this.DbRolesCollectionChanging != null)
            {
                var wDbRole = (DbRole)sender;
                CollectionChangingCancelEventArgs wEventArgs = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new DbRole[] { wDbRole });
                this.DbRolesCollectionChanging(this, wEventArgs);
                eventargs.Cancel = wEventArgs.Cancel;
            }
        }
        /// <summary>
        /// Runs after a role has gone: detaches all four handlers and drops the role from both maps
        /// by its current OID and name, then raises DbRolesCollectionChanged.
        /// </summary>
        private void OnDbRoleRemoved(object sender, PropertyChangedEventArgs eventargs)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            var wDbRole = (DbRole)sender;
            wDbRole.Removing -= this.OnDbRoleRemoving;
            wDbRole.Removed -= this.OnDbRoleRemoved;
            wDbRole.NameChanging -= this.OnDbRoleNameChanging;
            wDbRole.NameChanged -= this.OnDbRoleNameChanged;
            this._dicoOidToDbRole.Remove(wDbRole.Oid);
            this._dicoNameToDbRole.Remove(wDbRole.Name);

            if (this.DbRolesCollectionChanged != null)
            {
                this.DbRolesCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new DbRole[] { (DbRole)sender }));
            }
        }

        public event CollectionChangingCancelEventHandler DbTablespacesCollectionChanging;
        public event CollectionChangedEventHandler DbTablespacesCollectionChanged;
        /// <summary>
        /// An owner is required and must be a live role of this repository. The new tablespace
        /// always has a LOCATION attribute: the URI's AbsolutePath when given, or an empty string
        /// otherwise.
        /// </summary>
        public DbTablespace AddTablespace(string name, DbRole owner, UriInfo location = null, string comment = null)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            if (string.IsNullOrEmpty(name) || owner == null)
            {
                throw new ArgumentNullException();
            }

            // Duplicate tablespace names throw ConstraintException before any OID is used.
            var wDbTablespace = this.Tablespace(name);
            if (wDbTablespace != null || owner != null && (owner.IsDisposed || owner.RootDbRepository != this))
            {
                throw new ConstraintException();
            }

            var xDbTablespace = new XElement("tablespace", new XAttribute("OID", this.NextSystemOid())
                                                         , new XAttribute("name", name)
                                                         , new XAttribute("OWNER", owner.Oid)
                                                         , location != null ? new XAttribute("LOCATION", location.Uri.AbsolutePath) : new XAttribute("LOCATION", string.Empty)
                                                         , comment != null ? (new XAttribute("COMMENT", comment)) : null);

            // The flow matches AddRole: the object is built detached, may be vetoed and disposed,
            // and is registered only after a successful veto check.
            wDbTablespace = new DbTablespace(xDbTablespace, this);

            if (this.DbTablespacesCollectionChanging != null)
            {
                CollectionChangingCancelEventArgs wEventArgs = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, new DbTablespace[] { wDbTablespace });
                this.DbTablespacesCollectionChanging(this, wEventArgs);
                if (wEventArgs.Cancel)
                {
                    wDbTablespace.Dispose();
                    return null;
                }
            }

            this.XDbTablespaces.Add(xDbTablespace);
            wDbTablespace.Removing += this.OnDbTablespaceRemoving;
            wDbTablespace.Removed += this.OnDbTablespaceRemoved;
            wDbTablespace.NameChanging += this.OnDbTablespaceNameChanging;
            wDbTablespace.NameChanged += this.OnDbTablespaceNameChanged;
            _dicoOidToDbTablespace.Add(wDbTablespace.Oid, wDbTablespace);
            _dicoNameToDbTablespace.Add(wDbTablespace.Name, wDbTablespace);

            if (this.DbTablespacesCollectionChanged != null)
            {
                this.DbTablespacesCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new DbTablespace[] { wDbTablespace }));
            }

            return wDbTablespace;
        }

        /// <summary>
        /// Returns null for an unknown OID.
        /// </summary>
        public DbTablespace Tablespace(long oid)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            DbTablespace wDbTablespace;
            if (_dicoOidToDbTablespace.TryGetValue(oid, out wDbTablespace))
            {
                return wDbTablespace;
            }

            return null;
        }

        /// <summary>
        /// Returns null for an unknown name; a null name throws from TryGetValue.
        /// </summary>
        public DbTablespace Tablespace(string name)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            DbTablespace wDbTablespace;
            if (this._dicoNameToDbTablespace.TryGetValue(name, out wDbTablespace))
            {
                return wDbTablespace;
            }

            return null;
        }

        /// <summary>
        /// A lazy view over the live OID map, with the same rule as Roles about changing the
        /// collection while enumerating.
        /// </summary>
        public IEnumerable<DbTablespace> Tablespaces()
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            return this._dicoOidToDbTablespace.Select((kvp) => { return kvp.Value; });
        }

        /// <summary>
        /// Only guards against use after Dispose; the rename is applied to the name map in the
        /// Changed handler.
        /// </summary>
        private void OnDbTablespaceNameChanging(object sender, PropertyChangingCancelEventArgs eventargs)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }
        }
        /// <summary>
        /// Re-keys the name map from the old name in the event args to the tablespace's new name;
        /// Add throws if the new name is already registered.
        /// </summary>
        private void OnDbTablespaceNameChanged(object sender, PropertyChangedEventArgs eventargs)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            var wDbTablespace = (DbTablespace)sender;
            _dicoNameToDbTablespace.Remove((string)eventargs.OldValue);
            _dicoNameToDbTablespace.Add(wDbTablespace.Name, wDbTablespace);
        }
        /// <summary>
        /// Forwards the removal as a DbTablespacesCollectionChanging notice and copies its Cancel
        /// value back to the tablespace.
        /// </summary>
        private void OnDbTablespaceRemoving(object sender, PropertyChangingCancelEventArgs eventargs)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            if (this.DbTablespacesCollectionChanging != null)
            {
                var wDbTablespace = (DbTablespace)sender;
                CollectionChangingCancelEventArgs wEventArgs = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new DbTablespace[] { wDbTablespace });
                this.DbTablespacesCollectionChanging(this, wEventArgs);
                eventargs.Cancel = wEventArgs.Cancel;
            }
        }
        /// <summary>
        /// Unhooks the tablespace and removes it from both maps before raising
        /// DbTablespacesCollectionChanged.
        /// </summary>
        private void OnDbTablespaceRemoved(object sender, PropertyChangedEventArgs eventargs)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            var wDbTablespace = (DbTablespace)sender;
            wDbTablespace.Removing -= this.OnDbTablespaceRemoving;
            wDbTablespace.Removed -= this.OnDbTablespaceRemoved;
            wDbTablespace.NameChanging -= this.OnDbTablespaceNameChanging;
            wDbTablespace.NameChanged -= this.OnDbTablespaceNameChanged;
            this._dicoOidToDbTablespace.Remove(wDbTablespace.Oid);
            this._dicoNameToDbTablespace.Remove(wDbTablespace.Name);

            if (this.DbTablespacesCollectionChanged != null)
            {
                this.DbTablespacesCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new DbTablespace[] { (DbTablespace)sender }));
            }
        }

        public event CollectionChangingCancelEventHandler DbDatabasesCollectionChanging;
        public event CollectionChangedEventHandler DbDatabasesCollectionChanged;
        /// <summary>
        /// Owner and tablespace are required. An optional default tablespace must also belong to
        /// this repository. The main tablespace is stored as TABLESPACE and the default one as
        /// DefaultTablespace.
        /// </summary>
        public DbDatabase AddDatabase(string name, DbRole owner, DbTablespace tablespace, int connectionLimit = -1, string comment = null, DbTablespace defaultTablespace = null)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            if (string.IsNullOrEmpty(name) || owner == null || tablespace == null)
            {
                throw new ArgumentNullException();
            }

            // Every referenced object must come from this repository. Owner and default tablespace
            // must also be live, or ConstraintException is thrown.
            if (owner.IsDisposed || owner.RootDbRepository != this || tablespace.RootDbRepository != this || defaultTablespace != null && (defaultTablespace.IsDisposed || defaultTablespace.RootDbRepository != this))
            {
                throw new ConstraintException();
            }


            // Every negative limit becomes -1, and -1 then leaves CONNECTION_LIMIT out of the
            // element. For example, -5 gives -1 and no attribute, while 0 is stored as "0".
            if (connectionLimit < 0)
            {
                connectionLimit = -1;
            }

            var xDbDatabase = new XElement("database", new XAttribute("OID", this.NextSystemOid())
                                                     , new XAttribute("name", name)
                                                     , new XAttribute("OWNER", owner.Oid)
                                                     , new XAttribute("TABLESPACE", tablespace.Oid)
                                                     , connectionLimit >= 0 ? new XAttribute("CONNECTION_LIMIT", connectionLimit) : null
                                                     , defaultTablespace != null ? new XAttribute("DefaultTablespace", defaultTablespace.Oid) : null
                                                     , comment != null ? new XAttribute("COMMENT", comment) : null);

            // As in the other add methods, the database is built detached so the Changing handlers
            // can veto it before anything is attached.
            var wDbDatabase = new DbDatabase(xDbDatabase, this);

            if (this.DbDatabasesCollectionChanging != null)
            {
                CollectionChangingCancelEventArgs wEventArgs = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, new DbDatabase[] { wDbDatabase });
                this.DbDatabasesCollectionChanging(this, wEventArgs);
                if (wEventArgs.Cancel)
                {
                    wDbDatabase.Dispose();
                    return null;
                }
            }

            this.XDbDatabases.Add(xDbDatabase);
            wDbDatabase.Removing += this.OnDbDatabaseRemoving;
            wDbDatabase.Removed += this.OnDbDatabaseRemoved;
            wDbDatabase.NameChanging += this.OnDbDatabaseNameChanging;
            wDbDatabase.NameChanged += this.OnDbDatabaseNameChanged;
            this._dicoOidToDbDatabase.Add(wDbDatabase.Oid, wDbDatabase);
            this._dicoNameToDbDatabase.Add(wDbDatabase.Name, wDbDatabase);

            if (this.DbDatabasesCollectionChanged != null)
            {
                this.DbDatabasesCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new DbDatabase[] { wDbDatabase }));
            }

            return wDbDatabase;
        }
        /// <summary>
        /// Returns null for an unknown OID; nested objects are found through DbObject instead.
        /// </summary>
        public DbDatabase Database(long oid)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            DbDatabase wDbDatabase;
            if (this._dicoOidToDbDatabase.TryGetValue(oid, out wDbDatabase))
            {
                return wDbDatabase;
            }

            return null;
        }
        /// <summary>
        /// Returns null for an unknown name; a null name throws from TryGetValue.
        /// </summary>
        public DbDatabase Database(string name)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            DbDatabase wDbDatabase;
            if (this._dicoNameToDbDatabase.TryGetValue(name, out wDbDatabase))
            {
                return wDbDatabase;
            }

            return null;
        }

        /// <summary>
        /// A lazy view over the live OID map; DbObject also walks it when searching nested objects.
        /// </summary>
        public IEnumerable<DbDatabase> Databases()
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            return this._dicoOidToDbDatabase.Select((kvp) => { return kvp.Value; });
        }

        /// <summary>
        /// Public, unlike the role and tablespace versions, but likewise only guards against use
        /// after Dispose.
        /// </summary>
        public void OnDbDatabaseNameChanging(object sender, PropertyChangingCancelEventArgs eventargs)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }
        }


        /// <summary>
        /// Moves the name map entry from the old name in the event args to the database's current
        /// name.
        /// </summary>
        public void OnDbDatabaseNameChanged(object sender, PropertyChangedEventArgs eventargs)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            var wDbDatabase = (DbDatabase)sender;
            _dicoNameToDbDatabase.Remove((string)eventargs.OldValue);
            _dicoNameToDbDatabase.Add(wDbDatabase.Name, wDbDatabase);
        }

        /// <summary>
        /// Passes the removal request on to DbDatabasesCollectionChanging subscribers and returns
        /// their veto through the database's own args.
        /// </summary>
        public void OnDbDatabaseRemoving(object sender, PropertyChangingCancelEventArgs eventargs)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            if (this.DbDatabasesCollectionChanging != null)
            {
                var wDbDatabase = (DbDatabase)sender;
                CollectionChangingCancelEventArgs wEventArgs = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new DbDatabase[] { wDbDatabase });
                this.DbDatabasesCollectionChanging(this, wEventArgs);
                eventargs.Cancel = wEventArgs.Cancel;
            }
        }

        /// <summary>
        /// Unsubscribes from the removed database and drops it from both maps before announcing the
        /// removal.
        /// </summary>
        public void OnDbDatabaseRemoved(object sender, PropertyChangedEventArgs eventargs)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            var wDbDatabase = (DbDatabase)sender;
            wDbDatabase.Removing -= this.OnDbDatabaseRemoving;
            wDbDatabase.Removed -= this.OnDbDatabaseRemoved;
            wDbDatabase.NameChanging -= this.OnDbDatabaseNameChanging;
            wDbDatabase.NameChanged -= this.OnDbDatabaseNameChanged;
            this._dicoOidToDbDatabase.Remove(wDbDatabase.Oid);
            this._dicoNameToDbDatabase.Remove(wDbDatabase.Name);
            
            if (this.DbDatabasesCollectionChanged != null)
            {
                this.DbDatabasesCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new DbDatabase[] { (DbDatabase)sender }));
            }
        }

        /// <summary>
        /// Registers a simple type in DataTypeSet. Returns false, without touching the XML, when
        /// AddSimpleType returns null. Otherwise the element is stored in the "datatypes" section
        /// so the type is reloaded with the repository.
        /// </summary>
        public bool AddXmlDataType(XElement xDataType)
        {
            if (this.IsDisposed)
            {
                throw new ApplicationException("Object Disposed");
            }

            if (xDataType == null)
            {
                throw new ArgumentNullException();
            }

            if (this.DataTypeSet.AddSimpleType(xDataType) == null)
                return false;

            // The element is added to the section only after the set accepted it, so the XML never
            // holds a type the set refused.
            this.XDbDataTypes.Add(xDataType);

            return true;
        }
    }
}
