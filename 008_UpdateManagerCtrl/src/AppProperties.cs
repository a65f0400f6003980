/*
 * Keeps application settings as name/value string rows in one XML-backed table and exposes them as
 * typed properties with cancelable change events. The constructor resolves the file through a
 * FileLocation registry, opens it with DbManager, and builds a new database when the file is
 * absent or lacks the expected table and columns. Each typed getter selects its row by name,
 * inserts a default when no row exists, parses the text with XmlConvert, and overwrites text it
 * cannot parse with that default. Each setter reads the current value through its getter, raises
 * the Changing event, writes the new text and then raises Changed with the old value; none of the
 * accessors call Save.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DbEmbedded;
using log4net;
using SharedLibrary.IO;
using SharedLibrary.Tool;

namespace UpdateManagerCtrl
{
    // The 'UpdateManagerCtrl.AppProperties' class implement a database (db) to store the application properties.
    // The application properties are stored inside the application file database 'AppProperties.xml'.
    // For each application properties a record with a unique string identification and a string like value is stored.
    public class AppProperties
    {
        #region PROPERTIES

        /// <summary>
        /// Raised before a new interval is stored; a handler that sets Cancel leaves the stored
        /// value unchanged.
        /// </summary>
        public event PropertyChangingCancelEventHandler CheckIntervalInDaysChanging;
        public event PropertyChangedEventHandler CheckIntervalInDaysChanged;
        /// <summary>
        /// The interval is stored as an XML duration string, e.g. TimeSpan.FromDays(7) becomes
        /// "P7D"; a missing or unparsable row reads as TimeSpan.Zero, stored as "PT0S".
        /// </summary>
        public TimeSpan CheckIntervalInDays
        {
            get
            {
                var xConfigParam = SelectConfigParam("CheckIntervalInDays");
                if (xConfigParam == null)
                {
                    Logger.WarnFormat("Missing value, add default value CheckIntervalInDays '{0}'", XmlConvert.ToString(TimeSpan.Zero));
                    // The inserted row is the one parsed below, so a missing entry reads as zero
                    // on first access.
                    xConfigParam = InsertConfigParam("CheckIntervalInDays", XmlConvert.ToString(TimeSpan.Zero));
                }

                TimeSpan timeSpan;
                try
                {
                    timeSpan = XmlConvert.ToTimeSpan(GetConfigParamValue(xConfigParam));
                }
                catch (Exception ex)
                {
                    var strTimeSpan = XmlConvert.ToString(timeSpan = TimeSpan.Zero);
                    Logger.Error("Format value exception, set to default value CheckIntervalInDays = " + strTimeSpan, ex);
                    // Overwrites the bad text so later reads parse without error.
                    UpdateConfigParam(SelectConfigParam("CheckIntervalInDays"), strTimeSpan);
                }
                return timeSpan;
            }
            set
            {
                // Reading through the getter also inserts or repairs the row, so the row selected
                // below exists when the update runs.
                var oldValue = CheckIntervalInDays;
                // Equal values return before any event is raised, so handlers only see real
                // changes.
                if (value == oldValue)
                {
                    return;
                }
                if (CheckIntervalInDaysChanging != null)
                {
                    // Changing args carry the proposed new value, while Changed args carry the
                    // previous one.
                    var changingEventArgs = new PropertyChangingCancelEventArgs(value);
                    CheckIntervalInDaysChanging(this, changingEventArgs);
                    if (changingEventArgs.Cancel)
                    {
                        return;
                    }
                }
                // Built from oldValue, which was captured before the row is overwritten.
                var changedEventArgs = new PropertyChangedEventArgs(oldValue);
                var xConfigParam = SelectConfigParam("CheckIntervalInDays");
                UpdateConfigParam(xConfigParam, XmlConvert.ToString(value));
                if (CheckIntervalInDaysChanged != null)
                {
                    CheckIntervalInDaysChanged(this, changedEventArgs);
                }
            }
        }
        public event PropertyChangingCancelEventHandler LastCheckDatetimeChanging;
        public event PropertyChangedEventHandler LastCheckDatetimeChanged;
        /// <summary>
        /// Time of the last check; a missing or unparsable row reads as DateTimeOffset.MinValue,
        /// and that value is written back to the row.
        /// </summary>
        public DateTimeOffset LastCheckDatetime
        {
            get
            {
                if (SelectConfigParam("LastCheckDatetime") == null)
                {
                    Logger.WarnFormat("Missing value, add default value LastCheckDatetime '{0}'", XmlConvert.ToString(DateTimeOffset.MinValue));
                    InsertConfigParam("LastCheckDatetime", XmlConvert.ToString(DateTimeOffset.MinValue));
                }

                DateTimeOffset dtOffset;
                try
                {
                    dtOffset = XmlConvert.ToDateTimeOffset(GetConfigParamValue(SelectConfigParam("LastCheckDatetime")));
                }
                catch (Exception ex)
                {
                    var strDtOffset = XmlConvert.ToString(dtOffset = DateTimeOffset.MinValue);
                    Logger.Error("Format value exception, set to default value LastCheckDatetime = " + strDtOffset, ex);
                    UpdateConfigParam(SelectConfigParam("LastCheckDatetime"), strDtOffset);
                }
                return dtOffset;
            }
            set
            {
                // The getter call guarantees the row exists before it is selected again below.
                var oldValue = LastCheckDatetime;
                if (value == oldValue)
                {
                    return;
                }
                if (LastCheckDatetimeChanging != null)
                {
                    var changingEventArgs = new PropertyChangingCancelEventArgs(value);
                    LastCheckDatetimeChanging(this, changingEventArgs);
                    if (changingEventArgs.Cancel)
                    {
                        return;
                    }
                }
                var xConfigParam = SelectConfigParam("LastCheckDatetime");
                UpdateConfigParam(xConfigParam, XmlConvert.ToString(value));
                if (LastCheckDatetimeChanged != null)
                {
                    LastCheckDatetimeChanged(this, new PropertyChangedEventArgs(oldValue));
                }
            }
        }
        public event PropertyChangingCancelEventHandler ShowLicensedOnlyChanging;
        public event PropertyChangedEventHandler ShowLicensedOnlyChanged;
        /// <summary>
        /// Defaults to false when the row is missing or unparsable; XmlConvert.ToBoolean accepts
        /// only "true", "false", "1" and "0", so text such as "True" throws and is replaced by
        /// "false".
        /// </summary>
        public bool ShowLicensedOnly
        {
            get
            {
                var xConfigParam = SelectConfigParam("ShowLicensedOnly");
                if (xConfigParam == null)
                {
                    Logger.WarnFormat("Missing value, add default value ShowLicensedOnly '{0}'", XmlConvert.ToString(false));
                    xConfigParam = InsertConfigParam("ShowLicensedOnly", XmlConvert.ToString(false));
                }

                bool value;
                try
                {
                    value = XmlConvert.ToBoolean(GetConfigParamValue(xConfigParam));
                }
                catch (Exception ex)
                {
                    var strValue = XmlConvert.ToString(value = false);
                    Logger.Error("Format value exception, set to default value ShowLicensedOnly = " + strValue, ex);
                    UpdateConfigParam(SelectConfigParam("ShowLicensedOnly"), strValue);
                }
                return value;
            }
            set
            {
                // The getter call also ensures the row exists for the update below.
                if (value == ShowLicensedOnly)
                {
                    return;
                }
                if (ShowLicensedOnlyChanging != null)
                {
                    var changingEventArgs = new PropertyChangingCancelEventArgs(value);
                    ShowLicensedOnlyChanging(this, changingEventArgs);
                    if (changingEventArgs.Cancel)
                    {
                        return;
                    }
                }
                var xConfigParam = SelectConfigParam("ShowLicensedOnly");
                UpdateConfigParam(xConfigParam, XmlConvert.ToString(value));
                if (ShowLicensedOnlyChanged != null)
                {
                    // A bool has two states and the equal case returned early, so the old value is
                    // the negation of the new one.
                    ShowLicensedOnlyChanged(this, new PropertyChangedEventArgs(!value));
                }
            }
        }

        public event PropertyChangingCancelEventHandler ShowUpdatesOnlyChanging;
        public event PropertyChangedEventHandler ShowUpdatesOnlyChanged;
        /// <summary>
        /// Same storage and default rules as ShowLicensedOnly, under its own row name.
        /// </summary>
        public bool ShowUpdatesOnly
        {
            get
            {
                var xConfigParam = SelectConfigParam("ShowUpdatesOnly");
                if (xConfigParam == null)
                {
                    Logger.WarnFormat("Missing value, add default value ShowUpdatesOnly '{0}'", XmlConvert.ToString(false));
                    xConfigParam = InsertConfigParam("ShowUpdatesOnly", XmlConvert.ToString(false));
                }

                bool value;
                try
                {
                    value = XmlConvert.ToBoolean(GetConfigParamValue(xConfigParam));
                }
                catch (Exception ex)
                {
                    var strValue = XmlConvert.ToString(value = false);
                    Logger.Error("Format value exception, set to default value ShowUpdatesOnly = " + strValue, ex);
                    UpdateConfigParam(SelectConfigParam("ShowUpdatesOnly"), strValue);
                }
                return value;
            }
            set
            {
                if (value == ShowUpdatesOnly)
                {
                    return;
                }
                if (ShowUpdatesOnlyChanging != null)
                {
                    var changingEventArgs = new PropertyChangingCancelEventArgs(value);
                    ShowUpdatesOnlyChanging(this, changingEventArgs);
                    if (changingEventArgs.Cancel)
                    {
                        return;
                    }
                }
                var xConfigParam = SelectConfigParam("ShowUpdatesOnly");
                UpdateConfigParam(xConfigParam, XmlConvert.ToString(value));
                if (ShowUpdatesOnlyChanged != null)
                {
                    // Old value is !value for the same reason as in ShowLicensedOnly.
                    ShowUpdatesOnlyChanged(this, new PropertyChangedEventArgs(!value));
                }
            }
        }

        /// <summary>
        /// Shared by every category key; the event args carry a KeyValuePair of the key and a
        /// value.
        /// </summary>
        public event PropertyChangingCancelEventHandler ShowCategoryChanging;
        public event PropertyChangedEventHandler ShowCategoryChanged;

        /// <summary>
        /// The key itself is the row name, and the default is true, unlike the other flags; e.g. an
        /// unknown key inserts a row holding "true" and returns true.
        /// </summary>
        public bool GetShowCategory(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException();
            }
            var xConfigParam = SelectConfigParam(key);
            if (xConfigParam == null)
            {
                Logger.WarnFormat("Missing value, add default value {0} = {1}", key, XmlConvert.ToString(true));
                xConfigParam = InsertConfigParam(key, XmlConvert.ToString(true));
            }

            bool value;
            try
            {
                value = XmlConvert.ToBoolean(GetConfigParamValue(xConfigParam));
            }
            catch (Exception ex)
            {
                value = true;
                var newValue = XmlConvert.ToString(true);
                // Logs the rejected text before it is overwritten with "true".
                Logger.Error(string.Format("Format value exception, set to default value {0} = {1}; old value = {2}", key, newValue, GetConfigParamValue(xConfigParam)), ex);
                UpdateConfigParam(xConfigParam, newValue);
            }
            return value;
        }
        /// <summary>
        /// The getter call at the start inserts the row when it is missing, so SelectConfigParam
        /// below finds it.
        /// </summary>
        public void SetShowCategories(string key, bool value)
        {
            if (key == null)
            {
                throw new ArgumentNullException();
            }
            if (value == GetShowCategory(key))
            {
                return;
            }
            if (ShowCategoryChanging != null)
            {
                // Carries the key with the proposed value so a handler can tell which category is
                // changing.
                var changingEventArgs = new PropertyChangingCancelEventArgs(new System.Collections.Generic.KeyValuePair<string, bool>(key, value));
                ShowCategoryChanging(this, changingEventArgs);
                if (changingEventArgs.Cancel)
                {
                    return;
                }
            }
            var xConfigParam = SelectConfigParam(key);
            UpdateConfigParam(xConfigParam, XmlConvert.ToString(value));
            if (ShowCategoryChanged != null)
            {
                // Passes the key with the old value, which is !value because the early return
                // rules out equality.
                ShowCategoryChanged(this, new PropertyChangedEventArgs(new System.Collections.Generic.KeyValuePair<string, bool>(key, !value)));
            }
        }
		
        #endregion

		#region FILE_DB

        /// <summary>
        /// Column handles used by every row read and write; they are set either from the opened
        /// file or by CreateDb.
        /// </summary>
        public DbColumn TabConfigParamColName { get; private set; }
        public DbColumn TabConfigParamColValue { get; private set; }

        /// <summary>
        /// fileLocation must not be null; after construction _dbManager and the table are set, or
        /// the constructor has thrown.
        /// </summary>
        public AppProperties(FileLocation fileLocation)
        {
            if (fileLocation == null)
            {
                throw new ArgumentNullException();
            }
            _fileLocation = fileLocation;

            // Get or insert the file to the settings database.
            XElement xLocation = null;
            UriInfo uiDbXml;
            try
            {
                // Looks up the registered location for this Namespace and LocalName pair, and when
                // none exists registers FileName relative to the database directory.
                xLocation = _fileLocation.SelectLocationFromNamespaceLocalname(Namespace, LocalName);
                if (xLocation == null)
                {
                    var uriFileDefault = new Uri(FileName, UriKind.Relative);
                    xLocation = _fileLocation.InsertLocation(Namespace, LocalName, _fileLocation.DatabaseDirectory, uriFileDefault);
                }
                uiDbXml = _fileLocation.GetAbsoluteUri(xLocation);
            }
            catch (Exception ex)
            {
                // The log detail depends on how far the lookup got; in both cases a default
                // location is inserted and resolved, and this recovery is not guarded, so its
                // exceptions leave the constructor.
                if (xLocation == null)
                {
                    Logger.Error(string.Format("File path error namespace=\"{0}\" localname=\"{1}\"", Namespace, LocalName), ex);
                }
                else
                {
                    Logger.Error(string.Format("File path error namespace=\"{0}\" localname=\"{1}\" base=\"{2}\" basenamespace=\"{3}\" baselocalname=\"{4}\" uri=\"{5}\"",
                        Namespace, LocalName, _fileLocation.GetBaseLocation(xLocation), _fileLocation.GetBaseNamespace(xLocation), _fileLocation.GetBaseLocation(xLocation), _fileLocation.GetUri(xLocation)), ex);
                }
                var uriFileDefault = new Uri(FileName, UriKind.Relative);
                xLocation = _fileLocation.InsertLocation(Namespace, LocalName, _fileLocation.DatabaseDirectory, uriFileDefault);
                uiDbXml = _fileLocation.GetAbsoluteUri(xLocation);
            }

            // Create DbManager if may exist.
            if (uiDbXml.Exists)
            {
                try
                {
                    // A failed open leaves _dbManager null, which the loop below treats like a
                    // missing file.
                    _dbManager = new DbManager(uiDbXml);
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Exception when DbManager open the file '{0}'", uiDbXml.FullName), ex);
                }
            }

            // Create DbManager if DbManager not exist or may does't match the (structured) db xml database.
            var isFatal = false;
            // Runs at most twice: a failed first pass on an opened file clears _dbManager, so the
            // second pass builds a new database with isFatal set and either breaks or throws
            // ApplicationException.
            while (true)
            {
                try
                {
                    if (!uiDbXml.Exists || _dbManager == null)
                    {
                        isFatal = true;
                        // CreateDb replaces _dbManager, and the new structure is saved straight
                        // away.
                        CreateDb(uiDbXml);
                        Save();
                    }
                    // These names must match the ones CreateDb creates; a null at any step of this
                    // chain throws inside the try and is handled like the explicit check below.
                    _dbTableProperties = _dbManager.Repository.Database("appproperties").Schema("public").Table("properties");
                    TabConfigParamColName = _dbTableProperties.Column("name");
                    TabConfigParamColValue = _dbTableProperties.Column("value");

                    if (_dbTableProperties == null ||
                        TabConfigParamColName == null || TabConfigParamColValue == null)
                    {
                        throw new FileLoadException("The database structure dont' match the expected structure. File content error.");
                    }
                    break;
                }
                catch (Exception ex)
                {
                    if (isFatal)
                    {
                        var msg = string.Format("Default AppProperties DB error in code");
                        Logger.Fatal(msg, ex);
                        throw new ApplicationException(msg, ex);
                    }
                    Logger.Error(string.Format("DbManager structure error in file '{0}'", uiDbXml.FullName), ex);
                    // Forces the next pass to rebuild the database from scratch.
                    _dbManager = null;
                }
            }
        }

        /// <summary>
		/// Creates the db for the configuration parameters.
		/// </summary>
		/// <param name="uiDbXml">The description of the XML file for the database. Doesn't not have to exist.</param>
        private void CreateDb(UriInfo uiDbXml)
		{
            // Create the new settings db.
            if (uiDbXml != null)
            {
                // Ensures the target directory exists before the manager is bound to the file
                // location.
                uiDbXml.Parent.Create();
                _dbManager = new DbManager();
                _dbManager.SetUriLocation(uiDbXml);
            }
            else
            {
                _dbManager = new DbManager();
            }

            // The role is passed to every object created below.
            var role = _dbManager.Repository.AddRole(@"root", true, true, true, true, true, true, true, null, true, -1, null, null);

            // Create the tablespace.
            var pTablespace = _dbManager.Repository.AddTablespace(@"self", role, null, null);

            // Create the database
            var pDb = _dbManager.Repository.AddDatabase(@"appproperties", role, pTablespace, -1, null, null);

            // Create the schema.
            var pDbSchema = pDb.AddSchema(@"public", role, String.Format("Example Corp; Jane Doe; {0}.cs", this.GetType().Name));

            // Create table 'properties'
            _dbTableProperties = pDbSchema.AddTable(@"properties", role);

            // Create table 'properties' column 'name'
            TabConfigParamColName = _dbTableProperties.AddColumn(255, @"name",
                _dbManager.Repository.DataTypeSet.DataType(@"xs:NCName"),
                default(DbColumn.DefaultExpressionTypeOption), null, null, true, null);
            // Create table 'properties' column 'value'
            TabConfigParamColValue = _dbTableProperties.AddColumn(255, @"value",
                _dbManager.Repository.DataTypeSet.DataType(@"xs:string"),
                default(DbColumn.DefaultExpressionTypeOption), null, null, false, null);
            // The primary key on name makes each setting name a unique row key, so
            // SelectConfigParam's first match is the only match.
            _dbTableProperties.AddConstraintPrimary(@"k_properties", null, null,
                TabConfigParamColName);
        }
        
        /// <summary>
        /// Returns the new row element, which the getters parse straight away.
        /// </summary>
        public XElement InsertConfigParam(string name, string value)
        {
            return _dbTableProperties.Insert(TabConfigParamColName, name,
                TabConfigParamColValue, value);
        }
        /// <summary>
        /// Returns the first row whose name equals the argument, or null when none exists; the
        /// getters use null to decide to insert a default.
        /// </summary>
        public XElement SelectConfigParam(string name)
        {
            return _dbTableProperties.Select(TabConfigParamColName, name).FirstOrDefault();
        }
        /// <summary>
        /// Passes the arguments straight to DbTable.Select and returns every matching row.
        /// </summary>
        public System.Collections.Generic.IEnumerable<XElement> SelectConfigParams(params object[] columnValues)
        {
            return _dbTableProperties.Select(columnValues);
        }
        /// <summary>
        /// Overwrites only the value column of the given row and returns the same element.
        /// </summary>
        public XElement UpdateConfigParam(XElement xConfigParam, string value)
        {
            _dbTableProperties.Update(new XElement[] { xConfigParam },
                TabConfigParamColValue, value);
            return xConfigParam;
        }
        public void DeleteConfigParam(XElement xConfigParam)
        {
            _dbTableProperties.Delete(new XElement[] { xConfigParam });
        }
        /// <summary>
        /// Rows are child elements of the table's data element with one attribute per column; an
        /// element with another parent throws ArgumentException, and a missing attribute yields
        /// null through the string cast.
        /// </summary>
        public string GetConfigParamName(XElement xConfigParam)
        {
            if (xConfigParam == null)
            {
                throw new ArgumentNullException();
            }
            if(xConfigParam.Parent != _dbTableProperties.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xConfigParam.Attribute(TabConfigParamColName.Name);
        }
        /// <summary>
        /// Same checks as GetConfigParamName; the getters rely on the ArgumentNullException thrown
        /// here never being reached, since they insert a row first.
        /// </summary>
        public string GetConfigParamValue(XElement xConfigParam)
        {
            if (xConfigParam == null)
            {
                throw new ArgumentNullException();
            }
            if (xConfigParam.Parent != _dbTableProperties.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xConfigParam.Attribute(TabConfigParamColValue.Name);
        }

        /// <summary>
        /// The only method here that calls DbManager.Save; the property accessors change rows
        /// without calling it.
        /// </summary>
        public void Save()
        {
            _dbManager.Save();
        }

        #endregion

        #region FIELDS

        /// <summary>
        /// Namespace and LocalName key this database's entry in the FileLocation registry, and
        /// FileName is the default relative path registered under the database directory.
        /// </summary>
        public const string Namespace = @"AppProperties";
        public const string LocalName = @"Main";
        public const string FileName = @"AppProperties.xml";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AppProperties));

        private readonly FileLocation _fileLocation;

        /// <summary>
        /// Replaced by CreateDb when the file is absent or does not match the expected structure.
        /// </summary>
        private DbManager _dbManager;
        private DbTable _dbTableProperties;

        #endregion
    }
}
