/*
 * Models one table of an embedded database that lives in XML: a definition element holds columns
 * and constraints, and a separate data element under the tablespace's location holds the rows as
 * "tuple" elements. The constructor builds an ordered column list and name and OID lookups from
 * the definition, then subscribes to each column's and constraint's events. The handlers for those
 * events keep positions and dictionaries in step and pass cancellable collection events on to this
 * table's own listeners. Each setter and add method checks its input, raises a cancellable
 * Changing event, writes both the object model and the XML, then raises Changed. Insert, Select,
 * Update and Delete work directly on the tuple elements and check values through each column's
 * Check.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using SharedLibrary.Tool;

namespace DbEmbedded
{
    /// <summary>
    /// The instance is attached to its definition element as an annotation, so code that holds only
    /// the XElement can get back to this DbTable; Dispose takes the annotation off again.
    /// </summary>
    public class DbTable : IDbObject, System.IDisposable
  {
    /// <summary>
    /// Accepts an optionally signed decimal with optional surrounding tab, LF, CR or space and an
    /// optional exponent: "12", " -3.25 ", ".5" and "1e-3" match, while "5." does not because a dot
    /// must be followed by digits.
    /// </summary>
    private static readonly Regex RegBigDecimal = new Regex(@"^[\u0009\u000A\u000D\u0020]*
                                                              ((([+-]?\d+)(\.(\d+))?)|(([+-]?)\.(\d+)))
                                                              ([eE]([+-]?\d+))?
                                                              [\u0009\u000A\u000D\u0020]*$", RegexOptions.IgnorePatternWhitespace);

    /// <summary>
    /// Columns in order; the list index always equals the column's Position, and every insert, move
    /// or removal renumbers the columns after it to keep that true.
    /// </summary>
    private List<DbColumn> _listDbColumn;
    /// <summary>
    /// Column lookup by current name; it is re-keyed in OnDbColumnNameChanged so a rename is not
    /// lost.
    /// </summary>
    private Dictionary<string, DbColumn> _dicoNameToDbColumn;

    /// <summary>
    /// Both constraint maps hold the same objects, keyed by OID and by name; they are added to and
    /// removed from together.
    /// </summary>
    private Dictionary<long, DbConstraint> _dicoOidToDbConstraint;
    private Dictionary<string, DbConstraint> _dicoNameToDbConstraint;

    /// <summary>
    /// Set while this class renumbers columns itself, so the position handlers ignore the
    /// SetPosition calls it makes instead of treating each one as a user move.
    /// </summary>
    private bool _positionChanging;

    #region Table properties...................................................
    /// <summary>
    /// Definition element; its "name", "OWNER", "TABLESPACE" and "COMMENT" attributes are rewritten
    /// by the setters below.
    /// </summary>
    public XElement XDbTable { get; private set; }
    public DbRepository RootDbRepository { get; private set; }
    public DbSchema ParentDbSchema { get; private set; }

    public XElement XDbConstraints { get; private set; }
    public XElement XDbColumns { get; private set; }

    /// <summary>
    /// Row container, found at tablespace location / database name / schema name / table name; its
    /// child elements are the tuples.
    /// </summary>
    public XElement XDataTable { get; private set; }

    public long Oid { get; private set; }
    public string Name { get; private set; }
    public DbRole Owner { get; private set; }
    public DbTablespace Tablespace { get; private set; }
    public string Comment { get; private set; }
    /// <summary>
    /// True only when the definition element is named "table"; any other element name loads the
    /// same way with this flag false.
    /// </summary>
    public bool IsTable { get; private set; }
    #endregion

    #region Table constructor..................................................
    /// <summary>
    /// Throws ArgumentNullException for null arguments, and ConstraintException for an empty name,
    /// an unknown owner or tablespace OID, or more than one primary constraint.
    /// </summary>
    public DbTable(XElement xDbTable,
                   DbSchema parentDbSchema)
    {
      if (xDbTable == null || parentDbSchema == null)
        throw new ArgumentNullException();

      RootDbRepository = parentDbSchema.RootDbRepository;
      ParentDbSchema = parentDbSchema;
      ParentDbSchema.OnDisposed += OnParentDbSchemaDisposed;

      XDbTable = xDbTable;
      // Done before any check that can throw, so a failed load can leave the annotation on the
      // element.
      XDbTable.AddAnnotation(this);
      IsTable = XDbTable.Name == "table";

      // Missing "constraints" and "columns" containers are created so that later Add calls always
      // have a parent.
      XDbConstraints = XDbTable.Element("constraints");
      if (XDbConstraints == null)
        XDbTable.Add(XDbConstraints = new XElement("constraints"));

      XDbColumns = XDbTable.Element("columns");
      if (XDbColumns == null)
        XDbTable.Add(XDbColumns = new XElement("columns"));

      _listDbColumn = new List<DbColumn>();
      _dicoNameToDbColumn = new Dictionary<string, DbColumn>();

      _dicoOidToDbConstraint = new Dictionary<long, DbConstraint>();
      _dicoNameToDbConstraint = new Dictionary<string, DbConstraint>();

      // The explicit conversion throws if the OID attribute is missing.
      Oid = (long)XDbTable.Attribute("OID");

      Name = XDbTable.Attribute("name").Value;
      if (String.IsNullOrEmpty(Name))
        throw new ConstraintException();

      long oid = (long)XDbTable.Attribute("OWNER");
      // The owner is resolved by OID through the repository; no match means the definition points
      // at a role that does not exist.
      DbRole owner = RootDbRepository.Role(oid);
      if (owner == null)
        throw new ConstraintException();
      Owner = owner;
      // While subscribed, this table vetoes any attempt to remove its owner role.
      Owner.Removing += OnDbOwnerRemoving;

      oid = (long)XDbTable.Attribute("TABLESPACE");
      Tablespace = RootDbRepository.Tablespace(oid);
      if (Tablespace == null)
        throw new ConstraintException();
      Tablespace.Removing += OnDbTablespaceRemoving;


      // Each missing level of the data path is created, so a new table gets an empty row container
      // under its tablespace.
      XElement xServer = Tablespace.XLocation.Element(ParentDbSchema.ParentDbDatabase.Name);
      if (xServer == null)
        Tablespace.XLocation.Add(xServer = new XElement(ParentDbSchema.ParentDbDatabase.Name));
      XElement xSchema = xServer.Element(ParentDbSchema.Name);
      if (xSchema == null)
        xServer.Add(xSchema = new XElement(ParentDbSchema.Name));
      XDataTable = xSchema.Element(Name);
      if (XDataTable == null)
        xSchema.Add(XDataTable = new XElement(Name));
      // Stamps the table's OID on the data element if it has none yet.
      if (XDataTable.Attribute("OID") == null)
        XDataTable.Add(new XAttribute("OID", Oid));


      Comment = (string)XDbTable.Attribute("COMMENT");

      foreach (XElement xDbColumn in XDbColumns.Elements("column"))
      {
        // Columns are hooked for removal and renaming at once; position events are hooked only
        // after renumbering below.
        DbColumn column = new DbColumn(xDbColumn, this);

        column.Removing += OnDbColumnRemoving;
        column.Removed += OnDbColumnRemoved;

        column.NameChanging += OnDbColumnNameChanging;
        column.NameChanged += OnDbColumnNameChanged;

        // A column whose stored position is not below the last loaded one is appended. Otherwise
        // it goes before the first loaded column with a larger stored position.
        if (_listDbColumn.Count == 0 || column.Position >= _listDbColumn[_listDbColumn.Count - 1].Position)
          _listDbColumn.Add(column);
        else
        {
          // With stored positions 3, 1, 2 in document order, 3 is appended, 1 goes in at index 0
          // and 2 goes in before 3, giving 1, 2, 3.
          for (int I = 0; I < _listDbColumn.Count; I++)
            if (column.Position < _listDbColumn[I].Position)
            {
              _listDbColumn.Insert(I, column);
              break;
            }
        }
        // A duplicate column name makes Dictionary.Add throw.
        _dicoNameToDbColumn.Add(column.Name, column);
      }

      // Positions are stored as bytes, so at most 256 columns (0 to 255) fit.
      if (_listDbColumn.Count > 256)
        throw new ConstraintException();

      // Renumbers to 0..n-1 whatever gaps the stored values had, so stored positions 3, 7, 9
      // become 0, 1, 2.
      for (int I = 0; I < _listDbColumn.Count; I++)
      {
        DbColumn column = _listDbColumn[I];
        column.SetPosition((byte) I);

        // Subscribing after SetPosition keeps the renumbering above from reaching the move
        // handlers.
        column.PositionChanging += OnDbColumnPositionChanging;
        column.PositionChanged += OnDbColumnPositionChanged;
      }

      bool primary = false;
      foreach (XElement xDbConstraint in XDbConstraints.Elements())
      {
        DbConstraint constraint = new DbConstraint(xDbConstraint, this);

        constraint.Removing += OnDbConstraintRemoving;
        constraint.Removed += OnDbConstraintRemoved;

        constraint.NameChanging += OnDbConstraintNameChanging;
        constraint.NameChanged += OnDbConstraintNameChanged;

        // A second constraint with the same OID or name throws from Dictionary.Add.
        _dicoOidToDbConstraint.Add(constraint.Oid, constraint);
        _dicoNameToDbConstraint.Add(constraint.Name, constraint);

        // Only one constraint may be primary; a second one aborts the load with
        // ConstraintException.
        if (constraint.Primary)
        {
          if (primary)
            throw new ConstraintException();
          primary = true;
        }
      }
    } // DbTable
    #endregion

    #region IDisposable........................................................

    public event EventHandler OnDisposing;
    public event EventHandler OnDisposed;

    public bool IsDisposed { get; private set; }

    /// <summary>
    /// The finalizer runs the same Dispose, which returns at once if it has already run.
    /// </summary>
    ~DbTable()
    {
      Dispose();
    } // ~DbTable

    /// <summary>
    /// Raises OnDisposing while state is still intact, removes every subscription this table made,
    /// clears and drops its collections and references, then marks itself disposed and raises
    /// OnDisposed.
    /// </summary>
    public void Dispose()
    {
      if (IsDisposed)
        return;

      if (OnDisposing != null)
        OnDisposing(this, new EventArgs());

      #region Clear....................................
      // Each reference is null-checked because a constructor that threw part way can leave fields
      // unset.
      if (ParentDbSchema != null)
        ParentDbSchema.OnDisposed -= OnParentDbSchemaDisposed;

      if (Owner != null)
        Owner.Removing -= OnDbOwnerRemoving;

      if (Tablespace != null)
        Tablespace.Removing -= OnDbTablespaceRemoving;

      if (_dicoOidToDbConstraint != null)
        foreach (DbConstraint constraint in _dicoOidToDbConstraint.Select(kvp => kvp.Value))
        {
          constraint.Removing -= OnDbConstraintRemoving;
          constraint.Removed -= OnDbConstraintRemoved;

          constraint.NameChanging -= OnDbConstraintNameChanging;
          constraint.NameChanged -= OnDbConstraintNameChanged;
        }

      if (_listDbColumn != null)
        foreach (DbColumn column in _listDbColumn)
        {
          column.Removing -= OnDbColumnRemoving;
          column.Removed -= OnDbColumnRemoved;

          column.NameChanging -= OnDbColumnNameChanging;
          column.NameChanged -= OnDbColumnNameChanged;

          column.PositionChanging -= OnDbColumnPositionChanging;
          column.PositionChanged -= OnDbColumnPositionChanged;
        }

      if (XDbTable != null)
        XDbTable.RemoveAnnotations(typeof(DbTable));

      if (_dicoOidToDbConstraint != null)
        _dicoOidToDbConstraint.Clear();
      if (_dicoNameToDbConstraint != null)
        _dicoNameToDbConstraint.Clear();

      if (_listDbColumn != null)
        _listDbColumn.Clear();
      if (_dicoNameToDbColumn != null)
        _dicoNameToDbColumn.Clear();

      // Dropping the references makes later use of members that do not check IsDisposed fail with
      // a null reference rather than act on stale XML.
      XDbTable = null;
      RootDbRepository = null;
      ParentDbSchema = null;
      XDbConstraints = null;
      XDbColumns = null;
      Owner = null;
      Tablespace = null;

      _dicoOidToDbConstraint = null;
      _dicoNameToDbConstraint = null;
      _listDbColumn = null;
      _dicoNameToDbColumn = null;
      #endregion

      // Set before OnDisposed fires, so listeners already see the table as disposed.
      IsDisposed = true;

      if (OnDisposed != null)
        OnDisposed(this, new EventArgs());
    } // Dispose

    /// <summary>
    /// Disposing the parent schema cascades to its tables.
    /// </summary>
    private void OnParentDbSchemaDisposed(object sender, EventArgs eventargs)
    {
      Dispose();
    }
    #endregion

    #region Remove.............................................................
    public event PropertyChangingCancelEventHandler Removing;
    public event PropertyChangedEventHandler Removed;

    /// <summary>
    /// Returns false if a Removing listener cancels; otherwise it detaches both the definition and
    /// the data element, raises Removed and disposes.
    /// </summary>
    public bool Remove()
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (Removing != null)
      {
        PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(null);
        Removing(this, args);
        if (args.Cancel)
          return false;
      }

      // Rows go with the definition, because the data element is removed from its schema node as
      // well.
      XDbTable.Remove();
      XDataTable.Remove();

      if (Removed != null)
        Removed(this, new PropertyChangedEventArgs(this));
      // Dispose comes after Removed so that Removed handlers still see a live object.
      Dispose();
      return true;
    }
    #endregion

    #region DbObject...........................................................
    /// <summary>
    /// Only constraints are searched; any other OID returns null.
    /// </summary>
    public IDbObject DbObject(long oid)
    {
      DbConstraint constraint = Constraint(oid);
      if (constraint != null)
        return constraint;

      return null;
    }
    #endregion

    #region Name...............................................................
    public event PropertyChangingCancelEventHandler NameChanging;
    public event PropertyChangedEventHandler NameChanged;

    /// <summary>
    /// Renames the table in the definition and in the data element, which is the element named
    /// after the table.
    /// </summary>
    public bool SetName(string name)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (String.IsNullOrEmpty(name))
        throw new ArgumentException();

      // Setting the same name raises no events and still returns true.
      if (name != Name)
      {
        if (NameChanging != null)
        {
          PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(name);
          NameChanging(this, args);
          if (args.Cancel)
            return false;
        }

        // The old name is captured before assignment so NameChanged listeners receive it.
        PropertyChangedEventArgs eventargs = new PropertyChangedEventArgs(Name);

        Name = name;
        XDbTable.SetAttributeValue("name", Name);
        // Renaming the data element keeps its lookup by table name, as in SetTablespace, in step.
        XDataTable.Name = Name;

        if (NameChanged != null)
          NameChanged(this, eventargs);
      }
      return true;
    }
    #endregion 

    #region Owner..............................................................
    public event PropertyChangingCancelEventHandler OwnerChanging;
    public event PropertyChangedEventHandler OwnerChanged;

    public bool SetOwner(DbRole owner)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (owner == null)
        throw new ArgumentNullException();
      // The new owner must come from this table's repository.
      if (owner.RootDbRepository != RootDbRepository)
        throw new ArgumentException();

      // Owners are compared by OID, not by reference.
      if (owner.Oid != Owner.Oid)
      {
        if (OwnerChanging != null)
        {
          PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(owner);
          OwnerChanging(this, args);
          if (args.Cancel)
            return false;
        }

        PropertyChangedEventArgs eventargs = new PropertyChangedEventArgs(Owner);

        // The removal veto moves from the old owner to the new one.
        Owner.Removing -= OnDbOwnerRemoving;
        Owner = owner;
        Owner.Removing += OnDbOwnerRemoving;
        XDbTable.SetAttributeValue("OWNER", Owner.Oid);

        if (OwnerChanged != null)
          OwnerChanged(this, eventargs);
      }
      return true;
    }

    /// <summary>
    /// Always cancels, so a role cannot be removed while it owns this table.
    /// </summary>
    private void OnDbOwnerRemoving(object sender, PropertyChangingCancelEventArgs args)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      args.Cancel = true;
    }

    #endregion Owner

    #region Tablespace.........................................................
    public event PropertyChangingCancelEventHandler TablespaceChanging;
    public event PropertyChangedEventHandler TablespaceChanged;

    public bool SetTablespace(DbTablespace tablespace)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (tablespace == null)
        throw new ArgumentNullException();
      if (tablespace.RootDbRepository != RootDbRepository)
        throw new ArgumentException();

      // Throws if the target tablespace already holds a data element with this table's name under
      // the same database and schema.
      XElement xServer = tablespace.XLocation.Element(ParentDbSchema.ParentDbDatabase.Name);
      XElement xSchema = null;
      if (xServer != null)
      {
        xSchema = xServer.Element(ParentDbSchema.Name);
        if (xSchema != null && xSchema.Element(Name) != null)
          throw new ConstraintException();
      }

      // The same tablespace OID changes nothing and returns true.
      if (tablespace.Oid != Tablespace.Oid)
      {
        if (TablespaceChanging != null)
        {
          PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(tablespace);
          TablespaceChanging(this, args);
          if (args.Cancel)
            return false;
        }

        PropertyChangedEventArgs eventargs = new PropertyChangedEventArgs(Tablespace);

        // The old tablespace stops being vetoed here; the new one is hooked below.
        Tablespace.Removing -= OnDbTablespaceRemoving;

        // Missing database and schema nodes are created only once the change is certain, after the
        // Changing event.
        if (xServer == null)
          tablespace.XLocation.Add(xServer = new XElement(ParentDbSchema.ParentDbDatabase.Name));
        if (xSchema == null)
          xServer.Add(xSchema = new XElement(ParentDbSchema.Name));

        // Adding an XElement that already has a parent adds a copy, so the original is still in
        // the old schema node at this point.
        xSchema.Add(XDataTable);
        // Removes the original, then prunes its schema node and that node's database node if
        // either is left empty.
        XElement xParent = XDataTable.Parent;
        XDataTable.Remove();
        if (!xParent.HasElements)
        {
          XElement parent = xParent.Parent;
          xParent.Remove(); 
          if (!parent.HasElements) 
            parent.Remove();
        }
        
        Tablespace = tablespace;
        Tablespace.Removing += OnDbTablespaceRemoving;

        XDbTable.SetAttributeValue("TABLESPACE", Tablespace.Oid);

        // The data element reference is moved to the copy under the new schema node.
        XDataTable = xSchema.Element(Name);

        if (TablespaceChanged != null)
          TablespaceChanged(this, eventargs);
      }

      return true;
    }

    /// <summary>
    /// Always cancels, so a tablespace cannot be removed while it holds this table.
    /// </summary>
    private void OnDbTablespaceRemoving(object sender, PropertyChangingCancelEventArgs args)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      args.Cancel = true;
    }
    #endregion Tablespace

    #region Comment............................................................
    public event PropertyChangingCancelEventHandler CommentChanging;
    public event PropertyChangedEventHandler CommentChanged;

    /// <summary>
    /// A null comment is allowed; SetAttributeValue with null deletes the COMMENT attribute.
    /// </summary>
    public bool SetComment(string comment)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (comment != Comment)
      {
        if (CommentChanging != null)
        {
          PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(comment);
          CommentChanging(this, args);
          if (args.Cancel)
            return false;
        }

        PropertyChangedEventArgs eventargs = new PropertyChangedEventArgs(Comment);

        Comment = comment;
        XDbTable.SetAttributeValue("COMMENT", Comment);

        if (CommentChanged != null)
          CommentChanged(this, eventargs);
      }
      return true;
    }
    #endregion Comment

    #region DbColumn...........................................................
    public event CollectionChangingCancelEventHandler DbColumnCollectionChanging;
    public event CollectionChangedEventHandler DbColumnCollectionChanged;

    /// <summary>
    /// Builds a column element, lets listeners cancel, then inserts it and shifts the later columns
    /// up by one; returns null if cancelled.
    /// </summary>
    public DbColumn AddColumn(byte position,
                              string name,
                              DbDataType dataType,
                              DbColumn.DefaultExpressionTypeOption type = DbColumn.DefaultExpressionTypeOption.Null, string value = null,
                              DbSequence dbSequence = null,
                              bool notNull = false,
                              string comment = null)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (String.IsNullOrEmpty(name) || dataType == null)
        throw new ArgumentNullException();

      // Out-of-range positions append: with 3 columns, a position of 10 becomes 3.
      if (position > _listDbColumn.Count)
        position = (byte) _listDbColumn.Count;

      // Names must be unique within the table.
      DbColumn column = Column(name);
      if (column != null)
        throw new ConstraintException();

      XElement xElement = new XElement("column",
                                       new XAttribute("position", position),
                                       new XAttribute("name", name),
                                       new XAttribute("data_type", dataType.Name),
                                       new XAttribute("NOT_NULL", notNull));
      switch (type)
      {
        // The default is stored as an expression string; a Null type stores the literal NULL.
        case DbColumn.DefaultExpressionTypeOption.Null:
          xElement.Add(new XAttribute("default", "NULL"));
          break;
        case DbColumn.DefaultExpressionTypeOption.Numerique:
          if (value == null)
            throw new ArgumentNullException();
          // Numeric defaults must match RegBigDecimal and are stored as given, for example
          // "-1.5e2".
          if (!RegBigDecimal.IsMatch(value))
            throw new Exception(String.Format("Default value expression '{0}' is not numerique", value));
          xElement.Add(new XAttribute("default", value));
          break;
        case DbColumn.DefaultExpressionTypeOption.Text:
          if (value == null)
            throw new ArgumentNullException();
          // Text defaults are wrapped in single quotes, so abc is stored as 'abc'; quotes inside
          // value are not changed.
          xElement.Add(new XAttribute("default", String.Format("'{0}'", value)));
          break;
        // Every other default type needs a sequence, and the expression is built by
        // DbColumn.GetDefaultExpression.
        default:
          if (dbSequence == null)
            throw new ArgumentNullException();
          // The sequence must belong to the same database as this table, though it may sit in
          // another schema, which is then named before it.
          if (dbSequence.ParentDbSchema.ParentDbDatabase != ParentDbSchema.ParentDbDatabase)
            throw new ArgumentException("Sequence need to be located into the same DbDatabase");
          xElement.Add(new XAttribute("default", DbColumn.GetDefaultExpression(type, value, dbSequence, ParentDbSchema)));
          break;
      }
      if (comment != null)
        xElement.SetAttributeValue("COMMENT", comment);

      // The column object exists before the Changing event so listeners can inspect it; if they
      // cancel, it is disposed and nothing is written.
      column = new DbColumn(xElement, this);

      if (DbColumnCollectionChanging != null)
      {
        CollectionChangingCancelEventArgs args = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, new[] { column });
        DbColumnCollectionChanging(this, args);
        if (args.Cancel)
        {
          column.Dispose();
          return null;
        }
      }

      XDbColumns.Add(xElement);
      // With columns a, b, c at 0, 1, 2, adding x at 1 gives a, x, b, c, and b and c are
      // renumbered to 2 and 3 while the flag keeps the handlers quiet.
      _listDbColumn.Insert(column.Position, column);
      _positionChanging = true;
      for (int I = column.Position + 1; I < _listDbColumn.Count; I++)
        _listDbColumn[I].SetPosition((byte) I);
      _positionChanging = false;
      _dicoNameToDbColumn.Add(column.Name, column);

      column.Removing += OnDbColumnRemoving;
      column.Removed += OnDbColumnRemoved;

      column.NameChanging += OnDbColumnNameChanging;
      column.NameChanged += OnDbColumnNameChanged;

      // Position events are hooked after renumbering, as in the constructor.
      column.PositionChanging += OnDbColumnPositionChanging;
      column.PositionChanged += OnDbColumnPositionChanged;

      if (DbColumnCollectionChanged != null)
        DbColumnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new[] { column }));

      return column;
    } 

    public DbColumn Column(byte position)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      // Out-of-range positions throw ConstraintException rather than returning null.
      if (position >= _listDbColumn.Count)
        throw new ConstraintException();
      return _listDbColumn[position];
    }

    /// <summary>
    /// Returns null for an unknown name; a null name makes the dictionary throw.
    /// </summary>
    public DbColumn Column(string name)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      DbColumn column;
      if (_dicoNameToDbColumn.TryGetValue(name, out column))
        return column;
      return null;
    }

    public IEnumerable<DbColumn> Columns()
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      // Returns the live internal list, so callers see later changes and must not modify it.
      return _listDbColumn;
    }

    /// <summary>
    /// Fires when a column is told to move; it checks the target index and raises a cancellable
    /// Move with the old and new (position, column) pairs.
    /// </summary>
    public void OnDbColumnPositionChanging(object sender, PropertyChangingCancelEventArgs eventargs)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      // Internal renumbering is not reported as a move.
      if (_positionChanging)
        return;

      byte position = (byte)eventargs.NewValue;
      if (position < 0 || position >= _listDbColumn.Count)
        throw new IndexOutOfRangeException();

      if (DbColumnCollectionChanging != null)
      {
        CollectionChangingCancelEventArgs args = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Move,
            new List<KeyValuePair<byte, DbColumn>> { new KeyValuePair<byte, DbColumn>(((DbColumn)sender).Position, (DbColumn)sender) },
            new List<KeyValuePair<byte, DbColumn>> { new KeyValuePair<byte, DbColumn>(position, (DbColumn)sender) });
        DbColumnCollectionChanging(this, args);
        // A listener's cancel is copied back, so the column keeps its position.
        if (args.Cancel)
          eventargs.Cancel = true;
      }
    }

    /// <summary>
    /// Moves the column in the list to its new Position, then renumbers from the lower of the old
    /// index and the new index plus one.
    /// </summary>
    public void OnDbColumnPositionChanged(object sender, PropertyChangedEventArgs eventargs)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (_positionChanging)
        return;

      _positionChanging = true;
      _listDbColumn.RemoveAt((byte)eventargs.OldValue);
      _listDbColumn.Insert((sender as DbColumn).Position, sender as DbColumn);
      // Moving b from 1 to 3 in a, b, c, d: removal gives a, c, d, insertion gives a, c, d, b, and
      // renumbering from min(1, 4) = 1 sets c = 1, d = 2, b = 3.
      for (byte I = Math.Min((byte)eventargs.OldValue, (byte)((sender as DbColumn).Position + 1)); I < _listDbColumn.Count; I++)
        _listDbColumn[I].SetPosition(I);
      _positionChanging = false;
    }

    public void OnDbColumnNameChanging(object sender, PropertyChangingCancelEventArgs eventargs)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");
    }

    public void OnDbColumnNameChanged(object sender, PropertyChangedEventArgs eventargs)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      DbColumn column = sender as DbColumn;
      // Re-keys the column under its new name, using the old name carried in the event.
      _dicoNameToDbColumn.Remove(eventargs.OldValue as string);
      _dicoNameToDbColumn.Add(column.Name, column);
    }

    public void OnDbColumnRemoving(object sender, PropertyChangingCancelEventArgs eventargs)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      // Column removal is reported to listeners as a cancellable Remove on the column collection.
      if (DbColumnCollectionChanging != null)
      {
        CollectionChangingCancelEventArgs args = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new[] { (DbColumn) sender });
        DbColumnCollectionChanging(this, args);
        eventargs.Cancel = args.Cancel;
      }
    }

    public void OnDbColumnRemoved(object sender, PropertyChangedEventArgs eventargs)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      // Unhooks the column, closes the gap in the list, drops its name and strips its values from
      // the rows.
      DbColumn column = sender as DbColumn;

      column.Removing -= OnDbColumnRemoving;
      column.Removed -= OnDbColumnRemoved;

      column.NameChanging -= OnDbColumnNameChanging;
      column.NameChanged -= OnDbColumnNameChanged;

      // Removing b from a, b, c, d leaves a, c, d, and c and d are renumbered to 1 and 2.
      _listDbColumn.RemoveAt(column.Position);
      _positionChanging = true;
      for (int I = column.Position; I < _listDbColumn.Count; I++)
        _listDbColumn[I].SetPosition((byte) I);
      _positionChanging = false;
      _dicoNameToDbColumn.Remove(column.Name);

      // Deletes the attribute named after the column from every tuple, so stored rows no longer
      // carry the removed column.
      XDataTable.Elements().Attributes(column.Name).Remove();

      if (DbColumnCollectionChanged != null)
        DbColumnCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { (DbColumn)sender }));
    }
    #endregion

    #region DbConstraint........................................................
    public event CollectionChangingCancelEventHandler DbConstraintCollectionChanging;
    public event CollectionChangedEventHandler DbConstraintCollectionChanged;

    /// <summary>
    /// Unique and primary constraints pass Full as the match option; it is only written for foreign
    /// keys.
    /// </summary>
    public DbConstraint AddConstraintUnique(string name,
                                            string check,
                                            string comment,
                                            params DbColumn[] keys)
    {
      return AddConstraint(name, DbConstraint.ConstraintTypeOption.Unique, check, comment, null, DbConstraint.MatchOption.Full, null, null, keys);
    }
    public DbConstraint AddConstraintPrimary(string name,
                                             string check,
                                             string comment,
                                             params DbColumn[] keys)
    {
      return AddConstraint(name, DbConstraint.ConstraintTypeOption.Primary, check, comment, null, DbConstraint.MatchOption.Full, null, null, keys);
    }
    public DbConstraint AddConstraintForeign(string name,
                                             string comment,
                                             DbConstraint reference,
                                             DbConstraint.MatchOption match,
                                             string onDelete,
                                             string onUpdate,
                                             params DbColumn[] keys)
    {
      return AddConstraint(name, DbConstraint.ConstraintTypeOption.Foreign, null, comment, reference, match, onDelete, onUpdate, keys);
    }
    /// <summary>
    /// Check constraints take no key columns and pass null keys.
    /// </summary>
    public DbConstraint AddConstraintCheck(string name,
                                           string check,
                                           string comment)
    {
      return AddConstraint(name, DbConstraint.ConstraintTypeOption.Check, check, comment, null, DbConstraint.MatchOption.Full, null, null, null);
    }
    /// <summary>
    /// Checks the arguments, builds a constraint element named after the type, lets listeners
    /// cancel, then stores it; returns null if cancelled.
    /// </summary>
    private DbConstraint AddConstraint(string name,
                                       DbConstraint.ConstraintTypeOption type,
                                       string check,
                                       string comment,
                                       DbConstraint reference,
                                       DbConstraint.MatchOption match,
                                       string onDelete,
                                       string onUpdate,
                                       params DbColumn[] keys)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (String.IsNullOrEmpty(name))
        throw new ArgumentNullException();

      DbConstraint constraint;

      // Key-based constraints need at least one key column, and each must belong to this table.
      if (type == DbConstraint.ConstraintTypeOption.Unique
          || type == DbConstraint.ConstraintTypeOption.Primary
          || type == DbConstraint.ConstraintTypeOption.Foreign)
      {
        if (keys.Length == 0)
          throw new ArgumentNullException();
        foreach (DbColumn column in keys)
        {
          if (column == null)
            throw new ArgumentNullException();
          if (column.ParentDbTable != this)
            throw new ConstraintException();
        }
      }

      // Rejects a second primary constraint on this table.
      if (type == DbConstraint.ConstraintTypeOption.Primary)
        if (_dicoOidToDbConstraint.Select(constraintType => constraintType.Value.ConstraintType).Any(constraintType => constraintType == DbConstraint.ConstraintTypeOption.Primary))
          throw new ConstraintException();

      if (type == DbConstraint.ConstraintTypeOption.Foreign)
      {
        if (reference == null)
          throw new ArgumentNullException();
        // A foreign key may only refer to a constraint on a table in the same schema.
        if (reference.ParentDbTable.ParentDbSchema != ParentDbSchema)
          throw new ConstraintException();
      }

      // A check constraint needs a non-empty expression; for unique and primary constraints it is
      // optional.
      if (type == DbConstraint.ConstraintTypeOption.Check
          && String.IsNullOrEmpty(check))
            throw new ArgumentNullException();

      // Constraint names must be unique within the table.
      constraint = Constraint(name);
      if (constraint != null)
        throw new ConstraintException();

      XElement xConstraint;
      switch (type)
      {
        case DbConstraint.ConstraintTypeOption.Unique:
          xConstraint = new XElement("UNIQUE");
          break;
        case DbConstraint.ConstraintTypeOption.Primary:
          xConstraint = new XElement("PRIMARY");
          break;
        case DbConstraint.ConstraintTypeOption.Foreign:
          xConstraint = new XElement("FOREIGN");
          break;
        default:
          xConstraint = new XElement("CHECK");
          break;
      }

      // Each new constraint gets the next system OID from the repository.
      xConstraint.SetAttributeValue("OID", RootDbRepository.NextSystemOid());
      xConstraint.SetAttributeValue("name", name);
      
      if(type == DbConstraint.ConstraintTypeOption.Unique
          || type == DbConstraint.ConstraintTypeOption.Primary
          || type == DbConstraint.ConstraintTypeOption.Check)
      {
        if (!String.IsNullOrEmpty(check))
          xConstraint.SetAttributeValue("CHECK", check);
      }

      if (type == DbConstraint.ConstraintTypeOption.Foreign)
      {
        // A foreign key stores the OID of the referenced constraint, not a table or column.
        xConstraint.SetAttributeValue("REFERENCES", reference.Oid);
        switch (match)
        {
          case DbConstraint.MatchOption.Full:
            xConstraint.SetAttributeValue("MATCH", "FULL");
            break;
          case DbConstraint.MatchOption.Partial:
            xConstraint.SetAttributeValue("MATCH", "PARTIAL");
            break;
          case DbConstraint.MatchOption.Simple:
            xConstraint.SetAttributeValue("MATCH", "SIMPLE");
            break;
        }
        if (!String.IsNullOrEmpty(onDelete))
          xConstraint.SetAttributeValue("ON_DELETE", onDelete);
        if (!String.IsNullOrEmpty(onUpdate))
          xConstraint.SetAttributeValue("ON_UPDATE", onUpdate);
      }

      if (comment != null)
        xConstraint.SetAttributeValue("COMMENT", comment);

      // XColumns
      if (type != DbConstraint.ConstraintTypeOption.Check)
      {
        foreach (DbColumn column in keys)
          xConstraint.Add(new XElement("KEYS", new XAttribute("name", column.Name)));
      }

      // Built before the Changing event so listeners can inspect it; if they cancel, it is
      // disposed without touching the XML.
      constraint = new DbConstraint(xConstraint, this);

      #region Event
      if (DbConstraintCollectionChanging != null)
      {
        CollectionChangingCancelEventArgs args = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Add, new[] { constraint });
        DbConstraintCollectionChanging(this, args);
        if (args.Cancel)
        {
          constraint.Dispose();
          return null;
        }
      }
      #endregion

      XDbConstraints.Add(xConstraint);

      constraint.Removing += OnDbConstraintRemoving;
      constraint.Removed += OnDbConstraintRemoved;

      constraint.NameChanging += OnDbConstraintNameChanging;
      constraint.NameChanged += OnDbConstraintNameChanged;

      _dicoOidToDbConstraint.Add(constraint.Oid, constraint);
      _dicoNameToDbConstraint.Add(constraint.Name, constraint);

      #region Event
      if (DbConstraintCollectionChanged != null)
        DbConstraintCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new[] { constraint }));
      #endregion

      return constraint;
    }

    public DbConstraint Constraint(long oid)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      DbConstraint constraint;
      if (_dicoOidToDbConstraint.TryGetValue(oid, out constraint))
        return constraint;
      return null;
    }

    public DbConstraint Constraint(string name)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      DbConstraint constraint;
      if (_dicoNameToDbConstraint.TryGetValue(name, out constraint))
        return constraint;
      return null;
    }

    public IEnumerable<DbConstraint> Constraints()
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      // A lazy projection of the live dictionary, so it reflects later additions and removals.
      return _dicoOidToDbConstraint.Select(kvp => kvp.Value);
    }

    public void OnDbConstraintNameChanging(object sender, PropertyChangingCancelEventArgs eventargs)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");
    }

    public void OnDbConstraintNameChanged(object sender, PropertyChangedEventArgs eventargs)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      DbConstraint constraint = sender as DbConstraint;
      // Re-keys the constraint under its new name, using the old name carried in the event.
      _dicoNameToDbConstraint.Remove(eventargs.OldValue as string);
      _dicoNameToDbConstraint.Add(constraint.Name, constraint);
    }

    public void OnDbConstraintRemoving(object sender, PropertyChangingCancelEventArgs eventargs)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      if (DbConstraintCollectionChanging != null)
      {
        CollectionChangingCancelEventArgs args = new CollectionChangingCancelEventArgs(NotifyCollectionChangedAction.Remove, new[] { (DbConstraint) sender });
        DbConstraintCollectionChanging(this, args);
        // A listener's cancel is copied back to the constraint's Removing event.
        eventargs.Cancel = args.Cancel;
      }
    }

    public void OnDbConstraintRemoved(object sender, PropertyChangedEventArgs eventargs)
    {
      if (IsDisposed)
        throw new ApplicationException("Object Disposed");

      // Unhooks the constraint and drops it from both maps before announcing the removal.
      DbConstraint constraint = sender as DbConstraint;

      constraint.Removing -= OnDbConstraintRemoving;
      constraint.Removed -= OnDbConstraintRemoved;

      constraint.NameChanging -= OnDbConstraintNameChanging;
      constraint.NameChanged -= OnDbConstraintNameChanged;

      _dicoOidToDbConstraint.Remove(constraint.Oid);
      _dicoNameToDbConstraint.Remove(constraint.Name);

      if (DbConstraintCollectionChanged != null)
        DbConstraintCollectionChanged(this, new CollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { (DbConstraint)sender }));
    }
    #endregion

    #region DB use
    /// <summary>
    /// Returns false for an element not named "tuple", for any attribute that names no column, or
    /// when a column's Check rejects its value; a missing attribute is checked as null.
    /// </summary>
    public bool Check(XElement tuple)
    {
      if (tuple.Name != "tuple")
        return false;

      foreach (XAttribute attribute in tuple.Attributes())
      {
        DbColumn column;
        if (!_dicoNameToDbColumn.TryGetValue(attribute.Name.LocalName, out column))
          return false;
      }

      foreach (DbColumn column in _listDbColumn)
      {
        XAttribute attribute = tuple.Attribute(column.Name);
        if (attribute == null)
        {
          if (!column.Check(null))
            return false;
          continue;
        }

        if (!column.Check((string)attribute))
          return false;
      }

      return true;
    }

    /// <summary>
    /// Takes alternating column and value arguments, fills any column left out with its default,
    /// checks every value, then appends one tuple; null values become no attribute.
    /// </summary>
    public XElement Insert(params object[] aColumnsValues)
    {
      if (aColumnsValues.Length % 2 != 0)
        throw new ArgumentException();

      // Both arrays are indexed by column Position, so a column given twice is caught by aUsed.
      bool[] aUsed = new bool[_listDbColumn.Count];
      object[] aToInsert = new object[_listDbColumn.Count];

      List<KeyValuePair<DbSequence, long>> keyvalue = new List<KeyValuePair<DbSequence, long>>();

      for (int I = 0; I < aColumnsValues.Length; I++)
      {
        // The increment inside the index makes each pass read a column and then the value after
        // it.
        DbColumn column = aColumnsValues[I++] as DbColumn;
        if (column == null)
          throw new ArgumentException();
        if (aUsed[column.Position])
          throw new ArgumentException();

        aUsed[column.Position] = true;

        object toAdd = aColumnsValues[I];
        aToInsert[column.Position] = toAdd;

        // Keyword.Default is replaced by the column's default value before Check.
        if (toAdd != null && toAdd is DbManager.Keyword && (DbManager.Keyword)toAdd == DbManager.Keyword.Default)
        {
          toAdd = column.Default;
          aToInsert[column.Position] = toAdd;
          // For a sequence default the value must be a long; the sequence's current value is
          // recorded here and only set after the row is written.
          if(column.DefaultExpressionType == DbColumn.DefaultExpressionTypeOption.NexVal)
            keyvalue.Add(new KeyValuePair<DbSequence, long>(column.DefaultExpressionUseDbSequence, (long) toAdd));
        }

        if(!column.Check(toAdd))
          throw new ConstraintException();
      }

      // Insert(a, 5) on columns a, b, c gives b and c their defaults; any value that fails Check
      // throws before anything is added.
      for (int I = 0; I < _listDbColumn.Count; I++)
        if (!aUsed[I])
        {
          DbColumn column = _listDbColumn[I];
          object toAdd = column.Default;
          aToInsert[I] = toAdd;
          if (column.DefaultExpressionType == DbColumn.DefaultExpressionTypeOption.NexVal)
            keyvalue.Add(new KeyValuePair<DbSequence, long>(column.DefaultExpressionUseDbSequence, (long) toAdd));
          if (!column.Check(toAdd))
            throw new ConstraintException();
        }

      XElement xData = new XElement("tuple");
      for (int I = 0; I < aToInsert.Length; I++)
      {
        DbColumn column = _listDbColumn[I];
        if (aToInsert[I] != null)
          xData.Add(new XAttribute(column.Name, aToInsert[I]));
      }
      XDataTable.Add(xData);

      // Sequences advance only after the tuple is in the table, so a failed check leaves them
      // unchanged.
      foreach(KeyValuePair<DbSequence, long> kvp in keyvalue)
      {
        kvp.Key.SetCurrent(kvp.Value);  
      }

      return xData;
    }

    /// <summary>
    /// Filters the tuples with a deferred Where for each column and value pair; a null value
    /// matches tuples without that attribute, and any other value matches by exact ordinal text.
    /// </summary>
    public IEnumerable<XElement> Select(params object[] aColumnsValues)
    {
      if (aColumnsValues.Length % 2 != 0)
        throw new ArgumentException();

      IEnumerable<XElement> tuples = XDataTable.Elements();

      for (int I = 0; I < aColumnsValues.Length; I++)
      {
        DbColumn column = aColumnsValues[I++] as DbColumn;
        if (column == null)
          throw new ArgumentException();
      
        object value = aColumnsValues[I];

        if (value == null)
          tuples = tuples.Where(tuple => tuple.Attribute(column.Name) == null);
        else
        {
          // Non-string values are turned into XML attribute text, so 5 matches "5" and true
          // matches "true".
          if (!(value is string))
            value = (string)new XAttribute("x", value);
          // Column and value are declared inside the loop, so each deferred filter keeps its own
          // pair when the query runs later.
          tuples = tuples.Where(tuple => ((string)value).Equals((string)tuple.Attribute(column.Name), StringComparison.Ordinal));
        }
      }

      return tuples;
    }

    /// <summary>
    /// Returns every tuple, deferred.
    /// </summary>
    public IEnumerable<XElement> Select()
    {
      return XDataTable.Elements();
    }

    /// <summary>
    /// Sets the given columns on tuples already in this table; every value is resolved and checked
    /// before any tuple is written.
    /// </summary>
    public IEnumerable<XElement> Update(IEnumerable<XElement> xTuples, params object[] aColumnsValues)
    {
      // Every tuple must be a direct child of this table's data element.
      if (xTuples.Any(xTuple => xTuple.Parent != XDataTable))
        throw new ConstraintException();

      if (aColumnsValues.Length % 2 != 0)
        throw new ArgumentException();

      List<DbColumn> columns = new List<DbColumn>();
      List<object> toUpdate = new List<object>();

      List<KeyValuePair<DbSequence, long>> keyvalue = new List<KeyValuePair<DbSequence, long>>();

      for (int I = 0; I < aColumnsValues.Length; I++)
      {
        DbColumn column = aColumnsValues[I++] as DbColumn;
        if (column == null)
          throw new ArgumentException();
        // A column may appear only once per call.
        if (columns.Contains(column))
          throw new ArgumentException();
        columns.Add(column);

        object toAdd = aColumnsValues[I];
        if (toAdd != null && toAdd is DbManager.Keyword && (DbManager.Keyword)toAdd == DbManager.Keyword.Default)
        {
          toAdd = column.Default;
          if (column.DefaultExpressionType == DbColumn.DefaultExpressionTypeOption.NexVal)
            keyvalue.Add(new KeyValuePair<DbSequence, long>(column.DefaultExpressionUseDbSequence, (long) toAdd));
        }
        toUpdate.Add(toAdd);

        if (!column.Check(toAdd))
          throw new ConstraintException(); 
      }

      foreach (XElement xTuple in xTuples)
        for (int I = 0; I < columns.Count; I++)
        {
          DbColumn column = columns[I];
          object value = toUpdate[I];
          // A null value deletes that attribute from the tuple.
          xTuple.SetAttributeValue(column.Name, value);
        }

      // As in Insert, sequences advance only once the rows are written.
      foreach(KeyValuePair<DbSequence, long> kvp in keyvalue)
      {
        kvp.Key.SetCurrent(kvp.Value);  
      }

      return xTuples;
    }

    /// <summary>
    /// Detaches the given tuples from the data element after making sure each one belongs to this
    /// table.
    /// </summary>
    public IEnumerable<XElement> Delete(IEnumerable<XElement> xTuples)
    {
      if (xTuples.Any(xTuple => xTuple.Parent != XDataTable))
        throw new ConstraintException();

      xTuples.Remove();

      return xTuples;
    }

    #endregion DB use
  }
}
