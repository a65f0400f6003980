/*
 * Wraps one role element of an XML-backed role store as a typed object and keeps the element and
 * the object in step. The constructor reads each attribute, writes defaults back for missing flags
 * and clamps bad values. If the repository has not finished loading, it waits for RepositoryLoaded
 * before resolving the role's member_of references to other DbRole objects. Every Set method
 * follows the same sequence: check for disposal, skip if the value is unchanged, raise a
 * cancellable Changing event, update the property and the attribute, then raise Changed. Removing
 * a role, or disposing its repository, disposes the role, and roles that reference it drop their
 * member_of entries through the Removing and Removed events they subscribed to.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using SharedLibrary.Tool;

namespace DbEmbedded
{
  public class DbRole : IDbObject, System.IDisposable
  {
    /// <summary>
    /// Resolved roles that this role is a member of, kept in step with the element's member_of
    /// children; it stays empty until the repository has loaded and is set to null by Dispose.
    /// </summary>
    private List<DbRole> _memberOf;

    /// <summary>
    /// Backing element: the constructor reads from it and every setter writes its new value
    /// straight back into it.
    /// </summary>
    public XElement XDbRole { get; private set; }
    public DbRepository RootDbRepository { get; private set; }

    public long Oid        { get; private set; }
    public string Name     { get; private set; }
    public bool SuperUser  { get; private set; }
    public bool CreateDb   { get; private set; }
    public bool CreateRole { get; private set; }
    public bool CreateUser { get; private set; }
    public bool Inherit    { get; private set; }
    public bool Replication { get; private set; }
    public bool Login      { get; private set; }
    public string Password { get; private set; }
    public bool Encrypted  { get; private set; }
    public int ConnectionLimit { get; private set; }
    public DateTime? ValidUntil { get; private set; }
    public string Comment  { get; private set; }

    public DbRole(XElement xDbRole, DbRepository dbRepository) 
    {
      if (xDbRole == null || dbRepository == null)
      {
        // The object is dropped before construction completes, so without this its finalizer would
        // later run Dispose on an instance whose repository and element were never set.
        GC.SuppressFinalize(this);
        throw new ArgumentNullException();
      }
      RootDbRepository = dbRepository;
      RootDbRepository.OnDisposed += OnRootDbRepositoryDisposed;
      XDbRole = xDbRole;
      // Attaches this wrapper to its element so that code holding only the XElement can get it
      // back with Annotation<DbRole>(); Dispose removes it again.
      XDbRole.AddAnnotation(this);

      // The explicit cast to long throws if the OID attribute is missing, so every role must carry
      // one.
      Oid = (long)XDbRole.Attribute("OID");
      Name = (string) XDbRole.Attribute("name");
      if (string.IsNullOrEmpty(Name))
      {
        throw new ConstraintException();
      }
      XAttribute a;
      // A missing flag takes its default and is written back, so after construction the element
      // always carries every flag; only INHERIT and ENCRYPTED default to true.
      a = XDbRole.Attribute("SUPERUSER");
      if (a == null)
      {
        SuperUser = false;
        XDbRole.SetAttributeValue("SUPERUSER", SuperUser);
      }
      else
      {
        SuperUser = (bool) a;
      }
      a = XDbRole.Attribute("CREATEDB");
      if (a == null)
      {
        CreateDb = false;
        XDbRole.SetAttributeValue("CREATEDB", CreateDb);
      }
      else
      {
        CreateDb = (bool) a;
      }
      a = XDbRole.Attribute("CREATEROLE");
      if (a == null)
      {
        CreateRole = false;
        XDbRole.SetAttributeValue("CREATEROLE", CreateRole);
      }
      else
      {
        CreateRole = (bool)a;
      }
      a = XDbRole.Attribute("CREATEUSER");
      if (a == null)
      {
        CreateUser = false;
        XDbRole.SetAttributeValue("CREATEUSER", CreateUser);
      }
      else
      {
        CreateUser = (bool)a;
      }
      a = XDbRole.Attribute("INHERIT");
      if (a == null)
      {
        Inherit = true;
        XDbRole.SetAttributeValue("INHERIT", Inherit);
      }
      else
      {
        Inherit = (bool)a;
      }
      a = XDbRole.Attribute("REPLICATION");
      if (a == null)
      {
        Replication = false;
        XDbRole.SetAttributeValue("REPLICATION", Replication);
      }
      else
      {
        Replication = (bool)a;
      }
      a = XDbRole.Attribute("LOGIN");
      if (a == null)
      {
        Login = false;
        XDbRole.SetAttributeValue("LOGIN", Login);
      }
      else
      {
        Login = (bool)a;
      }
      // An empty PASSWORD is normalised to null, and setting a null value removes the attribute
      // from the element entirely.
      Password = (string) XDbRole.Attribute("PASSWORD");
      if (Password == string.Empty)
      {
        Password = null;
        XDbRole.SetAttributeValue("PASSWORD", Password);
      }
      a = XDbRole.Attribute("ENCRYPTED");
      if (a == null)
      {
        Encrypted = true;
        XDbRole.SetAttributeValue("ENCRYPTED", Encrypted);
      }
      else
      {
        Encrypted = (bool)a;
      }
      a = XDbRole.Attribute("CONNECTION_LIMIT");
      if (a == null)
      {
        ConnectionLimit = -1;
        XDbRole.SetAttributeValue("CONNECTION_LIMIT", ConnectionLimit);
      }
      else
      {
        // Values below -1 are clamped and written back, for example -7 becomes -1. A value of 0 is
        // kept as it is.
        ConnectionLimit = (int) a;
        if (ConnectionLimit < -1 )
        {
          ConnectionLimit = -1;
          XDbRole.SetAttributeValue("CONNECTION_LIMIT", ConnectionLimit);
        }
      }
      // Nullable casts give null when the attribute is absent, so no default is written for
      // VALID_UNTIL or COMMENT.
      ValidUntil = (DateTime?) XDbRole.Attribute("VALID_UNTIL");
      Comment = (string) XDbRole.Attribute("COMMENT");

      _memberOf = new List<DbRole>();

      // member_of references can name roles that the repository has not created yet, so resolution
      // waits until loading finishes. If loading is already complete, references are resolved at
      // once.
      if (!RootDbRepository.IsRepositoryLoaded)
      {
        RootDbRepository.RepositoryLoaded += OnRepositoryLoaded;
      }
      else
      {
        SetMemberRemovingEvent();
      }
    }

    /// <summary>
    /// Unsubscribes first so that the handler runs only once, then resolves member_of references
    /// now that every role can be looked up.
    /// </summary>
    private void OnRepositoryLoaded(object sender, EventArgs eventArgs)
    {
      RootDbRepository.RepositoryLoaded -= OnRepositoryLoaded;
      SetMemberRemovingEvent();
    }
    private void SetMemberRemovingEvent()
    {
      if (IsDisposed)
      {
        throw new ApplicationException("Object Disposed");
      }

      // Iterates over a snapshot because elements are removed inside the loop. References to
      // itself, and OIDs for which Role returns null, are deleted from the XML. Each remaining
      // role is tracked, and its Removing and Removed events are subscribed so this role can veto
      // or follow its removal.
      foreach (var xMemberOf in XDbRole.Elements("member_of").ToList())
      {
        XAttribute aMemberOf = xMemberOf.Attribute("OIDREF");
        var memberOfOid = (long) aMemberOf;
        DbRole dbMemberOf = RootDbRepository.Role(memberOfOid);
        if (memberOfOid == Oid || dbMemberOf == null)
        {
          xMemberOf.Remove();
          continue;
        }
        _memberOf.Add(dbMemberOf);
        dbMemberOf.Removing +=  OnMemberOfRemovingFromRepository;
        dbMemberOf.Removed  +=  OnMemberOfRemovedFromRepository;
      }
    }

    /// <summary>
    /// Dispose never calls GC.SuppressFinalize, so this finalizer still runs after an explicit
    /// Dispose; the IsDisposed guard makes that second call return immediately.
    /// </summary>
    ~DbRole()
    {
      Dispose();
    }
    #region implements IDisposable
    public bool IsDisposed { get; private set; }

    public event EventHandler OnDisposing;
    public event EventHandler OnDisposed;

    /// <summary>
    /// Raises OnDisposing while the object is still intact. It then detaches from the repository
    /// and from every tracked role, removes its annotation, clears its references and raises
    /// OnDisposed last. RepositoryLoaded is also unsubscribed, for the case where the role is
    /// disposed before loading ever finished.
    /// </summary>
    public void Dispose()
    {
      if (IsDisposed )
      {
        return;
      }
      if (OnDisposing != null)
      {
        OnDisposing(this, new EventArgs());
      }

      RootDbRepository.OnDisposed -= OnRootDbRepositoryDisposed;
      RootDbRepository.RepositoryLoaded -= OnRepositoryLoaded;

      if (_memberOf != null)
      {
        foreach (var dbMemberOf in _memberOf)
        {
          dbMemberOf.Removing  -=  OnMemberOfRemovingFromRepository;
          dbMemberOf.Removed  -=  OnMemberOfRemovedFromRepository;
        }
        _memberOf.Clear();
      }
      XDbRole.RemoveAnnotations<DbRole>();
      XDbRole = null;
      RootDbRepository = null;
      _memberOf = null;
      IsDisposed = true;

      if (OnDisposed != null)
      {
        OnDisposed(this, new EventArgs());
      }
    }
    /// <summary>
    /// Disposal of the repository cascades, so every role belonging to it is disposed along with
    /// it.
    /// </summary>
    private void OnRootDbRepositoryDisposed(object sender, PropertyChangedEventArgs eventargs)
    {
      Dispose();
    }
    #endregion
    #region implements IDbObject
    public event PropertyChangingCancelEventHandler Removing;
    public event PropertyChangedEventHandler Removed;

    /// <summary>
    /// Returns false if any Removing handler cancels. Roles that list this one as member_of are
    /// among those handlers, through OnMemberOfRemovingFromRepository. Otherwise the element is
    /// detached from the XML and Removed is raised, so those roles drop their references, and then
    /// the object disposes itself; any later call on it throws.
    /// </summary>
    public bool Remove()
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (Removing != null)
      {
        var cancelargs = new PropertyChangingCancelEventArgs(null);
        Removing(this, cancelargs);
        if (cancelargs.Cancel)
        {
          return false;
        }
      }
      XDbRole.Remove();
      if (Removed != null)
      {
        Removed(this, new PropertyChangedEventArgs(this));
      }
      Dispose();
      return true;
    }
    #endregion
    #region implements IDbRole

    public event PropertyChangingCancelEventHandler NameChanging;
    public event PropertyChangedEventHandler NameChanged;
    
    /// <summary>
    /// Template for every setter below. Null or empty names throw. An unchanged value returns true
    /// without raising events. The Changing event carries the new value and can cancel the change.
    /// The Changed event carries the old value, captured before assignment.
    /// </summary>
    public bool SetName(string name)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentException();
      }
      if (name != Name)
      {
        if (NameChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(name);
          NameChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(Name);
        Name = name;
        XDbRole.SetAttributeValue("name", Name);
        if (NameChanged != null)
        {
          NameChanged(this, args);
        }
      }
      return true;
    }

    public event PropertyChangingCancelEventHandler SuperUserChanging;
    public event PropertyChangedEventHandler SuperUserChanged;

    /// <summary>
    /// Same sequence as SetName; the Changed event carries the previous flag value.
    /// </summary>
    public bool SetSuperUser(bool superUser)
    {
      if (IsDisposed)
      {
        throw new ApplicationException("Object Disposed");
      }
      if (superUser != SuperUser)
      {
        if (SuperUserChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(superUser);
          SuperUserChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(SuperUser);
        SuperUser = superUser;
        XDbRole.SetAttributeValue("SUPERUSER", SuperUser);
        if (SuperUserChanged != null)
        {
          SuperUserChanged(this, args);
        }
      }
      return true;
    }

    public event PropertyChangingCancelEventHandler CreateDbChanging;
    public event PropertyChangedEventHandler CreateDbChanged;

    /// <summary>
    /// Same sequence as SetName for the CREATEDB flag.
    /// </summary>
    public bool SetCreateDb(bool createDb)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (createDb != CreateDb)
      {
        if (CreateDbChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(createDb);
          CreateDbChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(CreateDb);
        CreateDb = createDb;
        XDbRole.SetAttributeValue("CREATEDB", CreateDb);
        if (CreateDbChanged != null)
        {
          CreateDbChanged(this, args);
        }
      }
      return true;
    }

    public event PropertyChangingCancelEventHandler CreateRoleChanging;
    public event PropertyChangedEventHandler CreateRoleChanged;

    /// <summary>
    /// Same sequence as SetName for the CREATEROLE flag.
    /// </summary>
    public bool SetCreateRole(bool createRole)
    {
      if (IsDisposed)
      {
        throw new ApplicationException("Object Disposed");
      }
      if (createRole != CreateRole)
      {
        if (CreateRoleChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(createRole);
          CreateRoleChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(CreateRole);
        CreateRole = createRole;
        XDbRole.SetAttributeValue("CREATEROLE", CreateRole);
        if (CreateRoleChanged != null)
        {
          CreateRoleChanged(this, args);
        }
      }
      return true;
    }
    public event PropertyChangingCancelEventHandler CreateUserChanging;
    public event PropertyChangedEventHandler CreateUserChanged;

    /// <summary>
    /// Same sequence as SetName for the CREATEUSER flag.
    /// </summary>
    public bool SetCreateUser(bool createUser)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (createUser != CreateUser)
      {
        if (CreateUserChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(createUser);
          CreateUserChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(CreateUser);
        CreateUser = createUser;
        XDbRole.SetAttributeValue("CREATEUSER", CreateUser);
        if (CreateUserChanged != null)
        {
          CreateUserChanged(this, args);
        }
      }
      return true;
    }
    public event PropertyChangingCancelEventHandler InheritChanging;
    public event PropertyChangedEventHandler InheritChanged;

    /// <summary>
    /// Same sequence as SetName for the INHERIT flag, which defaults to true.
    /// </summary>
    public bool SetInherit(bool inherit)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (inherit != Inherit)
      {
        if (InheritChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(inherit);
          InheritChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(Inherit);
        Inherit = inherit;
        XDbRole.SetAttributeValue("INHERIT", Inherit);
        if (InheritChanged != null)
        {
          InheritChanged(this, args);
        }
      }
      return true;
    }

    public event PropertyChangingCancelEventHandler ReplicationChanging;
    public event PropertyChangedEventHandler ReplicationChanged;

    /// <summary>
    /// Same sequence as SetName for the REPLICATION flag.
    /// </summary>
    public bool SetReplication(bool replication)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (replication != Replication)
      {
        if (ReplicationChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(replication);
          ReplicationChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(Replication);
        Replication = replication;
        XDbRole.SetAttributeValue("REPLICATION", Replication);
        if (ReplicationChanged != null)
        {
          ReplicationChanged(this, args);
        }
      }
      return true;
    }

    public event PropertyChangingCancelEventHandler LoginChanging;
    public event PropertyChangedEventHandler LoginChanged;

    /// <summary>
    /// Same sequence as SetName for the LOGIN flag.
    /// </summary>
    public bool SetLogin(bool login)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (login != Login)
      {
        if (LoginChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(login);
          LoginChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(Login);
        Login = login;
        XDbRole.SetAttributeValue("LOGIN", Login);
        if (LoginChanged != null)
        {
          LoginChanged(this, args);
        }
      }
      return true;
    }
    public event PropertyChangingCancelEventHandler PasswordChanging;
    public event PropertyChangedEventHandler PasswordChanged;

    /// <summary>
    /// Null or empty clears the password and removes the PASSWORD attribute. When Encrypted is
    /// true, the hash is computed before the comparison, so Changing handlers see the hash and
    /// never the plaintext. The salt is random, so setting the same plaintext again yields a
    /// different stored value and raises the events again.
    /// </summary>
    public bool SetPassword(string password)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (string.IsNullOrEmpty(password))
      {
        password = null;
      }
      else if (Encrypted)
      {
        password = EncryptPassword(password);
      }
      if (password != Password)
      {
        if (PasswordChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(password);
          PasswordChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(Password);
        Password = password;
        XDbRole.SetAttributeValue("PASSWORD", Password);
        if (PasswordChanged != null)
        {
          PasswordChanged(this, args);
        }
      }
      return true;
    }

    public event PropertyChangingCancelEventHandler EncryptedChanging;
    public event PropertyChangedEventHandler EncryptedChanged;

    /// <summary>
    /// The requested flag is compared with the current one first, so asking for the value already
    /// set returns true without any other check.
    /// </summary>
    public bool SetEncrypted(bool encrypted)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (encrypted != Encrypted)
      {
        // Switching encryption off is refused while any password is stored, because the stored
        // value cannot be turned back into plaintext.
        if (!encrypted && Password != null)
        {
          return false;
        }
        if (EncryptedChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(encrypted);
          EncryptedChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(Encrypted);
        Encrypted = encrypted;
        XDbRole.SetAttributeValue("ENCRYPTED", Encrypted);
        // Switching encryption on hashes the currently stored value as if it were plaintext, so
        // the stored password never stays unhashed while Encrypted is true.
        if (Encrypted && Password != null)
        {
          Password = EncryptPassword(Password);
          XDbRole.SetAttributeValue("PASSWORD", Password);
        }
        if (EncryptedChanged != null)
        {
          EncryptedChanged(this, args);
        }
      }
      return true;
    }
    /// <summary>
    /// Uses PBKDF2 with SHA-256, a 16-byte random salt and 10,000 iterations to produce a 32-byte
    /// key. Salt and key together make 48 bytes, rendered as 96 lowercase hex characters with the
    /// salt first; for example, a byte 0x0a becomes "0a".
    /// </summary>
    public static string EncryptPassword(string password)
    {
      // Hash the password with a random salt and store salt and hash as one hex string.
      byte[] encrpyPassword;
      using (var deriveBytes = new Rfc2898DeriveBytes(password, 16, 10000, HashAlgorithmName.SHA256))
      {
        encrpyPassword = deriveBytes.Salt.Concat(deriveBytes.GetBytes(32)).ToArray();
      }
      var stringbuilder = new StringBuilder();
      for (int i = 0; i < encrpyPassword.Length; i++)
      {
        stringbuilder.Append(encrpyPassword[i].ToString("x2"));
      }
      return stringbuilder.ToString();
    }

    public event PropertyChangingCancelEventHandler ConnectionLimitChanging;
    public event PropertyChangedEventHandler ConnectionLimitChanged;

    /// <summary>
    /// Any negative input becomes -1, for example -5 becomes -1, so the stored value is always -1
    /// or higher. A value of 0 is kept. The comparison uses the clamped value, so -5 when the limit
    /// is already -1 returns true without raising events.
    /// </summary>
    public bool SetConnectionLimit(int connectionLimit)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (connectionLimit < 0 )
      {
        connectionLimit = -1;
      }
      if (connectionLimit != ConnectionLimit)
      {
        if (ConnectionLimitChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(connectionLimit);
          ConnectionLimitChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(ConnectionLimit);
        ConnectionLimit = connectionLimit;
        XDbRole.SetAttributeValue("CONNECTION_LIMIT", ConnectionLimit);
        if (ConnectionLimitChanged != null)
        {
          ConnectionLimitChanged(this, args);
        }
      }
      return true;
    }
    public event PropertyChangingCancelEventHandler ValidUntilChanging;
    public event PropertyChangedEventHandler ValidUntilChanged;

    /// <summary>
    /// Setting null removes the VALID_UNTIL attribute from the element; otherwise the same sequence
    /// as SetName applies.
    /// </summary>
    public bool SetValidUntil(DateTime? validUntil)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (validUntil != ValidUntil)
      {
        if (ValidUntilChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(validUntil);
          ValidUntilChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(ValidUntil);
        ValidUntil = validUntil;
        XDbRole.SetAttributeValue("VALID_UNTIL", ValidUntil);
        if (ValidUntilChanged != null)
        {
          ValidUntilChanged(this, args);
        }
      }
      return true;
    }
    public event PropertyChangingCancelEventHandler CommentChanging;
    public event PropertyChangedEventHandler CommentChanged;

    /// <summary>
    /// A null or empty comment is accepted as given. Null removes the COMMENT attribute, while an
    /// empty string is stored as an empty attribute.
    /// </summary>
    public bool SetComment(string comment)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (comment != Comment)
      {
        if (CommentChanging != null)
        {
          var cancelargs = new PropertyChangingCancelEventArgs(comment);
          CommentChanging(this, cancelargs);
          if (cancelargs.Cancel)
          {
            return false;
          }
        }
        PropertyChangedEventArgs args = new PropertyChangedEventArgs(Comment);
        Comment = comment;
        XDbRole.SetAttributeValue("COMMENT", Comment);
        if (CommentChanged != null)
        {
          CommentChanged(this, args);
        }
      }
      return true;
    }
    public event CollectionChangingCancelEventHandler MemberOfChanging;
    public event CollectionChangedEventHandler MemberOfChanged;

    /// <summary>
    /// Hooked to the Removing event of each tracked role, so this role's MemberOfChanging
    /// subscribers can veto that role's removal. With no subscribers the removal is allowed. The |=
    /// keeps a cancel already set by an earlier handler on the same event.
    /// </summary>
    public void OnMemberOfRemovingFromRepository(object sender, PropertyChangingCancelEventArgs args)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (MemberOfChanging == null)
      {
        return;
      }
      var cancelargs = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new []{(DbRole) sender});
      MemberOfChanging(this, cancelargs);
      args.Cancel |= cancelargs.Cancel;
    }
    /// <summary>
    /// Runs after a tracked role has left the repository. It unsubscribes from that role, drops it
    /// from the list and deletes the first member_of element whose OIDREF text equals that role's
    /// OID. This change is reported only through MemberOfChanged, because the veto was already
    /// offered during Removing.
    /// </summary>
    public void OnMemberOfRemovedFromRepository(object sender, PropertyChangedEventArgs args)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      var dbMemberOf = (DbRole) sender;
      dbMemberOf.Removing  -=  OnMemberOfRemovingFromRepository;
      dbMemberOf.Removed  -=  OnMemberOfRemovedFromRepository;
      _memberOf.Remove(dbMemberOf);
      string sOid = dbMemberOf.Oid.ToString();
      var xMatchingMemberOf =
        from xMemberOf in XDbRole.Elements("member_of")
        where xMemberOf.Attribute("OIDREF").Value == sOid
        select xMemberOf;
      xMatchingMemberOf.First().Remove();
      if (MemberOfChanged != null)
      {
        MemberOfChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[]{dbMemberOf}));
      }
    }

    /// <summary>
    /// A null role throws, and so does a role from another repository. Adding itself or a role
    /// already tracked returns false without events. Otherwise it appends a member_of element, for
    /// example OIDREF="7" for a role whose Oid is 7, tracks the role and subscribes to its removal
    /// events.
    /// </summary>
    public bool AddMemberOf(DbRole dbRole)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (dbRole == null)
      {
        throw new ArgumentNullException();
      }
      if (dbRole.RootDbRepository != RootDbRepository)
      {
        throw new ArgumentException();
      }
      if (dbRole.Oid == Oid || _memberOf.Contains(dbRole))
      {
        return false;
      }
      if (MemberOfChanging != null)
      {
        var cancelargs = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, new[] {dbRole});
        MemberOfChanging(this, cancelargs);
        if (cancelargs.Cancel)
        {
          return false;
        }
      }
      XDbRole.Add(new XElement("member_of", new XAttribute("OIDREF", dbRole.Oid)));
      _memberOf.Add(dbRole);
      dbRole.Removing += OnMemberOfRemovingFromRepository;
      dbRole.Removed += OnMemberOfRemovedFromRepository;
      if (MemberOfChanged != null)
      {
        MemberOfChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new[] { dbRole }));
      }
      return true;
    }
    /// <summary>
    /// Mirrors AddMemberOf with the same exceptions. It returns false for itself or for a role it
    /// is not tracking. Otherwise, after a possible veto through MemberOfChanging, it deletes the
    /// matching member_of element, stops tracking the role and unsubscribes from it.
    /// </summary>
    public bool RemoveMemberOf(DbRole dbRole)
    {
      if (IsDisposed )
      {
        throw new ApplicationException("Object Disposed");
      }
      if (dbRole == null)
      {
        throw new ArgumentNullException();
      }
      if (dbRole.RootDbRepository != RootDbRepository)
      {
        throw new ArgumentException();
      }
      if (dbRole.Oid == Oid || !_memberOf.Contains(dbRole))
      {
        return false;
      }
      if (MemberOfChanging != null)
      {
        var cancelargs = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new[] { dbRole });
        MemberOfChanging(this, cancelargs);
        if (cancelargs.Cancel)
        {
          return false;
        }
      }
      // OIDREF is matched as text, so the element is found by comparing the attribute's string
      // with the OID's decimal digits.
      string sOid = dbRole.Oid.ToString();
      var xMatchingMemberOf =
        from xMemberOf in XDbRole.Elements("member_of")
        where xMemberOf.Attribute("OIDREF").Value == sOid
        select xMemberOf;
      xMatchingMemberOf.First().Remove();
      _memberOf.Remove(dbRole);
      dbRole.Removing -= OnMemberOfRemovingFromRepository;
      dbRole.Removed -= OnMemberOfRemovedFromRepository;
      if (MemberOfChanged != null)
      {
        MemberOfChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { dbRole }));
      }
      return true;
    }
    #endregion
  }
}
