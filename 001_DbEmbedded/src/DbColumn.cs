using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Data;

using SharedLibrary;
using SharedLibrary.Tool;

/// <summary>
/// Database embedded
/// </summary>
namespace DbEmbedded
{
    /// <summary>
    /// Define a column within a table
    /// </summary>
    public class DbColumn: SharedLibrary.Tool.IDisposable
    {
        // variable use to store the value of a text using single quote: 'default_value'
        // define out of the EnumDefaultExpressionType
        private string _defaultExpressionValue;

        /// <summary>
        /// XML database column to write into an XML document
        /// </summary>
        public XElement XDbColumn { get; private set; }

        /// <summary>
        /// Database that contains this column
        /// </summary>
        public DbRepository RootDbRepository { get; private set; }
        /// <summary>
        /// Table that contains this column
        /// </summary>
        public DbTable ParentDbTable { get; private set; }

        /// <summary>
        /// The position property, use to store the physical location of the column within the table.
        /// Normally read only, expected value is greather than 0 but less than 255.
        /// </summary>
        public Byte Position{ get; private set; }

        /// <summary>
        /// Column's name
        /// </summary>
        public string Name{ get; private set; }

        #region DbDataType
        /// <summary>
        /// Column's data type
        /// </summary>
        public DbDataType DataType { get; private set; }
        #endregion

        #region DefaultExpression
        /// <summary>
        /// Define the default expression type of the column.
        /// NULL means that no value is set
        /// </summary>
        public enum DefaultExpressionTypeOption
        {
            /// <summary>
            /// NULL type expression
            /// </summary>
            Null = 0,
            /// <summary>
            /// numeric type expression, exemple: 10, 10.6
            /// </summary>
            Numerique,
            /// <summary>
            /// text type expression, exemple: 'toto'
            /// </summary>
            Text,
            /// <summary>
            /// nextval(sequence name) type expression
            /// </summary>
            NexVal,
            // Names used by the UpdateManagerCtrl callers for the same expressions.
            None = Null, NoDefine = Null, XmlLibrary = Null,
            Sequence = NexVal, NextSequenceFirst = NexVal
        }

        /// <summary>
        /// Store the value of the default expression type.
        /// </summary>
        public DefaultExpressionTypeOption DefaultExpressionType { get; private set; }

        /// <summary>
        /// Reference DbSequence when the 'DefaultExpressionType' is NextVal
        /// </summary>
        public DbSequence DefaultExpressionUseDbSequence { get; private set; }

        /// <summary>
        /// Regex for default expression
        /// </summary>
        private readonly Regex _regexDefaultExpression = new Regex(@"^((NULL)|(\d+(.\d+)?)|'(.*)'|(nexval)\('(\S+?)(\.(\S+))?'\))$");

        /// <summary>
        /// The expression as a literal string. Key words like current_date, current_timestamp have be expressed between quotes
        /// This value is use in the CREATE TABLE query.
        /// </summary>
        /// <remarks>Valid only if <c>DefaultExpressionType</c> type is different that NextVal</remarks> 
        public string DefaultExpression { get { return GetDefaultExpression(this.DefaultExpressionType, this._defaultExpressionValue, DefaultExpressionUseDbSequence, this.ParentDbTable.ParentDbSchema); } }

        /// <summary>
        /// The default expression's value
        /// Use to generate a record that contains only default valeur.
        /// Strongly typed the default value
        /// <list type="bullet">
        /// <item><description>DefaultExpressionType.Null, return null</description></item>
        /// <item><description>DefaultExpressionType.Numerique, return the numeric expression as a string</description></item>
        /// <item><description>DefaultExpressionType.Text, return a string</description></item>
        /// <item><description>DefaultExpressionType.NexVal, return the next value of the sequence</description></item>
        /// </list>
        /// </summary>
        public object Default { get { return GetDefault(this.DefaultExpressionType, this._defaultExpressionValue, DefaultExpressionUseDbSequence); } }

        #endregion // DefaultExpression

        #region NOT_NULL
        /// <summary>
        /// Control that the column detain a value or not.
        /// </summary>
        public bool NotNull { get; private set; }
        #endregion // NOT_NULL

        #region Comment
        /// <summary>
        /// Comment for developper only.
        /// Is not write into database
        /// </summary>
        public string Comment { get; private set; }
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Initialize the object DbColumn.
        /// Read information from xml element XDbColumn.
        /// The object is link to the database throught.
        /// Use the object only when the database transaction is open.
        /// </summary>
        /// <param name="xDbColumn">Xml element that contains column definition to read/write in database</param>
        /// <param name="parentDbTable">The database table that contains this column</param>
        /// <exception cref="ArgumentNullException">Occur if xDbColumn is null</exception>
        public DbColumn(XElement xDbColumn, DbTable parentDbTable)
        {
            if (  xDbColumn   == null
               || parentDbTable == null) {
                // Either argument being null throws, with no parameter name given.
                GC.SuppressFinalize(this);
                throw new ArgumentNullException();
            }

            this.RootDbRepository = parentDbTable.RootDbRepository;
            this.ParentDbTable = parentDbTable;
            // The column is disposed together with its table through this subscription. Dispose
            // unsubscribes it.
            this.ParentDbTable.OnDisposed += OnParentDbTableDisposed;
            this.XDbColumn = xDbColumn;

            // Attach the DbColumn object at the node XDbColumn.
            // Use to retrieve the DbColumn object when it is possible.
            this.XDbColumn.AddAnnotation(this);

            #region Position attribut
            {
                XAttribute position = XDbColumn.Attribute("position");
                if (position == null) {
                    // A column without a position attribute gets 255, the top of the byte range.
                    // The attribute is not written back here.
                    Position = 255;
                }
                else {
                    // In an unchecked context a stored value above 255 wraps. For example 300
                    // becomes 44, and -1 becomes 255.
                    Position = (Byte)(short)XDbColumn.Attribute("position");          // Warning: use short in spite of Byte for a bug in the conversion of XAttribute to Byte
                }
            }
            #endregion // Position

            #region Name attribut
            // A missing or empty name attribute makes the XML invalid for a column and throws
            // ConstraintException.
            Name = (String)XDbColumn.Attribute("name");
            if (string.IsNullOrEmpty(Name)) {
                throw new ConstraintException();
            }
            #endregion // Name

            #region Data_type attribut
            {
                string dataTypeName = (string)this.XDbColumn.Attribute("data_type");
                // The data type is resolved by name against the repository's shared set. An
                // unknown name throws ConstraintException.
                DbDataType dataType = this.RootDbRepository.DataTypeSet.DataType(dataTypeName);
                if (dataType == null) {
                    throw new ConstraintException("DataType not found");
                }

                this.DataType = dataType;
                // Attach to the DataType removing event
                this.RootDbRepository.DataTypeSet.DbDataTypeCollectionChanging += OnDbDataTypeRemoving;
            }
            #endregion // Data_type

            #region NOT_NULL attribut
            {
                // After construction NOT_NULL is always present in the XML. A missing attribute is
                // written back as "false".
                XAttribute notNull = this.XDbColumn.Attribute("NOT_NULL");
                if (notNull == null) {
                    this.NotNull = false;
                    this.XDbColumn.SetAttributeValue("NOT_NULL", this.NotNull);
                }
                else {
                    this.NotNull = (bool)notNull;
                }
            }
            #endregion // NOT_NULL

            #region Default attribute
            {
                XAttribute defaultAttribut = this.XDbColumn.Attribute("default");
                // With no default attribute the default is NULL. The attribute is not added to the
                // XML.
                if (defaultAttribut == null) {
                    // Default value is NULL
                    this.DefaultExpressionType = DefaultExpressionTypeOption.Null;
                    this._defaultExpressionValue = "NULL";
                }
                else {
                    Match match = _regexDefaultExpression.Match(defaultAttribut.Value);
                    if (match.Success == false) {
                        // Anything that is not NULL, a number, a quoted text or a nexval('...')
                        // reference is refused with a plain Exception.
                        throw new Exception("Default Expression syntaxe error.");
                    }

                    // Group numbers follow the regex: 2 is NULL, 3 a number, 5 the text between
                    // single quotes (quotes not kept), 6 the nexval keyword, 7 to 9 the sequence
                    // reference. Only one of groups 2, 3, 5 and 6 can succeed for a given match.
                    if (match.Groups[2].Success == true) {              // Type NULL
                        DefaultExpressionType = DefaultExpressionTypeOption.Null;
                        _defaultExpressionValue = "NULL";
                    }
                    else if (match.Groups[3].Success == true) {         // Type numeric
                        DefaultExpressionType = DefaultExpressionTypeOption.Numerique;
                        _defaultExpressionValue = match.Groups[3].Value;
                    }
                    else if (match.Groups[5].Success == true) {         // Type text
                        DefaultExpressionType = DefaultExpressionTypeOption.Text;
                        _defaultExpressionValue = match.Groups[5].Value;
                    }
                    else if (match.Groups[6].Success == true) {         // Type sequence (nexstval)
                        if ( match.Groups[6].Value == "nexval") {
                            this.DefaultExpressionType = DefaultExpressionTypeOption.NexVal;
                        }

                        // try to find a DbSequence
                        if (match.Groups[8].Success == true) {
                            // When the optional ".name" part matched, group 7 names a schema of
                            // the table's database and group 9 the sequence inside it; otherwise
                            // group 7 names a sequence in the table's own schema.
                            this.DefaultExpressionUseDbSequence = this.ParentDbTable.ParentDbSchema.ParentDbDatabase.Schema(match.Groups[7].Value).Sequence(match.Groups[9].Value);
                        }
                        else {
                            this.DefaultExpressionUseDbSequence = this.ParentDbTable.ParentDbSchema.Sequence(match.Groups[7].Value);
                        }
                        // An unresolved sequence reference throws, so a NexVal column always holds
                        // a sequence after construction.
                        if (this.DefaultExpressionUseDbSequence == null) {
                            throw new ConstraintException(string.Format("Sequence not found to use with expression {0}('{1}')", match.Groups[6].Value, match.Groups[7].Value));
                        }

                        // The sequence is recorded in the XML by its Oid, not by name, so the
                        // attribute stays valid when the sequence is renamed.
                        this.XDbColumn.SetAttributeValue("sequence", this.DefaultExpressionUseDbSequence.Oid);

                        // Add event for external change.
                        // Whose do reference DbTable
                        // It is used to know that the sequence's name changed.
                        this.DefaultExpressionUseDbSequence.NameChanged += OnDbSequenceNameChanged;
                        this.DefaultExpressionUseDbSequence.Removing += OnDbSequenceRemoving;
                    }
                }
            }

            // Clean the XML attribut "sequence" remanent.
            if (this.DefaultExpressionType != DefaultExpressionTypeOption.NexVal) {
                this.XDbColumn.SetAttributeValue("sequence", null);
            }
            #endregion


            #region PRIMARY_KEY attribut
            // don't use property PrimaryKey to check this case
            this.XDbColumn.SetAttributeValue("PRIMARY_KEY", null);
            #endregion // PRIMARY_KEY

            #region FOREIGN_KEY attribut
            // don't use property PrimaryKey to check this case
            this.XDbColumn.SetAttributeValue("FOREIGN_KEY", null);
            #endregion // FOREIGN_KEY

            #region COMMENT attribut
            // Comment stays null when the COMMENT attribute is absent.
            Comment = (string)XDbColumn.Attribute("COMMENT");
            #endregion // COMMENT
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~DbColumn()
        {
            // Dispose returns at once when already disposed, so the finalizer does nothing after
            // an explicit Dispose or Remove.
            this.Dispose();
        }
        #endregion //Constructor/Destructor

        #region IDisposable
        /// <summary>
        /// Change the Disposed property before the the destroying start (see also destructor DbTable or Dispose().
        /// Acces to the object no more possible. Not use to be change for security.
        /// </summary>
        public event PropertyChangingCancelEventHandler OnDisposing;

        /// <summary>
        /// Change the value of the property OnDispose after the destroying of the object.
        /// Acces to the object no more possible. Not use to be change for security.
        /// </summary>
        public event PropertyChangedEventHandler OnDisposed;

        /// <summary>
        /// Value is true whenever the object is disposed
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Let managed objects be garbage collected.
        /// </summary>
        /// <remarks>
        /// You must call this at the end of dispose in the derived class.
        /// </remarks>
        public void Dispose()
        {
            // A second call is a no-op, so the finalizer, the table's disposal and Remove can all
            // end up here safely.
            if (this.IsDisposed == true) {
                return;
            }

            // May be increment by an derived Object.
            if (this.OnDisposing != null) {
                SharedLibrary.Tool.PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(true);
                this.OnDisposing(this, args);
                // A cancelled dispose leaves every subscription and reference untouched, and
                // IsDisposed stays false.
                if (args.Cancel == true) {
                    return;
                }
            }

            // Handlers are detached before the references are cleared, since unsubscribing needs
            // ParentDbTable, RootDbRepository and the sequence.
            this.ParentDbTable.OnDisposed -= OnParentDbTableDisposed;
            this.RootDbRepository.DataTypeSet.DbDataTypeCollectionChanging -= OnDbDataTypeRemoving;
            if (DefaultExpressionUseDbSequence != null) {
                DefaultExpressionUseDbSequence.NameChanged -= OnDbSequenceNameChanged;
                DefaultExpressionUseDbSequence.Removing -= OnDbSequenceRemoving;
            }

            // detache the object from the node.
            this.XDbColumn.RemoveAnnotations(typeof(DbColumn));
            this.XDbColumn = null;

            // destroy the reference object.
            this.RootDbRepository = null;
            this.ParentDbTable = null;
            this.DataType = null;
            this.DefaultExpressionUseDbSequence = null;

            // IsDisposed is set before OnDisposed is raised, so handlers already see the object as
            // disposed.
            this.IsDisposed = true;

            // If somebody want to control the destruction of this object.
            if (this.OnDisposed != null) {
                this.OnDisposed(this, new PropertyChangedEventArgs(false));
            }
        }

        /// <summary>
        /// Follow the life of the parent object DbTable.
        /// If the DbTable is disposed, destroying the DbColumn object too.
        /// </summary>
        /// <param name="sender">Object than sent the event</param>
        /// <param name="eventargs">optional argument for this event, always null</param>
        private void OnParentDbTableDisposed(object sender, EventArgs eventargs)
        {
            // The table's disposal always cascades to its columns.
            this.Dispose();
        }
        #endregion IDisposable

        #region Remove
        /// <summary>
        /// Change the Disposed property before the destroying start (see also method Remove()).
        /// Acces to the object whenever possible even if this.IsDisposed is equal true.
        /// </summary>
        public event PropertyChangingCancelEventHandler Removing;
        /// <summary>
        /// Change the Disposed property after the destroing of the oject (see also method Remove()).
        /// Acces to the object whenever possible even if this.IsDisposed is equal true.
        /// </summary>
        public event PropertyChangedEventHandler Removed;
        /// <summary>
        /// Remove the object from the database.
        /// Attention, don't use the object after this method!
        /// Check array index value when you use collection like when enum the collection.
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        /// <exception cref="ApplicationException">Occur if the object is disposed</exception>
        public bool Remove()
        {
            if (this.IsDisposed == true) {
                // Remove on a disposed column throws rather than returning false.
                throw new ApplicationException("Object Disposed");
            }

            // Sent event
            if (Removing != null) {
                SharedLibrary.Tool.PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(null);
                Removing(this, args);
                if (args.Cancel == true) {
                    // A cancelled Removing leaves the XML and the object unchanged and returns
                    // false.
                    return false;
                }
            }

            // Remove from database
            this.XDbColumn.Remove();

            // Sent event
            if (Removed != null) {
                Removed(this, new SharedLibrary.Tool.PropertyChangedEventArgs(this));      // don't used this.OnDestroyed
            }

            // Remove the object from the database
            this.Dispose();


            return true;
        }
        #endregion // Remove

        #region Position
        /// <summary>
        /// Occur when the value of this.Position is going to change 
        /// </summary>
        public event PropertyChangingCancelEventHandler PositionChanging;
        /// <summary>
        /// Occur when the value of this.Position has changed
        /// </summary>
        public event PropertyChangedEventHandler PositionChanged;

        /// <summary>
        /// Changing the Position value
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        /// <exception cref="ApplicationException">Occur if the object is disposed</exception>
        public bool SetPosition(byte position)
        {
            if (this.IsDisposed == true) {
                throw new ApplicationException("Object Disposed");
            }
            if (position == this.Position) {
                return true;
            }

            // Sent event
            if (this.PositionChanging != null) {
                SharedLibrary.Tool.PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(position);
                this.PositionChanging(this, args);
                if (args.Cancel == true) {
                    return false;
                }
            }
            // The changed-args are built before the assignment so they carry the old position.
            // PositionChanging receives the new one.
            PropertyChangedEventArgs positionChangedEventArgs = new PropertyChangedEventArgs(this.Position);

            // Sent event
            this.Position = position;
            // The XML is updated right after the property, so handlers of PositionChanged see both
            // already changed.
            XDbColumn.SetAttributeValue("position", this.Position);

            // Sent event
            if (this.PositionChanged != null) {
                this.PositionChanged(this, positionChangedEventArgs);
            }

            return true;
        }
        #endregion // Position


        #region Name
        /// <summary>
        /// Occur when the value of this.Name is going to change   
        /// </summary>
        public event PropertyChangingCancelEventHandler NameChanging;
        /// <summary>
        /// Occur when the value of this.Name has changed   
        /// </summary>
        public event PropertyChangedEventHandler NameChanged;

        /// <summary>
        /// Changing the Name value
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">Occur if the name is not defined</exception>
        /// <exception cref="ApplicationException">Occur if the object is disposed</exception>
        public bool SetName(string name)
        {
            if (this.IsDisposed == true) {
                throw new ApplicationException("Object Disposed");
            }

            if (string.IsNullOrEmpty(name) == true) {
                throw new ArgumentException();
            }
            if (name == this.Name) {
                return true;
            }

            // Sent event
            if (this.NameChanging != null) {
                SharedLibrary.Tool.PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(name);
                this.NameChanging(this, args);
                if (args.Cancel == true) {
                    return false;
                }
            }
            // The old name is captured before the assignment. NameChanging receives the new name
            // and NameChanged the old one.
            PropertyChangedEventArgs nameChangedEventArgs = new PropertyChangedEventArgs(this.Name);

            // Sent event
            this.Name = name;
            XDbColumn.SetAttributeValue("name", this.Name);

            // Sent event
            if (this.NameChanged != null) {
                this.NameChanged(this, nameChangedEventArgs);
            }

            return true;
        }
        #endregion // Name

        #region DataType
        /// <summary>
        /// Occur when the value off this.DataType is going to change
        /// </summary>
        public event PropertyChangingCancelEventHandler DataTypeChanging;
        /// <summary>
        /// Occur when the value off this.DataType has changed
        /// </summary>
        public event PropertyChangedEventHandler DataTypeChanged;

        /// <summary>
        /// Changing the column's data type
        /// </summary>
        /// <param name="dataTypeName">New data type</param>
        /// <exception cref="ArgumentException">Occur if dataTypeName is not define or if the DataType was not found.</exception>
        /// <exception cref="ApplicationException">Occur if the object is disposed.</exception>
        public bool SetDataType(String dataTypeName)
        {
            if (this.IsDisposed == true) {
                throw new ApplicationException("Object Disposed");
            }
            if (dataTypeName == null) {
                throw new ArgumentException();
            }

            // The lookup comes before the equality test, so an unknown name throws even when it
            // would have matched nothing. Empty strings are not refused by the null check and are
            // left to the lookup.
            DbDataType dbDataType = this.RootDbRepository.DataTypeSet.DataType(dataTypeName);
            if (dbDataType == null) {
                throw new ArgumentException();
            }

            // Equality is by name only, so the same name returns true without raising events.
            if (dataTypeName == this.DataType.Name) {
                return true;
            }

            // Sent event
            if (this.DataTypeChanging != null) {
                SharedLibrary.Tool.PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(dbDataType);
                this.DataTypeChanging(this, args);
                if (args.Cancel == true) {
                    return false;
                }
            }
            // The old DbDataType is captured here. DataTypeChanging receives the new one.
            PropertyChangedEventArgs dataTypeEventArgs = new PropertyChangedEventArgs(this.DataType);

            // Sent event
            this.DataType = dbDataType;
            XDbColumn.SetAttributeValue("data_type", this.DataType.Name);
            if (this.DataTypeChanged != null) {
                this.DataTypeChanged(this, dataTypeEventArgs);
            }

            return true;
        }

        /// <summary>
        /// Changing the reference of the DataType 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <exception cref="ApplicationException">Occur if the object is disposed</exception>
        private void OnDbDataTypeRemoving(object sender, CollectionChangingCancelEventArgs args)
        {
            // Dispose detaches this handler, so a disposed column is not expected to be called
            // here.
            if (this.IsDisposed == true) {
                throw new ApplicationException("Object Disposed");
            }

            if (args.Action == NotifyCollectionChangedAction.Remove) {
                // Types are matched by name, so removing any type that has the same name as this
                // column's type is cancelled. Other collection actions are let through.
                if (args.OldItems.Cast<DbDataType>().Any(d => d.Name == this.DataType.Name)) {
                    args.Cancel = true;
                }
            }
        }
        #endregion // DataType

        #region Check
        /// <summary>
        /// Check that the value is valid for this column
        /// and that it does not violate the constraint
        ///  - Null or NOT NULL
        ///  - Data type
        /// </summary>
        /// <param name="value">value to check. Read documentation to get type</param>
        /// <returns>True on success, false otherwise</returns>
        public bool Check(object value)
        {
            // A null value is valid only for a nullable column, and no data type check is made.
            if (value == null) {
                return this.NotNull == false;               // true = no not null
            }

            // translate keyword value to default expression.
            if (value is DbManager.Keyword) {
                DbManager.Keyword keyword = (DbManager.Keyword)value;

                // The Default keyword is replaced by the column's default before the data type
                // check. For a Null default the result depends only on NotNull, as for a null
                // value.
                if (keyword == DbManager.Keyword.Default) {
                    switch (DefaultExpressionType) {
                        case DefaultExpressionTypeOption.Null:
                            return this.NotNull == false;               // true = no not null

                        case DefaultExpressionTypeOption.Numerique:
                        case DefaultExpressionTypeOption.Text:
                            // The stored text is passed without the surrounding quotes, e.g. toto
                            // rather than 'toto'.
                            value = this._defaultExpressionValue;
                            break;

                        case DefaultExpressionTypeOption.NexVal:
                            // The value checked is whatever the sequence's NextValue returns at
                            // this moment.
                            value = this.DefaultExpressionUseDbSequence.NextValue();
                            break;

                        default:
                            throw new NotImplementedException();
                    }

                }
                else {
                    // Any keyword other than Default throws.
                    throw new NotImplementedException();
                }
            }

            // Check against the column's data type
            return DataType.Check(value);
        }

        #endregion

        #region Default
        /// <summary>
        /// Occur when the value of this.Check is going to change
        /// </summary>
        public event PropertyChangingCancelEventHandler DefaultChanging;
        /// <summary>
        /// Occur when the value of this.Check has changed
        /// </summary>
        public event PropertyChangedEventHandler DefaultChanged;

        /// <summary>
        /// Return the value of the default expression as strongly typed.
        /// Use to generate a record that contains only default valeur.
        /// </summary>
        /// <param name="defaultExpressionType">Expression type</param>
        /// <param name="defaultExpressionValue">optional expression valeur</param>
        /// <param name="dbSequence">option DbSequence when expression is nexfal</param>
        /// <returns>the default value of the column define by an expression</returns>
        /// <exception cref="NotImplementedException">Occur if the expression type is unknown</exception>
        private static object GetDefault(DefaultExpressionTypeOption defaultExpressionType, string defaultExpressionValue, DbSequence dbSequence)
        {
            switch (defaultExpressionType) {
                case DefaultExpressionTypeOption.Null:
                    return null;

                case DefaultExpressionTypeOption.Numerique:
                    // The numeric default is returned as its text, e.g. "10.6", not as a number.
                    return defaultExpressionValue;

                case DefaultExpressionTypeOption.Text:
                    return defaultExpressionValue;

                case DefaultExpressionTypeOption.NexVal:
                    return dbSequence.NextValue();

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Build Sql default expression for a column
        /// </summary>
        /// <param name="defaultExpressionType">Column default type expression</param>
        /// <param name="defaultExpressionValue">Value other than the kind of expression tacking information like date,
        /// current_user where the expression need to be expressed in quote. see the CREATE TABLE
        /// to get more information</param>
        /// <param name="dbSequence">Use only with nexval option. The reference Sequence defined the PrimaryKey column's value</param>
        /// <param name="dbSchema">Use only with nexval option. The schema of the column's table</param>
        /// <returns>Default text expression to use in the query: CREATE TABLE</returns>
        internal static string GetDefaultExpression(DefaultExpressionTypeOption defaultExpressionType, string defaultExpressionValue, DbSequence dbSequence, DbSchema dbSchema)
        {
            // Default expression with "'" and without semicolon around

            switch (defaultExpressionType) {
                // Null stores the value "NULL" and numeric stores digits, so both are emitted as
                // they are, e.g. NULL or 10.6.
                case DefaultExpressionTypeOption.Null:
                case DefaultExpressionTypeOption.Numerique:
                    return defaultExpressionValue;

                case DefaultExpressionTypeOption.Text:
                    // Text is wrapped in single quotes: toto gives 'toto'. Quotes inside the value
                    // are doubled.
                    return "'" + defaultExpressionValue.Replace("'", "''") + "'";

                default:
                    // Every type other than Null, Numerique and Text falls here and needs a
                    // non-null sequence. A sequence in the table's own schema is emitted by name
                    // alone, e.g. nexval('seq_id'), one in another schema with its schema, e.g.
                    // nexval('schema.seq_id').
                    if (dbSequence.ParentDbSchema == dbSchema) {
                        return string.Format("nexval('{0}')", dbSequence.Name);
                    }
                    return string.Format("nexval('{0}.{1}')", dbSequence.ParentDbSchema.Name, dbSequence.Name);
            }
        }
        
        /// <summary>
        /// Change the column default expression type, the expression value for this column
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <param name="dbSequence"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">Occur if the value is null.</exception>
        /// <exception cref="ApplicationException">Occur if the object is disposed</exception>
        /// <exception cref="Exception">Occur if the numeric value is not numerique</exception>
        public bool SetDefaultExpressionType(DefaultExpressionTypeOption type, string value, DbSequence dbSequence) {
            if (this.IsDisposed == true) {
                throw new ApplicationException("Object Disposed");
            }

            // prepare the new expression
            switch (type) {
                // Each branch normalises value and dbSequence to what the stored state would hold
                // for that type, e.g. Null always gives "NULL" with no sequence. This lets the
                // comparison below detect a no-op and return true without raising events.
                case DefaultExpressionTypeOption.Null:
                    value = "NULL";
                    dbSequence = null;
                    break;

                case DefaultExpressionTypeOption.Numerique:
                    if (value == null) {
                        throw new ArgumentNullException();
                    }

                    // The numeric default must be digits with an optional fraction, e.g. 10 or
                    // 10.6. A sign or an exponent is refused.
                    Regex regDefaultNumerique = new Regex(@"^\d+(.\d+)?$");
                    if ( regDefaultNumerique.IsMatch(value) == false ) {
                        throw new Exception(String.Format("Default value expression '{0}' is not numerique", value));
                    }

                    dbSequence = null;
                    break;

                case DefaultExpressionTypeOption.Text:
                    if (value == null) {
                        throw new ArgumentNullException();
                    }

                    dbSequence = null;
                    break;

                default: // case DefaultExpressionTypeOption.NextVal:
                    if (dbSequence == null) {
                        throw new ArgumentNullException();
                    }
                    // Check that the DbSequence is in the same DbDatabase
                    if (dbSequence.ParentDbSchema.ParentDbDatabase != this.ParentDbTable.ParentDbSchema.ParentDbDatabase) {
                        throw new ArgumentException("Sequence need to be located into the same DbDatabase");
                    }

                    // A NexVal default keeps no text value; the sequence alone defines it.
                    value = null;
                    break;
            }
            // check if the value are different.
            if (this.DefaultExpressionType != type || this._defaultExpressionValue != value || DefaultExpressionUseDbSequence != dbSequence) {
                // Sent event
                object[] arg1 = new object[3];
                if (this.DefaultChanging != null) {
                    arg1[0] = type;
                    arg1[1] = value;
                    arg1[2] = dbSequence;
                    PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(arg1);
                    this.DefaultChanging(this, args);
                    if (args.Cancel == true) {
                        return false;
                    }
                }

                // Old value
                arg1[0] = this.DefaultExpressionType;
                arg1[1] = this._defaultExpressionValue;
                arg1[2] = this.DefaultExpressionUseDbSequence;
                PropertyChangedEventArgs argDefaultChanging = new PropertyChangedEventArgs(arg1);

                // Change specific code of the former DbSequence reference
                if (DefaultExpressionType == DefaultExpressionTypeOption.NexVal) {
                    DefaultExpressionUseDbSequence.NameChanged -= OnDbSequenceNameChanged;
                    DefaultExpressionUseDbSequence.Removing -= OnDbSequenceRemoving;
                    DefaultExpressionUseDbSequence = null;

                    // When staying on NexVal the "sequence" attribute is not cleared here, because
                    // it is overwritten with the new sequence's Oid further down.
                    if (type != DefaultExpressionTypeOption.NexVal) {
                        this.XDbColumn.SetAttributeValue("sequence", null); 
                    }
                }

                // Update values
                this.DefaultExpressionType = type;
                switch (this.DefaultExpressionType) {
                    case DefaultExpressionTypeOption.Null:
                        this._defaultExpressionValue = "NULL";
                        break;

                    case DefaultExpressionTypeOption.Numerique:
                    case DefaultExpressionTypeOption.Text:
                        this._defaultExpressionValue = value;
                        break;

                    default:
                        this._defaultExpressionValue = null;
                        this.DefaultExpressionUseDbSequence = dbSequence;
                        // The new sequence is hooked so its renames rewrite the "default"
                        // attribute and its removal is vetoed while this column uses it.
                        this.DefaultExpressionUseDbSequence.NameChanged += OnDbSequenceNameChanged;
                        this.DefaultExpressionUseDbSequence.Removing += OnDbSequenceRemoving;
                        this.XDbColumn.SetAttributeValue("sequence", this.DefaultExpressionUseDbSequence.Oid); 
                        break;
                }

                this.XDbColumn.SetAttributeValue("default", this.DefaultExpressionType == DefaultExpressionTypeOption.Text ? "'" + this._defaultExpressionValue + "'" : this.DefaultExpression);

                // Sent event
                if ( this.DefaultChanged != null ) {
                    DefaultChanged(this, argDefaultChanging);
                }
            }

            return true;
        }
        
        /// <summary>
        /// Change the DefaultExpression value when an external change occur
        /// </summary>
        /// <param name="sender">Object who send the event</param>
        /// <param name="eventargs">Unused</param>
        /// <exception cref="Exception">Occur if the function is not suppossed working in this context</exception>
        /// <exception cref="ApplicationException">Occur if the object is disposed</exception>
        public void OnDbSequenceNameChanged(object sender, SharedLibrary.Tool.PropertyChangedEventArgs eventargs)       // Only use when the DefaultTypeExpression is NexStval
        {
            // check if the object is disposed
            if (this.IsDisposed == true) {
                throw new ApplicationException("Object Disposed");
            }

            // Change the reference of the name of the DbColumn into the XDbColumn.
            if (this.DefaultExpressionType != DefaultExpressionTypeOption.NexVal) {
                // This handler is only attached while the default is NexVal, so any other type
                // here throws.
                throw new Exception("Sequence reference and event is not expected now.");
            }
            // The "default" attribute is rebuilt from the sequence's current name, e.g.
            // nexval('new_name'), so the XML refers to it again after a rename.
            XDbColumn.SetAttributeValue("default", this.DefaultExpression);
        }

        /// <summary>
        /// Raise this event whenever the parent DbSequence is removed
        /// </summary>
        /// <param name="sender">Object who send the event</param>
        /// <param name="args">Possibility to cancel</param>
        /// <exception cref="ApplicationException">Occur if the object is disposed</exception>
        public void OnDbSequenceRemoving(object sender, SharedLibrary.Tool.PropertyChangingCancelEventArgs args)       // Only use when the DefaultTypeExpression is NexStval
        {
            // check if the object is disposed
            if (this.IsDisposed == true) {
                throw new ApplicationException("Object Disposed");
            }

            // Removing the Sequence isn't allowed
            args.Cancel = true;
        }

        #endregion // DefaultExpression

        #region NOT_NULL
        /// <summary>
        /// Occur when the value of this.NotNull is going to change
        /// </summary>
        public event PropertyChangingCancelEventHandler NotNullChanging;
        /// <summary>
        /// Occur when the value of this.NotNull has changed
        /// </summary>
        public event PropertyChangedEventHandler NotNullChanged;

        /// <summary>
        /// Set the value of the property NotNull
        /// </summary>
        /// <param name="notNull"></param>
        /// <returns>True on success, false otherwise</returns>
        /// <exception cref="ApplicationException">Occur if the object is disposed</exception>
        public bool SetNotNull(bool notNull)
        {
            if (this.IsDisposed == true) {
                throw new ApplicationException("Object Disposed");
            }
            // Setting the same value returns true without raising events or touching the XML.
            if (notNull == this.NotNull) {
                return true;
            }

            // Sent event
            if (this.NotNullChanging != null) {
                SharedLibrary.Tool.PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(notNull);
                this.NotNullChanging(this, args);
                if (args.Cancel == true) {
                    return false;
                }
            }
            // The old flag is captured before the assignment. NotNullChanging receives the new
            // one.
            PropertyChangedEventArgs notNullChangedEventArgs = new PropertyChangedEventArgs(this.NotNull);

            // Sent event
            this.NotNull = notNull;
            // The XML always receives the flag, so the attribute stays present as in the
            // constructor.
            XDbColumn.SetAttributeValue("NOT_NULL", this.NotNull);

            // Sent event
            if (this.NotNullChanged != null) {
                this.NotNullChanged(this, notNullChangedEventArgs);
            }

            return true;
        }
        #endregion // NOT_NULL

        #region Comment
        /// <summary>
        /// Occur when the value of this.Comment is going to change
        /// </summary>
        public event PropertyChangingCancelEventHandler CommentChanging;
        /// <summary>
        /// Occur when the value of this.Comment has changed
        /// </summary>
        public event PropertyChangedEventHandler CommentChanged;

        /// <summary>
        /// Changing the value of the Comment property
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        /// <exception cref="ApplicationException">Occur if the object is disposed</exception>
        public bool SetComment(string comment)
        {
            if (this.IsDisposed == true) {
                throw new ApplicationException("Object Disposed");
            }
            // Null and empty are different values here, so switching between them raises events.
            if (comment == this.Comment) {
                return true;
            }

            // Sent event
            if (this.CommentChanging != null) {
                SharedLibrary.Tool.PropertyChangingCancelEventArgs args = new PropertyChangingCancelEventArgs(comment);
                this.CommentChanging(this, args);
                if (args.Cancel == true) {
                    return false;
                }
            }
            PropertyChangedEventArgs commentChangedEventArgs = new PropertyChangedEventArgs(this.Comment);

            // Sent event
            this.Comment = comment;
            // Setting a null comment removes the COMMENT attribute from the XML.
            XDbColumn.SetAttributeValue("COMMENT", this.Comment);

            // Sent event
            if (this.CommentChanged != null) {
                this.CommentChanged(this, commentChangedEventArgs);
            }

            return true;
        }
        #endregion // Comment
    }
}
