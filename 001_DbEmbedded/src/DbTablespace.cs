using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using SharedLibrary.IO;
using SharedLibrary.Tool;

namespace DbEmbedded
{
  /// <summary>
  /// Объектная обболчка для записи о пространстве данных
  /// </summary>
  public class DbTablespace : IDbObject, System.IDisposable
  {
    /// <summary>
    /// Запись в каталоге представляющая данный объект
    /// </summary>
    public XElement XDbTablespace { get; private set; }

    /// <summary>
    /// Любая запись в каталоге с которой можно обратиться к описываемой записи
    /// </summary>
    /// <remarks>Для записей первого уровня - корень (Root) каталога</remarks>
    public DbRepository RootDbRepository { get; private set; }

    /// <summary>
    /// Single identificator in DbRepository (OID of record)
    /// </summary>
    public Int64 Oid { get; private set; }

    /// <summary>
    /// Name of dbspace
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Owner (OID of role)
    /// </summary>
    public DbRole Owner { get; private set; }

    /// <summary>
    /// This is UriInfo of tablespace data of null for local file
    /// </summary>
    /// <remarks>
    /// If UriLocation is null then tablespace data stores in RootDbRepository.Manager.UriLocation.
    /// If UriLocation is not null and UriLocation doesn't exist then XLocation initializes as:
    /// <example>
    /// |--Xml XDocument Document;
    /// |  |--XDeclaration
    /// |  `--XElement data;
    /// `--XAnnotation UriInfo
    /// </example>
    /// </remarks>
    public UriInfo UriLocation { get; private set; }

    /// <summary>
    /// Primary node of location document
    /// </summary>
    /// <remarks>
    /// Node "data" that located in primary node of document of UriLocation.
    /// </remarks>
    public XElement XLocation { get; private set; }

    /// <summary>
    /// Description of object
    /// </summary>
    public string Comment { get; private set; }

    /// <summary>
    /// Creates new DbTablespace object w/o validation
    /// </summary>
    public DbTablespace(XElement xDbTablespace, DbRepository dbRepository)
    {
      // Both the catalog element and the repository are required. The attributes read below must
      // be present and valid, or the constructor throws.
      if (xDbTablespace == null || dbRepository == null)
      {
        GC.SuppressFinalize(this);
        throw new ArgumentNullException();
      }

      RootDbRepository = dbRepository;

      XDbTablespace = xDbTablespace;

      // The explicit cast to Int64 throws if the attribute is missing or is not a number.
      Oid = (Int64)XDbTablespace.Attribute("OID");

      Name = (string)XDbTablespace.Attribute("name");
      if (string.IsNullOrEmpty(Name))
        throw new ConstraintException();

      // OWNER must name a role that the repository can resolve. Otherwise the record is rejected.
      Int64 oid = (Int64)XDbTablespace.Attribute("OWNER");
      DbRole owner = RootDbRepository.Role(oid);
      if (owner == null)
        throw new ConstraintException();
      Owner = owner;

      string location = (string)XDbTablespace.Attribute("LOCATION");
      // A separate LOCATION is only valid when the manager itself is bound to a file.
      if (!string.IsNullOrEmpty(location))
      {
        // if UriLocation doesn't set than it stores in local file
        if (RootDbRepository.Manager.UriLocation == null)
          throw new ConstraintException();

        UriLocation = new UriInfo(new Uri(location));
      }

      // With no LOCATION, the tablespace shares the manager's data element and has no document of
      // its own.
      if (string.IsNullOrEmpty(location))
      {
        UriLocation = null;
        XLocation = RootDbRepository.Manager.XData;
      }
      else
      {
        XDocument xLocationDocument;
        // An existing file must have a root named "data". A missing file gets a new in-memory
        // document with an empty "data" root, which is not written until Save or a move.
        if (UriLocation.Exists)
        {
          Stream stream = UriLocation.OpenRead();
          xLocationDocument = XDocument.Load(stream);
          stream.Close();

          XLocation = xLocationDocument.Root;

          if (XLocation != null && XLocation.Name != "data")
            throw new ConstraintException();
        }
        else
        {
          xLocationDocument = new XDocument { Declaration = new XDeclaration("1.0", "utf-8", null) };
        }

        if (XLocation == null)
          xLocationDocument.Add(XLocation = new XElement("data"));

        // The UriInfo annotation records which location the document belongs to.
        xLocationDocument.AddAnnotation(UriLocation);
      }

      Comment = (string)XDbTablespace.Attribute("COMMENT");

      // With these handlers, changes to the manager's location can be vetoed or can pull the data
      // back into the manager.
      RootDbRepository.Manager.UriLocationChanging += OnManagerUriLocationChanging;
      RootDbRepository.Manager.UriLocationChanged += OnManagerUriLocationChanged;

      RootDbRepository.OnDisposed += OnRootDbRepositoryDisposed;

      // The wrapper is attached to its catalog element as an annotation so the element can lead
      // back to it. Dispose removes every DbTablespace annotation again.
      XDbTablespace.AddAnnotation(this);

      // While this tablespace exists, every attempt to remove its owner role is cancelled.
      Owner.Removing += OnDbOwnerRemoving;
    }

    /// <summary>
    /// Finalizes an instance of the DbTablespace class. If attach to repository then remove.
    /// </summary>
    ~DbTablespace()
    {
      // The finalizer runs the same Dispose, so the object is detached from its repository, owner
      // and element.
      Dispose();
    }

    /// <summary> Представляет метод обработки события </summary>
    /// <remarks> Вызывается при начале уничтожения объекта, но соединение еще не сброшено. </remarks>
    public event EventHandler OnDisposing;

    /// <summary> Представляет метод обработки события </summary>
    /// <remarks> Вызывается по окончании уничтожения, гарантируется, что соединение сброшено. </remarks>
    public event EventHandler OnDisposed;

    /// <summary>
    /// Showns that DbTablespace is disposed
    /// </summary>
    public bool IsDisposed { get; private set; }

    /// <summary>Освобождает неуправляемые и (опционально) управляемые ресурсы.</summary>
    public void Dispose()
    {
      // Dispose can be called more than once. Calls after the first do nothing.
      if (IsDisposed)
        return;

      // OnDisposing is raised while all references are still set, so handlers can still read them.
      if (OnDisposing != null)
        OnDisposing(this, new EventArgs());

      RootDbRepository.OnDisposed -= OnRootDbRepositoryDisposed;

      RootDbRepository.Manager.UriLocationChanging -= OnManagerUriLocationChanging;
      RootDbRepository.Manager.UriLocationChanged -= OnManagerUriLocationChanged;

      // Owner is still null when the constructor failed before resolving it.
      if (Owner != null)
        Owner.Removing -= OnDbOwnerRemoving;

      XDbTablespace.RemoveAnnotations(typeof(DbTablespace));

      XDbTablespace = null;

      RootDbRepository = null;
      Owner = null;

      UriLocation = null;

      XLocation = null;

      // IsDisposed is set before OnDisposed is raised, so handlers already see the object as
      // disposed.
      IsDisposed = true;

      if (OnDisposed != null)
        OnDisposed(this, new EventArgs());

    }

    /// <summary>
    /// Обработка события об уничтожении корневого каталога
    /// </summary>
    /// <param name="sender">Объект-инициатор события</param>
    /// <param name="eventargs">Объект описывающий параметры события</param>
    private void OnRootDbRepositoryDisposed(object sender, PropertyChangedEventArgs eventargs)
    {
      // Disposing the repository disposes every tablespace attached to it.
      Dispose();
    }

    /// <summary> Представляет метод обработки события с возможностью отмены </summary>
    /// <remarks> Вызывается до непосредственного уничтожения объекта в каталоге. </remarks>
    public event PropertyChangingCancelEventHandler Removing;

    /// <summary> Представляет метод обработки события с возможностью отмены </summary>
    /// <remarks> Вызывается после непосредственного уничтожения объекта в каталоге. </remarks>
    public event PropertyChangedEventHandler Removed;

    /// <summary>
    /// Remove DbTablespace from DbRepository. It is note an error if tablespace used in defenition of storages or database
    /// </summary>
    /// <returns>True if remove is succesfull</returns>
    public bool Remove()
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (Removing != null)
      {
        // A removal has no new value, so the event arguments carry null.
        PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(null);
        Removing(this, eventargs);
        if (eventargs.Cancel)
          return false;
      }

      // The element is detached from the catalog before Removed is raised, and the object is
      // disposed only after the handlers have run.
      XDbTablespace.Remove();

      if (Removed != null)
        Removed(this, new PropertyChangedEventArgs(this));

      Dispose();
      return true;
    }

    /// <summary> Представляет метод обработки события с возможностью отмены</summary>
    /// <remarks> Вызывается до применения изменения к объекту. </remarks>
    public event PropertyChangingCancelEventHandler NameChanging;

    /// <summary> Представляет метод обработки события </summary>
    /// <remarks> Вызывается после применения изменения к объекту. </remarks>
    public event PropertyChangedEventHandler NameChanged;

    /// <summary>
    /// Set name of DbTablespace
    /// </summary>
    /// <returns>True if name is changed or unchanged, false if the change is cancelled</returns>
    public bool SetName(string name)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (string.IsNullOrEmpty(name))
        throw new ArgumentException();
      // Setting the same name raises no events and still returns true.
      if (name != Name)
      {
        if (NameChanging != null)
        {
          PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(name);
          NameChanging(this, eventargs);
          if (eventargs.Cancel)
            return false;
        }

        // The changed event carries the previous value. The same holds for owner, location and
        // comment.
        PropertyChangedEventArgs eventarg = new PropertyChangedEventArgs(Name);
        Name = name;

        XDbTablespace.SetAttributeValue("name", Name);

        if (NameChanged != null)
          NameChanged(this, eventarg);
      }
      return true;
    }

    /// <summary> Представляет метод обработки события с возможностью отмены</summary>
    /// <remarks> Вызывается до применения изменения к объекту. </remarks>
    public event PropertyChangingCancelEventHandler OwnerChanging;

    /// <summary> Представляет метод обработки события </summary>
    /// <remarks> Вызывается после применения изменения к объекту. </remarks>
    public event PropertyChangedEventHandler OwnerChanged;

    /// <summary>
    /// Set owner of DbTablespace
    /// </summary>
    /// <returns>True if owner is changed or unchanged, false if the change is cancelled</returns>
    public bool SetOwner(DbRole owner)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (owner == null)
        throw new ArgumentNullException();
      // The new owner must belong to the same repository instance.
      if (owner.RootDbRepository != RootDbRepository)
        throw new ArgumentException();

      // Owners are compared by OID, so a different DbRole object with the same OID counts as
      // unchanged.
      if (owner.Oid != Owner.Oid)
      {
        if (OwnerChanging != null)
        {
          PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(owner);
          OwnerChanging(this, eventargs);
          if (eventargs.Cancel)
            return false;
        }

        PropertyChangedEventArgs eventarg = new PropertyChangedEventArgs(Owner);
        Owner.Removing -= OnDbOwnerRemoving;
        Owner = owner;
        Owner.Removing += OnDbOwnerRemoving;

        XDbTablespace.SetAttributeValue("OWNER", Owner.Oid);

        if (OwnerChanged != null)
          OwnerChanged(this, eventarg);
      }
      return true;
    }

    /// <summary>
    /// Обработка события об уничтожении владельца
    /// </summary>
    /// <param name="sender">Объект-инициатор события</param>
    /// <param name="args">Объект описывающий параметры события</param>
    /// <remarks>Всегда отменяется, так как владелец необходим пространству данных</remarks>
    private void OnDbOwnerRemoving(object sender, PropertyChangingCancelEventArgs args)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      // The veto applies to every owner removal while this tablespace exists.
      args.Cancel = true;
    }

    /// <summary> Представляет метод обработки события с возможностью отмены</summary>
    /// <remarks> Вызывается до применения изменения к объекту. </remarks>
    public event PropertyChangingCancelEventHandler LocationChanging;

    /// <summary> Представляет метод обработки события </summary>
    /// <remarks> Вызывается после применения изменения к объекту. </remarks>
    public event PropertyChangedEventHandler LocationChanged;

    /// <summary>
    /// Set location of DbTablespace
    /// </summary>
    /// <param name="location">Desired location for DbTablespace</param>
    /// <returns>True if location is changed</returns>
    /// <remarks>
    /// If location is equal to manager.UriLocation then  tablespace don't moves into file but stores in manager.XData of .
    /// If location does not exist then location creates. If it <b>is</b> file then format must be in accordance.
    /// </remarks>
    public bool SetLocation(UriInfo location)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      // if location is local file than location is null.
      if (location == RootDbRepository.Manager.UriLocation)
        location = null;

      // A separate location is only valid when the manager itself is bound to a file.
      if (location != null && RootDbRepository.Manager.UriLocation == null)
        throw new ConstraintException();

      if (location != UriLocation)
      {
        // Load location data
        XElement element = null;
        if (location == null)
        {
          element = RootDbRepository.Manager.XData;
        }
        else
        {
          XDocument document;
          if (location.Exists)
          {
            Stream stream = location.OpenRead();
            document = XDocument.Load(stream);
            stream.Close();

            element = document.Root;
          }
          else
          {
            document = new XDocument { Declaration = new XDeclaration("1.0", "utf-8", null) };
          }

          if (element == null)
            document.Add(element = new XElement("data"));

          document.AddAnnotation(location);
        }

        // Show error if load file already incorrect or something else
        if (location != null && element.Elements().Any())
          throw new ConstraintException();


        if (LocationChanging != null)
        {
          PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(location);
          LocationChanging(this, eventargs);
          if (eventargs.Cancel)
            return false;
        }

        // The event arguments hold the old location, captured before it is replaced.
        PropertyChangedEventArgs eventarg = new PropertyChangedEventArgs(UriLocation);

        // copy data from origional if data are exist. The manager's data element is shared by all
        // local tablespaces, so from there only the tables of this tablespace move, each under its
        // database and schema element.
        if (UriLocation != null)
        {
          // Detached first, so the elements themselves move and the tables keep writing to them.
          List<XElement> data = XLocation.Elements().ToList();
          data.Remove();
          element.Add(data);
        }
        else
        {
          foreach (DbTable table in RootDbRepository.Databases().SelectMany(d => d.Schemas()).SelectMany(s => s.Tables()).Where(t => t.Tablespace == this).ToList())
          {
            XElement xSchema = table.XDataTable.Parent;
            XElement xServer = element.Element(xSchema.Parent.Name);
            if (xServer == null)
              element.Add(xServer = new XElement(xSchema.Parent.Name, xSchema.Parent.Attributes()));
            XElement xNewSchema = xServer.Element(xSchema.Name);
            if (xNewSchema == null)
              xServer.Add(xNewSchema = new XElement(xSchema.Name, xSchema.Attributes()));
            table.XDataTable.Remove();
            xNewSchema.Add(table.XDataTable);
          }
        }

        // The old file is rewritten, now without the moved data. The new location is not written
        // here; Save writes it.
        if (UriLocation != null)
        {
          // update previous location; deleted first, as OpenWrite keeps the tail of a longer file
          UriLocation.Delete();
          Stream stream = UriLocation.OpenWrite();
          XLocation.Document.Save(stream);
          stream.Close();
        }

        UriLocation = location;
        XLocation = element;

        // add record about LOCATION
        XDbTablespace.SetAttributeValue("LOCATION", UriLocation);

        if (LocationChanged != null)
          LocationChanged(this, eventarg);
      }

      return true;
    }

    /// <summary>
    /// Show if tablespace is in local file
    /// </summary>
    public bool IsInLocalFile
    {
      get { return UriLocation == null; }
    }

    /// <summary>
    /// Обработка события об изменении адреса источника данных менеджера соединения
    /// </summary>
    /// <param name="sender">Объект-инициатор события</param>
    /// <param name="eventargs">Объект описывающий параметры события</param>
    /// <remarks>
    /// Отменяется если новый адрес совпадает с адресом пространства данных
    /// </remarks>
    void OnManagerUriLocationChanging(object sender, PropertyChangingCancelEventArgs eventargs)
    {
      // Only tablespaces stored in their own file react to a change of the manager's location.
      if (UriLocation != null)
      {
        UriInfo newLocation = (UriInfo)eventargs.NewValue;

        // The manager may not move onto the file this tablespace already uses.
        if (UriLocation == newLocation)
          eventargs.Cancel = true;

        // When the manager drops its file, the data would move back into the catalog. That move is
        // offered to LocationChanging, whose result becomes the manager's Cancel.
        if (newLocation == null)
          if (LocationChanging != null)
          {
            PropertyChangingCancelEventArgs eventarg = new PropertyChangingCancelEventArgs(newLocation);
            LocationChanging(this, eventarg);
            eventargs.Cancel = eventarg.Cancel;
          }
      }
    }

    /// <summary>
    /// Обработка события об изменении адреса источника данных менеджера соединения
    /// </summary>
    /// <param name="sender">Объект-инициатор события</param>
    /// <param name="eventargs">Объект описывающий параметры события</param>
    /// <remarks>
    /// Если менеджер больше не связан с файлом, данные переносятся в его каталог
    /// </remarks>
    void OnManagerUriLocationChanged(object sender, PropertyChangedEventArgs eventargs)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (UriLocation != null)
      {
        // Getting here means the manager now points at this tablespace's file, which violates the
        // storage rule.
        if (RootDbRepository.Manager.UriLocation == UriLocation)
          throw new ConstraintException();

        if (RootDbRepository.Manager.UriLocation == null)
        {
          PropertyChangedEventArgs eventarg = new PropertyChangedEventArgs(UriLocation);
          UriLocation = null;

          // copy data from origional if data are exist
          XElement element = RootDbRepository.Manager.XData;
          // The data is moved into the manager's data element and removed from the file's
          // document, detached first so the tables keep writing to the same elements. The file
          // itself is not rewritten here.
          List<XElement> data = XLocation.Elements().ToList();
          data.Remove();
          element.Add(data);
          XLocation = element;

          // add record about LOCATION
          XDbTablespace.SetAttributeValue("LOCATION", UriLocation);

          if (LocationChanged != null)
            LocationChanged(this, eventarg);
        }
      }
    }

    /// <summary> Представляет метод обработки события с возможностью отмены</summary>
    /// <remarks> Вызывается до применения изменения к объекту. </remarks>
    public event PropertyChangingCancelEventHandler CommentChanging;

    /// <summary> Представляет метод обработки события </summary>
    /// <remarks> Вызывается после применения изменения к объекту. </remarks>
    public event PropertyChangedEventHandler CommentChanged;

    /// <summary>
    /// Set comment of DbTablespace
    /// </summary>
    /// <returns>True if comment is changed</returns>
    public bool SetComment(String comment)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      // Null and empty comments are treated as different values. A null comment removes the
      // COMMENT attribute.
      if (comment != Comment)
      {
        if (CommentChanging != null)
        {
          PropertyChangingCancelEventArgs eventargs = new PropertyChangingCancelEventArgs(comment);
          CommentChanging(this, eventargs);
          if (eventargs.Cancel)
            return false;
        }

        PropertyChangedEventArgs eventarg = new PropertyChangedEventArgs(Comment);
        Comment = comment;

        XDbTablespace.SetAttributeValue("COMMENT", Comment);

        if (CommentChanged != null)
          CommentChanged(this, eventarg);
      }

      return true;
    }

    /// <summary>
    /// Сохранение данных во внешний источник
    /// </summary>
    public void Save()
    {
      // сохраняется только если данные находятся во внешнем источнике
      if (UriLocation == null)
        return;

      // deleted first, as OpenWrite keeps the tail of a longer file
      UriLocation.Delete();
      Stream stream = UriLocation.OpenWrite();
      XLocation.Document.Save(stream);
      stream.Close();
    }

  }

}
