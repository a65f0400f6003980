using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DbEmbedded;
using log4net;
using SharedLibrary.IO;
using SharedLibrary.Tool;

namespace UpdateManagerCtrl
{
    /// <summary>
    /// Text translate class
    /// </summary>
    public class TextTranslate
    {
        /// <summary>
        /// One logger for the class. Structure errors in the constructor are logged before falling
        /// back to a fresh database.
        /// </summary>
        static readonly ILog Logger =
            LogManager.GetLogger(typeof(TextTranslate));

        #region Constants declaration

        /// <summary>
        /// TextTranslate namespace in the UpdateManager file
        /// </summary>
        public const string Namespace = "TextTranslate";

        /// <summary>
        /// TextTranslate localname in the UpdateManager file
        /// </summary>
        public const string LocalName = "Main";

        /// <summary>
        /// Default Text translate file name
        /// </summary>
        public const string FileName = "TextTranslate.xml";

        #endregion Constants declaration

        #region Read only and constant fields declaration

        /// <summary>
        /// Used only in the constructor to resolve or register the database file location.
        /// </summary>
        private readonly FileLocation _fileLocation;

        #endregion Read only and constant fields declaration

        #region Members

        #region private

        private DbManager _dbManager;

        /// <summary>
        /// These three references and the column properties are reassigned together by CreateDb,
        /// the constructor check and RefreshFromFile. They must always refer to the current
        /// _dbManager.
        /// </summary>
        private DbTable _dbTableTranslang;
        private DbTable _dbTableTransentity;
        private DbTable _dbTableTranstext;

        #endregion private

        #region public

        /// <summary>
        /// Database URI 
        /// </summary>
        public UriInfo UriLocation
        {
            get
            {
                // Valid only while _dbManager is set. The constructor either assigns it or throws.
                return _dbManager.UriLocation;
            }
        }

        /// <summary>
        /// 'translate.public.trans_lang' table' column 'code'
        /// </summary>
        public DbColumn TabTranslangColCode
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_lang' table' column 'englishname'
        /// </summary>
        public DbColumn TabTranslangColEnglishname
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_lang' table' column 'nativename'
        /// </summary>
        public DbColumn TabTranslangColNativename
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_entity' table' column 'id'
        /// </summary>
        public DbColumn TabTransentityColId
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_entity' table' column 'idstring'
        /// </summary>
        public DbColumn TabTransentityColIdstring
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_entity' table' column 'ref_entity'
        /// </summary>
        public DbColumn TabTransentityColRefEntity
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_entity' table' column 'location'
        /// </summary>
        public DbColumn TabTransentityColLocation
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_entity' table' column 'comment'
        /// </summary>
        public DbColumn TabTransentityColComment
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_text' table' column 'id'
        /// </summary>
        public DbColumn TabTranstextColId
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_text' table' column 'ref_entity'
        /// </summary>
        public DbColumn TabTranstextColRefEntity
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_text' table' column 'ref_author'
        /// </summary>
        public DbColumn TabTranstextColRefAuthor
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_text' table' column 'lang'
        /// </summary>
        public DbColumn TabTranstextColLang
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_text' table' column 'selected'
        /// </summary>
        public DbColumn TabTranstextColSelected
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_text' table' column 'context'
        /// </summary>
        public DbColumn TabTranstextColContext
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_text' table' column 'text'
        /// </summary>
        public DbColumn TabTranstextColText
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_text' table' column 'comment'
        /// </summary>
        public DbColumn TabTranstextColComment
        {
            get;
            private set;
        }

        /// <summary>
        /// 'translate.public.trans_text' table' column 'ref_ext'
        /// </summary>
        public DbColumn TabTranstextColRefExt
        {
            get;
            private set;
        }

        /// <summary>
        /// DbManager version (structure version)
        /// </summary>
        public VersionEx DbVersion
        {
            get
            {
                // Reads from the current manager, so it changes after RefreshFromFile.
                return _dbManager.Repository.StructureVersion;
            }
        }

        /// <summary>
        /// Arrival default language
        /// </summary>
        public readonly CultureInfo DefaultCultureInfo;

        #endregion public

        #endregion Members

        #region Constructors and destructor

        /// <summary>
        /// <see cref="TextTranslate"/> default constructor
        /// </summary>
        /// <param name="defaultCultureInfo">
        /// Default choosen culture info
        /// </param>
        /// <param name="fileLocation">
        /// <see cref="FileLocation"/> where to find the file location
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// When <paramref name="fileLocation"/> is <see langword="null"/>
        /// </exception>
        public TextTranslate(CultureInfo defaultCultureInfo, FileLocation fileLocation)
        {
            // A null culture makes the invariant culture the default, so GetText then falls back
            // to the invariant row alone.
            if (defaultCultureInfo == null)
            {
                defaultCultureInfo = CultureInfo.InvariantCulture;
            }

            // The location is needed to resolve the database file path, so there is no fallback.
            if (fileLocation == null)
            {
                throw new ArgumentNullException("fileLocation");
            }

            _fileLocation = fileLocation;

            //
            // load index from file if exist
            //
            UriInfo uiDbXml;
            XElement xE = null;
            // select the file pointed in the config file or the predefined one
            // and/or create it
            try
            {
                xE = _fileLocation.SelectLocationFromNamespaceLocalname(
                    Namespace,
                    LocalName);
                // No entry exists for this namespace and local name, so one is registered pointing
                // at FileName, relative to the database directory.
                if (xE == null)
                {
                    // create default section file
                    Uri uri = new Uri(FileName, UriKind.Relative);
                    xE = _fileLocation.InsertLocation(
                        Namespace,
                        LocalName,
                        _fileLocation.DatabaseDirectory,
                        uri);
                }
                // If resolving the location throws, the catch below registers a new default entry.
                // An exception raised there is not caught and leaves the constructor.
                uiDbXml = _fileLocation.GetAbsoluteUri(xE);
            }
            catch (Exception ex)
            {
                // xE is still null when SelectLocationFromNamespaceLocalname or InsertLocation
                // threw, so only the keys can be logged. Otherwise the stored location details are
                // logged too.
                if (xE == null)
                {
                    Logger.Error(
                        string.Format(
                            "File path error namespace=\"{0}\" localname=\"{1}\"",
                            Namespace,
                            LocalName),
                        ex);
                }
                else
                {
                    Logger.Error(
                        string.Format(
                            "File path error "
                            + "namespace=\"{0}\" localname=\"{1}\" "
                            + "base=\"{2}\" basenamespace=\"{3}\" baselocalname=\"{4}\" "
                            + "uri=\"{5}\"",
                            Namespace,
                            LocalName,
                            _fileLocation.GetBaseLocation(xE),
                            _fileLocation.GetBaseNamespace(xE),
                            _fileLocation.GetBaseLocation(xE),
                            _fileLocation.GetUri(xE)),
                        ex);
                }
                // Falls back to FileName in the database directory, as in the missing-entry case
                // above.
                Uri uri = new Uri(FileName, UriKind.Relative);
                xE = _fileLocation.InsertLocation(
                    Namespace,
                    LocalName,
                    _fileLocation.DatabaseDirectory,
                    uri);
                uiDbXml = _fileLocation.GetAbsoluteUri(xE);
            }

            // if the file exist then load it in a new DbManager
            if (uiDbXml.Exists)
            {
                try
                {
                    // A file that cannot be opened leaves _dbManager null, and the loop below then
                    // builds a fresh database at the same path.
                    _dbManager = new DbManager(uiDbXml);
                }
                catch (Exception ex)
                {
                    Logger.Error(
                        string.Format(
                            "Exception when DbManager open the file '{0}'",
                            uiDbXml.FullName),
                        ex);
                }
            }

            // If the file dont exist or have the expected format
            // (Error when update the database), create
            // the default structure of the TextTranslate database in memory
            bool fCreate = false;
            // Runs at most twice. A load whose structure check fails clears _dbManager and goes
            // round again, which forces CreateDb. A failure after CreateDb sets fCreate and
            // throws, so the loop cannot spin.
            while (true)
            {
                try
                {
                    // Builds a fresh structure when the file is missing, when opening it threw, or
                    // when an earlier pass rejected its structure.
                    if (!uiDbXml.Exists || _dbManager == null)
                    {
                        fCreate = true;
                        CreateDb(uiDbXml);
                    }

                    //
                    // Check the structure
                    //
                    _dbTableTranslang = _dbManager.Repository.Database("translate").Schema("public").Table("trans_lang");
                    TabTranslangColCode = _dbTableTranslang.Column("code");
                    TabTranslangColEnglishname = _dbTableTranslang.Column("englishname");
                    TabTranslangColNativename = _dbTableTranslang.Column("nativename");

                    _dbTableTransentity = _dbManager.Repository.Database("translate").Schema("public").Table("trans_entity");
                    TabTransentityColId = _dbTableTransentity.Column("id");
                    TabTransentityColIdstring = _dbTableTransentity.Column("idstring");
                    TabTransentityColRefEntity = _dbTableTransentity.Column("ref_entity");
                    TabTransentityColLocation = _dbTableTransentity.Column("location");
                    TabTransentityColComment = _dbTableTransentity.Column("comment");

                    _dbTableTranstext = _dbManager.Repository.Database("translate").Schema("public").Table("trans_text");
                    TabTranstextColId = _dbTableTranstext.Column("id");
                    TabTranstextColRefEntity = _dbTableTranstext.Column("ref_entity");
                    TabTranstextColRefAuthor = _dbTableTranstext.Column("ref_author");
                    TabTranstextColLang = _dbTableTranstext.Column("lang");
                    TabTranstextColSelected = _dbTableTranstext.Column("selected");
                    TabTranstextColContext = _dbTableTranstext.Column("context");
                    TabTranstextColText = _dbTableTranstext.Column("text");
                    TabTranstextColComment = _dbTableTranstext.Column("comment");
                    TabTranstextColRefExt = _dbTableTranstext.Column("ref_ext");

                    // The lookups above must return null for a missing table or column for this
                    // check to catch them. An exception thrown by a lookup goes to the same catch
                    // block, so both cases are handled alike.
                    if (
                        _dbTableTranslang == null
                        || TabTranslangColCode == null
                        || TabTranslangColEnglishname == null
                        || TabTranslangColNativename == null

                        || _dbTableTransentity == null
                        || TabTransentityColId == null
                        || TabTransentityColIdstring == null
                        || TabTransentityColRefEntity == null
                        || TabTransentityColLocation == null
                        || TabTransentityColComment == null

                        || _dbTableTranstext == null
                        || TabTranstextColId == null
                        || TabTranstextColRefEntity == null
                        || TabTranstextColRefAuthor == null
                        || TabTranstextColLang == null
                        || TabTranstextColSelected == null
                        || TabTranstextColContext == null
                        || TabTranstextColText == null
                        || TabTranstextColComment == null
                        || TabTranstextColRefExt == null
                        )
                    {
                        throw new FileLoadException("The database structure dont' match the expected structure. File content error.");
                    }
                }
                catch (Exception ex)
                {
                    // If the structure CreateDb has just built fails this check, a retry would
                    // build the same thing again. The error is fatal and leaves the constructor.
                    if (fCreate)
                    {
                        string sEx = string.Format("Default TextTranslate DB error in code");
                        Logger.Fatal(sEx, ex);
                        throw new ApplicationException(sEx, ex);
                    }
                    Logger.Error(
                        string.Format(
                            "DbManager structure error in file '{0}'",
                            uiDbXml.FullName),
                        ex);
                    // Forgets the rejected file content so the next pass builds a new structure at
                    // the same location.
                    _dbManager = null;
                    // Retries with fCreate still false, so this path is taken only for a loaded
                    // file, never for a created one.
                    continue;
                }
                break;
            }

            // if the database was created in memory there is no any culture info in it,
            //  add them
            if (!SelectTranslang(TabTranslangColCode, CultureInfo.InvariantCulture.Name).Any())
            {
                Logger.Warn("Add the missing default lang CultureInfo.InvariantCulture into translang table");
                InsertTranslang(CultureInfo.InvariantCulture);
            }

            // Reference comparison against the shared invariant instance skips the insert for it,
            // because the previous step already guarantees that row. An equal culture held in
            // another instance is found by the lookup, so it is not inserted twice.
            if (defaultCultureInfo != CultureInfo.InvariantCulture && SelectTranslangFromCode(defaultCultureInfo) == null)
            {
                Logger.WarnFormat("Add the missing default lang '{0}' into translang table", defaultCultureInfo.Name);
                InsertTranslang(defaultCultureInfo);
            }

            // Assigned only after the database holds both the invariant row and the
            // default-language row. GetText relies on that.
            DefaultCultureInfo = defaultCultureInfo;
        }

        /// <summary>
        /// Create the default structure of the TextTranslate database
        /// </summary>
        /// <param name="uiDbXml">
        /// file <see cref="UriInfo"/> in which to save the database
        /// can be <see langword="null"/> if file is not wanted
        /// </param>
        private void CreateDb(UriInfo uiDbXml)
        {
            //
            // create database from scratch
            //
            if (uiDbXml != null)
            {
                // Create the file directory
                uiDbXml.Parent.Create();
                // Initialize DbManager
                _dbManager = new DbManager();
                // set the file on it and overwrite the existing file
                _dbManager.SetUriLocation(uiDbXml);
            }
            else
            {
                // Initialize DbManager
                _dbManager = new DbManager();
            }

            // Add the root role (username)
            DbRole dbRoleRoot =
                _dbManager.Repository.AddRole(
                    "root",
                    true,
                    true,
                    true,
                    true,
                    true,
                    true,
                    true,
                    null,
                    true,
                    -1,
                    null,
                    null);

            // Create self tablespace
            DbTablespace dbTablespaceSelf =
                _dbManager.Repository.AddTablespace(
                    "self",
                    dbRoleRoot,
                    null);

            // Create translate database
            DbSchema dbSchemaPublic =
                _dbManager.Repository.AddDatabase(
                    "translate",
                    dbRoleRoot,
                    dbTablespaceSelf,
                    -1,
                    null,
                    null).AddSchema(
                        "public",
                        dbRoleRoot,
                        string.Format(
                            "{0}; {1}; TextTranslateCtrl.cs",
                            "Sample Industries Ltd",
                            "Jane Doe, John Roe"));

            // Create table trans_entity' sequence
            DbSequence dbSequenceTransEntityId =
                dbSchemaPublic.AddSequence(
                    "seq_trans_entity_id",
                    dbRoleRoot,
                    1,
                    1,
                    1,
                    long.MaxValue,
                    1,
                    false);

            // Create table  trans_text' sequence
            DbSequence dbSequenceTransTextId =
                dbSchemaPublic.AddSequence(
                    "seq_trans_text_id",
                    dbRoleRoot,
                    1,
                    1,
                    1,
                    long.MaxValue,
                    1,
                    false);

            // Create tables

            XElement xXmlDataTypeCulture = XElement.Parse(
                @"<xs:simpleType name=""culture"" xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
                    <xs:union memberTypes=""xs:language"">
                        <xs:simpleType>
                            <xs:restriction base=""xs:string"">
                                <xs:length value=""0"" />
                            </xs:restriction>
                        </xs:simpleType>
                    </xs:union>
                </xs:simpleType>");
            // The parsed element's last attribute is the xmlns:xs declaration, so this drops only
            // that declaration. Element names already carry the schema namespace from parsing, so
            // the type keeps its "name" attribute and its union content.
            xXmlDataTypeCulture.LastAttribute.Remove();
            _dbManager.Repository.AddXmlDataType(
                xXmlDataTypeCulture);

            // tab trans_lang

            _dbTableTranslang = dbSchemaPublic.AddTable("trans_lang", dbRoleRoot, null);

            // The "culture" type accepts either an xs:language value or the empty string. The
            // invariant culture's Name is the empty string, so it can be stored as a code.
            TabTranslangColCode = _dbTableTranslang.AddColumn(
                255,
                "code",
                _dbManager.Repository.DataTypeSet.DataType("culture"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                true);

            TabTranslangColEnglishname = _dbTableTranslang.AddColumn(
                255,
                "englishname",
                _dbManager.Repository.DataTypeSet.DataType("xs:string"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                true);

            TabTranslangColNativename = _dbTableTranslang.AddColumn(
                255,
                "nativename",
                _dbManager.Repository.DataTypeSet.DataType("xs:string"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                true);

            // The primary key on code allows only one row per culture name. That is why the
            // constructor, RefreshFromFile and AddCultureInfo look the code up before inserting.
            DbConstraint dbConstraintKtranslangCode = _dbTableTranslang.AddConstraintPrimary(
                "k_trans_lang_code", null, null, TabTranslangColCode);

            // tab trans_entity

            _dbTableTransentity = dbSchemaPublic.AddTable("trans_entity", dbRoleRoot, null);

            // With NextSequenceFirst, ids come from seq_trans_entity_id, which starts at 1 and
            // steps by 1. The InsertTransentity overload without an id relies on this.
            TabTransentityColId = _dbTableTransentity.AddColumn(
                255, "id",
                _dbManager.Repository.DataTypeSet.DataType("xs:long"),
                DbColumn.DefaultExpressionTypeOption.NextSequenceFirst,
                null,
                dbSequenceTransEntityId,
                true);

            // ref_entity is optional. A null value ends the parent chain that GetText follows.
            TabTransentityColRefEntity = _dbTableTransentity.AddColumn(
                255,
                "ref_entity",
                _dbManager.Repository.DataTypeSet.DataType("xs:long"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                false);

            TabTransentityColIdstring = _dbTableTransentity.AddColumn(
                255,
                "idstring",
                _dbManager.Repository.DataTypeSet.DataType("xs:string"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                false);

            TabTransentityColLocation = _dbTableTransentity.AddColumn(
                255,
                "location",
                _dbManager.Repository.DataTypeSet.DataType("xs:string"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                false);

            TabTransentityColComment = _dbTableTransentity.AddColumn(
                255,
                "comment",
                _dbManager.Repository.DataTypeSet.DataType("xs:string"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                false);

            DbConstraint dbConstraintKtransentityId = _dbTableTransentity.AddConstraintPrimary(
                "k_trans_entity_id",
                null,
                null,
                TabTransentityColId);

            // idstring is unique, so SelectTransentityFromIdstring returns at most one entity and
            // GetSetText can use it as the lookup key.
            _dbTableTransentity.AddConstraintUnique(
                "u_trans_entity_idstring",
                null,
                null,
                TabTransentityColIdstring);

            // tab trans_text

            _dbTableTranstext = dbSchemaPublic.AddTable("trans_text", dbRoleRoot, null);

            TabTranstextColId = _dbTableTranstext.AddColumn(
                255,
                "id",
                _dbManager.Repository.DataTypeSet.DataType("xs:long"),
                DbColumn.DefaultExpressionTypeOption.NextSequenceFirst,
                null,
                dbSequenceTransTextId,
                true);

            TabTranstextColRefEntity = _dbTableTranstext.AddColumn(
                255,
                "ref_entity",
                _dbManager.Repository.DataTypeSet.DataType("xs:long"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                true);

            TabTranstextColRefAuthor = _dbTableTranstext.AddColumn(
                255,
                "ref_author",
                _dbManager.Repository.DataTypeSet.DataType("xs:long"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                true);

            // lang uses the same culture type as trans_lang.code, so the invariant culture's empty
            // name is valid here as well.
            TabTranstextColLang = _dbTableTranstext.AddColumn(
                255,
                "lang",
                _dbManager.Repository.DataTypeSet.DataType("culture"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                true);

            TabTranstextColSelected = _dbTableTranstext.AddColumn(
                255,
                "selected",
                _dbManager.Repository.DataTypeSet.DataType("xs:int"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                true);

            TabTranstextColContext = _dbTableTranstext.AddColumn(
                255,
                "context",
                _dbManager.Repository.DataTypeSet.DataType("xs:string"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                true);

            TabTranstextColText = _dbTableTranstext.AddColumn(
                255,
                "text",
                _dbManager.Repository.DataTypeSet.DataType("xs:string"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                true);

            TabTranstextColComment = _dbTableTranstext.AddColumn(
                255,
                "comment",
                _dbManager.Repository.DataTypeSet.DataType("xs:string"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                false);

            TabTranstextColRefExt = _dbTableTranstext.AddColumn(
                255,
                "ref_ext",
                _dbManager.Repository.DataTypeSet.DataType("xs:string"),
                DbColumn.DefaultExpressionTypeOption.XmlLibrary,
                null,
                null,
                false);

            DbConstraint dbConstraintKtranstextId = _dbTableTranstext.AddConstraintPrimary(
                "k_trans_text_id",
                null,
                null,
                TabTranstextColId);

            // Only one text per entity, language and context. Several texts of one entity and
            // language therefore differ by context.
            _dbTableTranstext.AddConstraintUnique(
                "u_ref_entity_lang_context",
                null,
                null,
                TabTranstextColRefEntity,
                TabTranstextColLang,
                TabTranstextColContext);

            // A self-reference. ref_entity must hold an existing trans_entity id, which GetText
            // uses as the fallback parent.
            _dbTableTransentity.AddConstraintForeign(
                "r_entity_ref_entity_ref_trans_entity_id",
                null,
                dbConstraintKtransentityId,
                DbConstraint.MatchOption.None,
                null,
                null,
                TabTransentityColRefEntity);

            // A text's language must already exist in trans_lang before the text is inserted.
            _dbTableTranstext.AddConstraintForeign(
                "r_lang_ref_trans_lang_code",
                null,
                dbConstraintKtranslangCode,
                DbConstraint.MatchOption.None,
                null,
                null,
                TabTranstextColLang);

            // A text must point to an existing entity. This is why InsertTranstext takes the
            // entity row rather than a raw id.
            _dbTableTranstext.AddConstraintForeign(
                "r_text_ref_entity_ref_trans_entity_id",
                null,
                dbConstraintKtransentityId,
                DbConstraint.MatchOption.None,
                null,
                null,
                TabTranstextColRefEntity);
        }

        #endregion Constructors and destructor

        #region Events

        /// <summary>
        /// Report that the data has been reloaded from the file
        /// </summary>
        public event EventHandler Refreshed;

        #endregion Events

        #region Methods

        #region Data management methods

        #region General

        /// <summary>
        /// Refresh all the data from the already opened files stream
        /// </summary>
        /// <exception cref="FileNotFoundException">
        /// When the database file 
        /// <see cref="DbManager.UriLocation"/> does not exist anymore
        /// </exception>
        public void RefreshFromFile()
        {
            // Reloads from the path of the current manager. A deleted file throws here instead of
            // replacing the in-memory data with an empty database.
            if (!UriLocation.Exists)
            {
                throw new FileNotFoundException();
            }

            // Replaces the whole in-memory tree. Rows obtained before this call belong to the old
            // tree, so the getters reject them with ArgumentException.
            _dbManager = new DbManager(UriLocation);

            //
            // Check the structure
            //
            _dbTableTranslang = _dbManager.Repository.Database("translate").Schema("public").Table("trans_lang");
            TabTranslangColCode = _dbTableTranslang.Column("code");
            TabTranslangColEnglishname = _dbTableTranslang.Column("englishname");
            TabTranslangColNativename = _dbTableTranslang.Column("nativename");

            _dbTableTransentity = _dbManager.Repository.Database("translate").Schema("public").Table("trans_entity");
            TabTransentityColId = _dbTableTransentity.Column("id");
            TabTransentityColIdstring = _dbTableTransentity.Column("idstring");
            TabTransentityColRefEntity = _dbTableTransentity.Column("ref_entity");
            TabTransentityColLocation = _dbTableTransentity.Column("location");
            TabTransentityColComment = _dbTableTransentity.Column("comment");

            _dbTableTranstext = _dbManager.Repository.Database("translate").Schema("public").Table("trans_text");
            TabTranstextColId = _dbTableTranstext.Column("id");
            TabTranstextColRefEntity = _dbTableTranstext.Column("ref_entity");
            TabTranstextColRefAuthor = _dbTableTranstext.Column("ref_author");
            TabTranstextColLang = _dbTableTranstext.Column("lang");
            TabTranstextColSelected = _dbTableTranstext.Column("selected");
            TabTranstextColContext = _dbTableTranstext.Column("context");
            TabTranstextColText = _dbTableTranstext.Column("text");
            TabTranstextColComment = _dbTableTranstext.Column("comment");
            TabTranstextColRefExt = _dbTableTranstext.Column("ref_ext");

            // if the database was created in memory there is no any culture info in it,
            //  add them
            if (!SelectTranslang(TabTranslangColCode, CultureInfo.InvariantCulture.Name).Any())
            {
                InsertTranslang(CultureInfo.InvariantCulture);
            }

            // The default language is re-added if the reloaded file lacks it. When the default is
            // the invariant culture, the lookup finds the row added just above.
            if (SelectTranslangFromCode(DefaultCultureInfo) == null)
            {
                InsertTranslang(DefaultCultureInfo);
            }

            //
            // Report
            //
            if (Refreshed != null)
            {
                // Raised only after the tables, columns and default language rows have been
                // restored, so handlers can query at once.
                Refreshed(this, new EventArgs());
            }

        }

        #endregion General

        #region Table trans_lang

        /// <summary>
        /// insert in the trans_lang table all the values
        /// </summary>
        /// <param name="cultureInfo">
        /// lang decription
        /// </param>
        public XElement InsertTranslang(CultureInfo cultureInfo)
        {
            // Stores the culture's Name as the key and its English and native names as labels. A
            // duplicate code is rejected by the primary key.
            return _dbTableTranslang.Insert(
                TabTranslangColCode, cultureInfo.Name,
                TabTranslangColEnglishname, cultureInfo.EnglishName,
                TabTranslangColNativename, cultureInfo.NativeName);
        }

        /// <summary>
        /// select a lang using her code
        /// </summary>
        public XElement SelectTranslangFromCode(CultureInfo cultureInfo)
        {
            return _dbTableTranslang.Select(
                TabTranslangColCode, cultureInfo.Name).FirstOrDefault();
        }

        /// <summary>
        /// select a lang using her code or english or native name
        /// </summary>
        public XElement SelectTranslangFromCode(string code)
        {
            // Tries the code first, then the English name, then the native name. A string that is
            // one language's code and another's name resolves to the code.
            XElement xLang =
                _dbTableTranslang.Select(
                    TabTranslangColCode, code).FirstOrDefault();
            if (xLang != null)
            {
                return xLang;
            }

            xLang =
                _dbTableTranslang.Select(
                    TabTranslangColEnglishname, code).FirstOrDefault();
            if (xLang != null)
            {
                return xLang;
            }

            xLang =
                _dbTableTranslang.Select(
                    TabTranslangColNativename, code).FirstOrDefault();
            return xLang;
        }

        /// <summary>
        /// Search some couples of column-value in tuples
        /// </summary>
        /// <param name="aColumnsValues">
        /// Odd index element indicate the column.
        /// Even index element (! array of objects) indicate the values of the precedent column.
        /// If even element is an array then the search will match any of the contents
        /// </param>
        /// <returns>
        /// tuple
        /// </returns>
        /// <exception cref="ArgumentException">
        /// When aColumnsValues is empty or the element of index modulo 2 = 0 is not a <see cref="DbColumn"/>.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// When aColumnsValues is null.
        /// </exception>
        public IEnumerable<XElement> SelectTranslang(params object[] aColumnsValues)
        {
            return _dbTableTranslang.Select(aColumnsValues);
        }


        /// <summary>
        /// Update a trans lang to change the language
        /// </summary>
        public XElement UpdateTranslang(XElement xTranslang, CultureInfo cultureInfo)
        {
            _dbTableTranslang.Update(new[] { xTranslang }, TabTranslangColCode, cultureInfo.Name);
            return xTranslang;
        }

        /// <summary>
        /// Update the given tuples of the 'trans_lang' table
        /// </summary>
        public IEnumerable<XElement> UpdateTranslang(IEnumerable<XElement> xTuples, params object[] aColumnsValues)
        {
            return _dbTableTranslang.Update(xTuples, aColumnsValues);
        }

        /// <summary>
        /// Delete an element from the 'trans_lang' table
        /// </summary>
        public XElement DeleteTranslang(XElement xTranslang)
        {
            _dbTableTranslang.Delete(new[] { xTranslang });
            return xTranslang;
        }

        /// <summary>
        /// Gives a translang xelement and get the code
        /// </summary>
        /// <param name="xTranslang">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// Country code
        /// </returns>
        public string GetTranslangCode(XElement xTranslang)
        {
            if (xTranslang == null)
            {

                throw new ArgumentNullException();
            }
            // A row must be a direct child of this table's current data element. Detached rows,
            // rows of another table and rows from before RefreshFromFile are rejected.
            if (xTranslang.Parent != _dbTableTranslang.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTranslang.Attribute(TabTranslangColCode.Name);
        }

        /// <summary>
        /// Gives a translang xelement and get the english language name
        /// </summary>
        /// <param name="xTranslang">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// english language name
        /// </returns>
        public string GetTranslangEnglishname(XElement xTranslang)
        {
            if (xTranslang == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranslang.Parent != _dbTableTranslang.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTranslang.Attribute(TabTranslangColEnglishname.Name);
        }

        /// <summary>
        /// Gives a translang xelement and get the native language name
        /// </summary>
        /// <param name="xTranslang">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// native language name
        /// </returns>
        public string GetTranslangNativename(XElement xTranslang)
        {
            if (xTranslang == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranslang.Parent != _dbTableTranslang.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTranslang.Attribute(TabTranslangColNativename.Name);
        }

        /// <summary>
        /// Get trans_text lang code from trans_lang table
        /// </summary>
        /// <param name="xTranstext">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// <see cref="XElement"/> from trans_lang table
        /// </returns>
        public XElement GetTranslangFromTranstextLang(XElement xTranstext)
        {
            if (xTranstext == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranstext.Parent != _dbTableTranstext.XDataTable)
            {
                throw new ArgumentException();
            }

            // The text's lang is looked up first as a code. The name fallbacks in
            // SelectTranslangFromCode apply only if no code matches.
            return SelectTranslangFromCode((string)
                xTranstext.Attribute(TabTranstextColLang.Name));
        }

        #endregion Table trans_lang

        #region Table trans_entity

        /// <summary>
        /// Insert in the trans_entity table
        /// </summary>
        /// <param name="id">entity id</param>
        public XElement InsertTransentity(long id, string idstring, XElement refEntity, string location, string comment)
        {
            // The parent is stored by its id string. GetTransentityId throws unless refEntity is a
            // current trans_entity row.
            string refId = null;
            if (refEntity != null)
            {
                refId = GetTransentityId(refEntity);
            }
            // An explicit id bypasses the sequence. The primary key rejects an id that is already
            // used.
            return _dbTableTransentity.Insert(
                TabTransentityColId, id,
                TabTransentityColIdstring, idstring,
                TabTransentityColRefEntity, refId,
                TabTransentityColLocation, location,
                TabTransentityColComment, comment);
        }

        /// <summary>
        /// Insert in the trans_entity table, the next id being automatic
        /// </summary>
        public XElement InsertTransentity(string idstring, XElement refEntity, string location, string comment)
        {
            string refId = null;
            if (refEntity != null)
            {
                refId = GetTransentityId(refEntity);
            }
            return _dbTableTransentity.Insert(
                TabTransentityColIdstring, idstring,
                TabTransentityColRefEntity, refId,
                TabTransentityColLocation, location,
                TabTransentityColComment, comment);
        }

        /// <summary>
        /// Select a transentity from it's id in the table trans_entity
        /// </summary>
        /// <returns>
        /// <see cref="XElement"/>
        /// </returns>
        public XElement SelectTransentityFromId(string id)
        {
            XElement xEnt =
                _dbTableTransentity.Select(
                    TabTransentityColId, id).FirstOrDefault();
            return xEnt;
        }

        /// <summary>
        /// Select a transentity from it's id string in the table trans_entity
        /// </summary>
        /// <returns>
        /// <see cref="XElement"/>
        /// </returns>
        public XElement SelectTransentityFromIdstring(string idstring)
        {
            XElement xEnt =
                _dbTableTransentity.Select(
                    TabTransentityColIdstring, idstring).FirstOrDefault();
            return xEnt;
        }

        /// <summary>
        /// Search some couples of column-value in tuples
        /// </summary>
        /// <param name="aColumnsValues">
        /// Odd index element indicate the column.
        /// Even index element (! array of objects) indicate the values of the precedent column.
        /// If even element is an array then the search will match any of the contents
        /// </param>
        /// <returns>
        /// tuple
        /// </returns>
        /// <exception cref="ArgumentException">
        /// When aColumnsValues is empty or the element of index modulo 2 = 0 is not a <see cref="DbColumn"/>.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// When aColumnsValues is null.
        /// </exception>
        public IEnumerable<XElement> SelectTransentity(params object[] aColumnsValues)
        {
            IEnumerable<XElement> xTransents =
                _dbTableTransentity.Select(aColumnsValues);
            return xTransents;
        }

        /// <summary>
        /// Update a tuple of the trans_entity table
        /// </summary>
        public XElement UpdateTransentity(XElement xTransentity, string idstring, XElement refEntity, string locations, string comment)
        {
            // Passing null for refEntity clears the parent link rather than keeping the old one.
            string refId = null;
            if (refEntity != null)
            {
                refId = GetTransentityId(refEntity);
            }
            _dbTableTransentity.Update(
                new[] { xTransentity },
                TabTransentityColIdstring, idstring,
                TabTransentityColRefEntity, refId,
                TabTransentityColLocation, locations,
                TabTransentityColComment, comment);
            return xTransentity;
        }

        /// <summary>
        /// Update the given tuples of the 'trans_entity' table
        /// </summary>
        public IEnumerable<XElement> UpdateTransentity(IEnumerable<XElement> xTuples, params object[] aColumnsValues)
        {
            return _dbTableTransentity.Update(xTuples, aColumnsValues);
        }

        /// <summary>
        /// Delete an element from the 'trans_entity' table
        /// </summary>
        public XElement DeleteTransentity(XElement xTransentity)
        {
            _dbTableTransentity.Delete(new[] { xTransentity });
            return xTransentity;
        }

        /// <summary>
        /// Gives a transenity xelement and get the enitity id sequence
        /// </summary>
        /// <param name="xTransentity">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// id string
        /// </returns>
        public string GetTransentityId(XElement xTransentity)
        {
            if (xTransentity == null)
            {

                throw new ArgumentNullException();
            }
            if (xTransentity.Parent != _dbTableTransentity.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTransentity.Attribute(TabTransentityColId.Name);
        }

        /// <summary>
        /// Gives a transenity xelement and get the enitity idstring
        /// </summary>
        /// <param name="xTransentity">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// id string
        /// </returns>
        public string GetTransentityIdstring(XElement xTransentity)
        {
            if (xTransentity == null)
            {

                throw new ArgumentNullException();
            }
            if (xTransentity.Parent != _dbTableTransentity.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTransentity.Attribute(TabTransentityColIdstring.Name);
        }

        /// <summary>
        /// Get refEntity of transentity
        /// </summary>
        /// <param name="xTransentity">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// id of the referenced entity
        /// </returns>
        public string GetTransentityRefEntity(XElement xTransentity)
        {
            if (xTransentity == null)
            {

                throw new ArgumentNullException();
            }
            if (xTransentity.Parent != _dbTableTransentity.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTransentity.Attribute(TabTransentityColRefEntity.Name);
        }

        /// <summary>
        /// Get location of transentity
        /// </summary>
        /// <param name="xTransentity">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// location
        /// </returns>
        public string GetTransentityLocation(XElement xTransentity)
        {
            if (xTransentity == null)
            {

                throw new ArgumentNullException();
            }
            if (xTransentity.Parent != _dbTableTransentity.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTransentity.Attribute(TabTransentityColLocation.Name);
        }

        /// <summary>
        /// Get comment of transentity
        /// </summary>
        /// <param name="xTransentity">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// comment
        /// </returns>
        public string GetTransentityComment(XElement xTransentity)
        {
            if (xTransentity == null)
            {

                throw new ArgumentNullException();
            }
            if (xTransentity.Parent != _dbTableTransentity.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTransentity.Attribute(TabTransentityColComment.Name);
        }

        /// <summary>
        /// Select the entity refered in the transentity
        /// </summary>
        /// <param name="xTransentity">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// <see cref="XElement"/>
        /// </returns>
        public XElement GetTransentityFromTransentityRefEntity(XElement xTransentity)
        {
            if (xTransentity == null)
            {

                throw new ArgumentNullException();
            }
            if (xTransentity.Parent != _dbTableTransentity.XDataTable)
            {
                throw new ArgumentException();
            }
            string szId = GetTransentityRefEntity(xTransentity);
            // An entity without ref_entity has no parent, so null is returned without a lookup.
            if (szId == null)
            {
                return null;
            }
            return SelectTransentityFromId(szId);
        }

        /// <summary>
        /// Select the entity refered in the transtext
        /// </summary>
        /// <param name="xTranstext">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// <see cref="XElement"/>
        /// </returns>
        public XElement GetTransentityFromTranstextRefEntity(XElement xTranstext)
        {
            if (xTranstext == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranstext.Parent != _dbTableTranstext.XDataTable)
            {
                throw new ArgumentException();
            }

            return SelectTransentityFromId(GetTranstextRefEntity(xTranstext));
        }

        /// <summary>
        /// Gives the entities using their RefEntity relation with the given entity
        /// (<see cref="GetTransentityRefEntity"/>)
        /// </summary>
        /// <param name="xTransentity">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// Select from the transentity table where refentity equal its id
        /// </returns>
        public IEnumerable<XElement> GetTransentityRelateRefEntity(XElement xTransentity)
        {
            if (xTransentity == null)
            {

                throw new ArgumentNullException();
            }
            if (xTransentity.Parent != _dbTableTransentity.XDataTable)
            {
                throw new ArgumentException();
            }

            // Lists the children, meaning entities whose ref_entity holds this entity's id.
            return SelectTransentity(TabTransentityColRefEntity, GetTransentityId(xTransentity));
        }

        #endregion Table trans_entity

        #region Table trans_text

        /// <summary>
        /// Insert in the trans_text table
        /// </summary>
        /// <param name="refEntity">
        /// <see cref="XElement"/>
        /// </param>
        /// <param name="selected">
        /// 0: not selectable
        /// -1: selectable
        /// 1: selectable and seleted
        /// </param>
        public XElement InsertTranstext(XElement refEntity, XElement refLang, int selected, string context, string text, string comment, string refExt)
        {
            // Convert parameters for the database
            string refEntityId = GetTransentityId(refEntity);
            // Both conversions throw ArgumentException unless the rows belong to trans_entity and
            // trans_lang. Only rows from this instance's current tables can be passed.
            string refLangCode = GetTranslangCode(refLang);

            // this flag indication a change in the selected field of a tuple has to be saved
            int selectedOri = selected;
            // if the new text has to be selectable and selected but no text are already selectable
            if (selected == 0)
            {
                // Looks at all texts of this entity in this language, whatever their context.
                // Selected 0 becomes 1 only for the first text, so every entity and language pair
                // keeps at least one selectable text.
                if (!_dbTableTranstext.Select(
                        TabTranstextColRefEntity, refEntityId,
                        TabTranstextColLang, refLangCode).Any())
                {
                    // this __IS__ the first text of the entity, in the given lamnguage
                    selected = 1;
                }
                else
                {
                    // the new text is not selectable, the existing texts keep their selected field
                    selectedOri = 0;
                }

            }

            // insert the new text
            XElement xNew = _dbTableTranstext.Insert(
                TabTranstextColRefEntity, refEntityId,
                TabTranstextColRefAuthor, "1",
                TabTranstextColLang, refLangCode,
                TabTranstextColSelected, selected,
                TabTranstextColContext, context,
                TabTranstextColText, text,
                TabTranstextColComment, comment,
                TabTranstextColRefExt, refExt);

            // update the selected field of all the existing text in the given lang
            string textId = GetTranstextId(xNew);
            // With a nonzero selected, the other texts of this entity and language that are
            // flagged selected are reset to 0. The new row is excluded by its id, so it keeps its
            // own value. When the first text is promoted from 0 to 1, selectedOri stays 0, since
            // no other text exists to clear.
            if (selectedOri != 0)
            {
                IEnumerable<XElement> xAllangText = _dbTableTranstext.Select(
                    TabTranstextColRefEntity, refEntityId,
                    TabTranstextColLang, refLangCode,
                    TabTranstextColSelected, true)
                    .Where(
                        xText => (GetTranstextId(xText) != textId));
                // The filter is deferred. It is evaluated when Update enumerates it, after the
                // insert, so the new row's id is already assigned.
                _dbTableTranstext.Update(
                    xAllangText,
                    TabTranstextColSelected, 0);
            }

            return xNew;
        }

        /// <summary>
        /// Select a transtext from it's id in the table trans_text
        /// </summary>
        /// <returns>
        /// <see cref="XElement"/>
        /// </returns>
        public XElement SelectTranstextFromId(string id)
        {
            XElement xText =
                _dbTableTranstext.Select(
                    TabTranstextColId, id).FirstOrDefault();
            return xText;
        }

        /// <summary>
        /// Search a text from the ref_entity,lang and context fields
        /// </summary>
        /// <param name="refentity">
        /// reference
        /// </param>
        /// <param name="lang">
        /// language ref
        /// </param>
        /// <param name="context">
        /// context
        /// </param>
        /// <returns>
        /// first seleceted suitable tuple element
        /// </returns>
        public XElement SelectTranstextFromRefEntityLangContext(string refentity, string lang, string context)
        {
            // The unique constraint on ref_entity, lang and context allows at most one match, so
            // FirstOrDefault loses nothing.
            XElement xTranstext =
                _dbTableTranstext.Select(
                    TabTranstextColRefEntity, refentity,
                    TabTranstextColLang, lang,
                    TabTranstextColContext, context)
                .FirstOrDefault();
            return xTranstext;
        }

        /// <summary>
        /// Select the selected text of an entity in the given lang
        /// </summary>
        public XElement SelectTranstextFromRefEntityLangSelected(string entityId, string lang)
        {
            // First throws InvalidOperationException when no selected text exists for this entity
            // and language. Callers needing a null result should use SelectTranstext.
            XElement xText =
                _dbTableTranstext.Select(
                    TabTranstextColRefEntity, entityId,
                    TabTranstextColLang, lang,
                    TabTranstextColSelected, true)
                    .First();
            return xText;
        }

        /// <summary>
        /// Search some couples of column-value in tuples
        /// </summary>
        /// <param name="aColumnsValues">
        /// Odd index element indicate the column.
        /// Even index element (! array of objects) indicate the values of the precedent column.
        /// If even element is an array then the search will match any of the contents
        /// </param>
        /// <returns>
        /// tuple
        /// </returns>
        /// <exception cref="ArgumentException">
        /// When aColumnsValues is empty or the element of index modulo 2 = 0 is not a <see cref="DbColumn"/>.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// When aColumnsValues is null.
        /// </exception>
        public IEnumerable<XElement> SelectTranstext(params object[] aColumnsValues)
        {
            IEnumerable<XElement> xTranstext =
                _dbTableTranstext.Select(aColumnsValues);
            return xTranstext;
        }


        /// <summary>
        /// Update a tuple of the trans_text table
        /// </summary>
        /// <param name="selected">
        /// 0: not selectable
        /// -1: selectable
        /// 1: selectable and seleted
        /// </param>
        public XElement UpdateTranstext(
            XElement xTranstext,
            int selected,
            string text,
            string comment,
            string refExt)
        {
            // Only a nonzero selected value on a row that was stored as "0" clears the selected
            // flag of the other texts of the same entity and language.
            bool fSelectedUpdate = selected != 0;
            // The stored flag is compared as its text form. A row already selectable or selected
            // is stored as 1 whatever is passed, and the other texts are left unchanged.
            if (GetTranstextSelected(xTranstext) != "0")
            {
                selected = 1;
                fSelectedUpdate = false;
            }

            _dbTableTranstext.Update(
                new[] { xTranstext },
                TabTranstextColSelected, selected,
                TabTranstextColText, text,
                TabTranstextColComment, comment,
                TabTranstextColRefExt, refExt);

            // update the selected field of all the existing text in the given lang
            if (fSelectedUpdate)
            {
                // Entity, language and id are read from the row after the update above. The update
                // does not change these columns, so they still identify the same group.
                string refEntity = GetTranstextRefEntity(xTranstext);
                string lang = GetTranstextLang(xTranstext);
                string textId = GetTranstextId(xTranstext);
                IEnumerable<XElement> xAllangText = _dbTableTranstext.Select(
                    TabTranstextColRefEntity, refEntity,
                    TabTranstextColLang, lang,
                    TabTranstextColSelected, true)
                    .Where(
                        xExistingText => (GetTranstextId(xExistingText) != textId));
                _dbTableTranstext.Update(
                    xAllangText,
                    TabTranstextColSelected, false);
            }

            return xTranstext;
        }

        /// <summary>
        /// Update the given tuples of the 'trans_text' table
        /// </summary>
        public IEnumerable<XElement> UpdateTranstext(IEnumerable<XElement> xTuples, params object[] aColumnsValues)
        {
            return _dbTableTranstext.Update(xTuples, aColumnsValues);
        }

        /// <summary>
        /// Delete an element from the 'trans_text' table
        /// </summary>
        /// <param name="xTranstext">
        /// <see cref="XElement"/>
        /// </param>
        public XElement DeleteTranstext(XElement xTranstext)
        {
            _dbTableTranstext.Delete(new[] { xTranstext });
            return xTranstext;
        }

        /// <summary>
        /// Gives a transtext xelement and get the id
        /// </summary>
        public string GetTranstextId(XElement xTranstext)
        {
            if (xTranstext == null)
            {
                throw new ArgumentNullException();
            }
            if (xTranstext.Parent != _dbTableTranstext.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTranstext.Attribute(TabTranstextColId.Name);
        }

        /// <summary>
        /// Gives a transtext xelement and get the reference entity sequence
        /// </summary>
        /// <param name="xTranstext">
        /// <see cref="XElement"/>
        /// </param>
        public string GetTranstextRefEntity(XElement xTranstext)
        {
            if (xTranstext == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranstext.Parent != _dbTableTranstext.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTranstext.Attribute(TabTranstextColRefEntity.Name);
        }

        /// <summary>
        /// Gives a transtext xelement and get the author reference
        /// </summary>
        /// <param name="xTranstext">
        /// <see cref="XElement"/>
        /// </param>
        public string GetTranstextRefAuthor(XElement xTranstext)
        {
            if (xTranstext == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranstext.Parent != _dbTableTranstext.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTranstext.Attribute(TabTranstextColRefAuthor.Name);
        }

        /// <summary>
        /// Gives a translenge xelement and get the lang
        /// </summary>
        public string GetTranstextLang(XElement xTranstext)
        {
            if (xTranstext == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranstext.Parent != _dbTableTranstext.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTranstext.Attribute(TabTranstextColLang.Name);
        }

        /// <summary>
        /// Gives a transtext xelement and get the selected
        /// </summary>
        public string GetTranstextSelected(XElement xTranstext)
        {
            if (xTranstext == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranstext.Parent != _dbTableTranstext.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTranstext.Attribute(TabTranstextColSelected.Name);
        }

        /// <summary>
        /// Gives a transtext xelement and get the context
        /// </summary>
        public string GetTranstextContext(XElement xTranstext)
        {
            if (xTranstext == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranstext.Parent != _dbTableTranstext.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTranstext.Attribute(TabTranstextColContext.Name);
        }

        /// <summary>
        /// Gives a transtext xelement and get the text
        /// </summary>
        public string GetTranstextText(XElement xTranstext)
        {
            if (xTranstext == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranstext.Parent != _dbTableTranstext.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTranstext.Attribute(TabTranstextColText.Name);
        }

        /// <summary>
        /// Gives a transtext xelement and get the comment
        /// </summary>
        public string GetTranstextComment(XElement xTranstext)
        {
            if (xTranstext == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranstext.Parent != _dbTableTranstext.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTranstext.Attribute(TabTranstextColComment.Name);
        }

        /// <summary>
        /// Gives a transtext xelement and get the ext
        /// </summary>
        public string GetTranstextRefExt(XElement xTranstext)
        {
            if (xTranstext == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranstext.Parent != _dbTableTranstext.XDataTable)
            {
                throw new ArgumentException();
            }
            return (string)xTranstext.Attribute(TabTranstextColRefExt.Name);
        }

        /// <summary>
        /// Gives translence using their RefEntity relation with the translation 
        /// (<see cref="GetTranstextRefEntity"/>)
        /// </summary>
        /// <param name="xTransentity">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// <see cref="XElement"/>
        /// </returns>
        public IEnumerable<XElement> GetTranstextRelateRefEntity(XElement xTransentity)
        {
            if (xTransentity == null)
            {

                throw new ArgumentNullException();
            }
            if (xTransentity.Parent != _dbTableTransentity.XDataTable)
            {
                throw new ArgumentException();
            }

            // Returns every text of the entity in every language and selected state.
            return SelectTranstext(TabTranstextColRefEntity, GetTransentityId(xTransentity));
        }

        /// <summary>
        /// Gives translence using their lang relation with the translation 
        /// (<see cref="GetTranstextLang"/>)
        /// </summary>
        /// <param name="xTranslang">
        /// <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// <see cref="XElement"/>
        /// </returns>
        public IEnumerable<XElement> GetTranstextRelateLang(XElement xTranslang)
        {
            if (xTranslang == null)
            {

                throw new ArgumentNullException();
            }
            if (xTranslang.Parent != _dbTableTranslang.XDataTable)
            {
                throw new ArgumentException();
            }

            // Returns every text stored under this language's code.
            return SelectTranstext(TabTranstextColLang, GetTranslangCode(xTranslang));
        }

        #endregion Table trans_text

        #endregion Data management methods

        #region Interface servcive methods

        #region Translang

        /// <summary>
        /// Get CultureInfo corresponding the given
        /// database trans_lang row data
        /// </summary>
        public CultureInfo GetCultureInfoFromTransLangCode(XElement xTransLang)
        {
            // new CultureInfo throws CultureNotFoundException for a stored code the platform does
            // not know.
            return new CultureInfo(
                GetTranslangCode(xTransLang));
        }

        /// <summary>
        /// Get CultureInfo corresponding the given
        /// database trans_text row data
        /// </summary>
        public CultureInfo GetCultureInfoFromTransTextLang(XElement xTransText)
        {
            return new CultureInfo(
                GetTranstextLang(xTransText));
        }

        /// <summary>
        /// Convert a translang xml database datarows collection
        /// to an readonly CultureInfo collection
        /// </summary>
        public IEnumerable<CultureInfo> GetCultureInfosFromTransLangCodes(
            IEnumerable<XElement> xTransLangs)
        {
            if (xTransLangs == null)
            {
                throw new ArgumentNullException();
            }
            // Deferred. Conversion errors and row-ownership checks surface while the result is
            // enumerated, not in this call.
            return xTransLangs.Select(GetCultureInfoFromTransLangCode);
        }

        #endregion Translang

        #region CultureInfoDataTable

        /// <summary>
        /// Report CultureInfo collection changing
        /// </summary>
        public event CollectionChangingCancelEventHandler CultureInfoCollectionChanging;

        /// <summary>
        /// Report CultureInfo collection changed
        /// </summary>
        public event CollectionChangedEventHandler CultureInfoCollectionChanged;

        /// <summary>
        /// Attach the given <see cref="CultureInfo"/> into this object
        /// </summary>
        /// <param name="cultureInfo">
        /// <see cref="CultureInfo"/>
        /// </param>
        public CultureInfo AddCultureInfo(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                throw new ArgumentNullException();
            }

            // return this culture info if alrady there
            if(SelectTranslang(TabTranslangColCode, cultureInfo.Name).Any())
            {
                // An already known culture returns at once and raises no collection events.
                return cultureInfo;
            }

            //
            // Report changing
            //
            if (CultureInfoCollectionChanging != null)
            {
                CollectionChangingCancelEventArgs eCancelEvent =
                    new CollectionChangingCancelEventArgs(
                        System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                        new[] { cultureInfo });

                // report
                CultureInfoCollectionChanging(this, eCancelEvent);

                // if cancel has been requested
                if (eCancelEvent.Cancel)
                {
                    // A cancelled add inserts nothing and returns null, so callers can tell it
                    // apart from success.
                    return null;
                }
            }

            //
            // Add to collection
            //
            InsertTranslang(cultureInfo);

            //
            // Report changed
            //
            if (CultureInfoCollectionChanged != null)
            {
                CollectionChangedEventArgs eChangedEvent =
                    new CollectionChangedEventArgs(
                        System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                        new[] { cultureInfo });

                // report
                CultureInfoCollectionChanged(this, eChangedEvent);
            }
            // Changed is raised only after the row is inserted, so handlers see the new language
            // in queries.
            return cultureInfo;
        }

        /// <summary>
        /// All the <see cref="CultureInfo"/> known
        /// </summary>
        public IEnumerable<CultureInfo> CultureInfos()
        {
            return _dbTableTranslang.XDataTable.Elements().Select
            (
                xLang => new CultureInfo((string)xLang.Attribute(TabTranslangColCode.Name))
            );
        }

        #endregion CultureInfoDataTable

        #region Domain interface methods

        /// <summary>
        /// Get the text of an entity, adding the entity, the lang and the text
        /// to the database when missing
        /// </summary>
        public XElement GetSetText(string entityIdString, string location, CultureInfo ciDefault, string text, string context, CultureInfo selectedLang)
        {
            // create entity if not existing
            XElement xEntity =
                SelectTransentityFromIdstring(entityIdString);
            if (xEntity == null)
            {
                Logger.DebugFormat(
                    "New entity detected from the design and will be added to the database.\r\n"
                        + "\tidstring='{0}' ; lang={1} ; context={2}\r\n"
                        + "\ttext='{3}'",
                    entityIdString, ciDefault.Name, context, text);
                // A new entity has no parent, so GetText can fall back only through its own texts.
                xEntity = InsertTransentity(entityIdString, null, location, null);
            }
            else if (GetTransentityLocation(xEntity) != location)
            {
                Logger.DebugFormat(
                    "Location has change and will be updated. id='{0}' ; old='{1}' ; new={2}",
                    GetTransentityId(xEntity), GetTransentityLocation(xEntity), location);
                // Only the location column changes. The idstring stays the lookup key for this
                // entity.
                _dbTableTransentity.Update(new[] { xEntity }, TabTransentityColLocation, location);
            }

            // create lang if not existing
            XElement xlangSource = this.SelectTranslangFromCode(ciDefault);
            // Added before the text insert because trans_text.lang is a foreign key to
            // trans_lang.code.
            if (xlangSource == null)
            {
                Logger.DebugFormat(
                    "New lang detected from the design and will be added to the database.\r\n"
                        + "\tidstring='{0}' ; lang={1} ; context={2}\r\n"
                        + "\ttext='{3}'",
                        entityIdString, ciDefault.Name, context, text);
                xlangSource = this.InsertTranslang(ciDefault);
            }

            // search for a suitable translation
            XElement xText = GetText(xEntity, selectedLang);
            // GetText may return a fallback-language text or a parent entity's text. Any such hit
            // counts as found, and no design text is inserted for this language.
            if (xText != null)
            {
                string sTextDb = (string)xText.Attribute("text");
                // The LCID comparison means the design text is compared only when the requested
                // language is the design language. The database text is returned even when they
                // differ, and the difference is only logged.
                if(ciDefault.LCID == selectedLang.LCID && sTextDb != text)
                {
                    Logger.DebugFormat(
                        "Text different between the design and the database. "
                            + "The database will be used.\r\n"
                            + "\tidstring='{0}' ; lang={1} ; context={2}\r\n"
                            + "\tdesign text  ='{3}'\r\n"
                            + "\tdatabase text='{4}'",
                        entityIdString, ciDefault.Name, context, text, sTextDb);
                }

                return xText;
            }

            // for new text, record the language used in the default code

            // create text
            Logger.DebugFormat(
                "New text detected from the design and will be added to the database.\r\n"
                    + "\tidstring='{0}' ; lang={1} ; context={2}\r\n"
                    + "\ttext='{3}'",
                    entityIdString, ciDefault.Name, context, text);

            // A new text is recorded under ciDefault, the language the design text is written in,
            // not under selectedLang. It is marked selected, so it replaces any selected text in
            // that language.
            return
                InsertTranstext(
                    xEntity, xlangSource, 1, context, text, null, null);
        }

        /// <summary>
        /// Gives the translated text corresponding to an entity ID text
        /// </summary>
        /// <param name="sTransEntityId">text entity ID</param>
        /// <returns>
        /// Gives translatedif found otherwise <see langword="null"/>
        /// </returns>
        public string GetText(string sTransEntityId, CultureInfo selectedLang)
        {
            // retreive the entity in dbase
            XElement xEntity = this.SelectTransentityFromId(sTransEntityId);
            // An unknown id gives null rather than an exception, unlike the XElement overload,
            // which throws on a null entity.
            if (xEntity == null)
            {
                return null;
            }

            // retreive the corresponding text
            XElement xText = this.GetText(xEntity, selectedLang);
            if (xText != null)
            {
                return this.GetTranstextText(xText);
            }
            return null;
        }

        /// <summary>
        /// Gives the translated text corresponding to an entity
        /// </summary>
        /// <param name="xTransEntity"><see cref="XElement"/> Entity</param>
        /// <returns>
        /// Gives translated text if found otherwise <see langword="null"/>
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="xTransEntity"/> is <see langword="null"/>
        /// </exception>
        public XElement GetText(XElement xTransEntity, CultureInfo selectedLang)
        {
            // retreive the correspondong lang id in the database
            IEnumerable<XElement> xTranstexts =
                GetTranstextRelateRefEntity(xTransEntity)
                .Where(tuple => (GetTranstextSelected(tuple) != "0"));

            // first try to filter on selected flag and language secondly
            if (DefaultCultureInfo == CultureInfo.InvariantCulture)
            {
                if (selectedLang == CultureInfo.InvariantCulture)
                {
                    xTranstexts =
                        xTranstexts.Where
                        (tuple =>
                            (string)tuple.Attribute(TabTranstextColLang.Name) == CultureInfo.InvariantCulture.Name);
                }
                else
                {
                    xTranstexts =
                        xTranstexts.Where
                        (tuple =>
                            (string)tuple.Attribute(TabTranstextColLang.Name) == selectedLang.Name
                            || (string)tuple.Attribute(TabTranstextColLang.Name) == CultureInfo.InvariantCulture.Name);
                }
            }
            else
            {
                // Choosing the default or invariant language needs only those two candidates.
                // Selected-language and default-language rows are then the same set.
                if (selectedLang == CultureInfo.InvariantCulture || selectedLang == DefaultCultureInfo)
                {
                    xTranstexts =
                        xTranstexts.Where
                        (tuple =>
                            (string)tuple.Attribute(TabTranstextColLang.Name) == DefaultCultureInfo.Name
                            || (string)tuple.Attribute(TabTranstextColLang.Name) == CultureInfo.InvariantCulture.Name);
                }
                else
                {
                    xTranstexts =
                        xTranstexts.Where
                        (tuple =>
                            (string)tuple.Attribute(TabTranstextColLang.Name) == selectedLang.Name
                            || (string)tuple.Attribute(TabTranstextColLang.Name) == DefaultCultureInfo.Name
                            || (string)tuple.Attribute(TabTranstextColLang.Name) == CultureInfo.InvariantCulture.Name);
                }
            }

            XElement xTranstextDefault = null;
            XElement xTranstextInv = null;

            // Scans every candidate row. The selected language returns at once. A default-language
            // row is kept over an invariant one whatever their order. For example, with selected
            // fr-FR and default en-US, rows [ "" , en-US ] give en-US, and adding fr-FR returns
            // fr-FR. When the default is the invariant culture, invariant rows land in the default
            // slot, which gives the same result.
            foreach (XElement xTranstext in xTranstexts)
            {
                string sTranstextLang = (string)xTranstext.Attribute(TabTranstextColLang.Name);
                if (sTranstextLang == selectedLang.Name)
                {
                    return xTranstext;
                }
                // If several rows match the same fallback language, the last one enumerated wins.
                if (sTranstextLang == DefaultCultureInfo.Name)
                {
                    xTranstextDefault = xTranstext;
                    continue;
                }
                xTranstextInv = xTranstext;
            }

            // found out
            if (xTranstextDefault != null)
            {
                return xTranstextDefault;
            }
            if (xTranstextInv != null)
            {
                return xTranstextInv;
            }
            // Nothing matched on this entity, so the search repeats on the entity named by its
            // ref_entity. A chain of parents is walked until a text is found or a parent has no
            // ref_entity.
            XElement xTransentityFromRef =
                GetTransentityFromTransentityRefEntity(xTransEntity);
            if(xTransentityFromRef != null)
            {
                return this.GetText(xTransentityFromRef, selectedLang);
            }
            return null;
        }

        #endregion Domain interface methods

        #region Others

        /// <summary>
        /// Save database to permanent store
        /// </summary>
        public void Save()
        {
            // Insertions made by the constructor, GetSetText and the update methods stay in memory
            // until this call.
            _dbManager.Save();
        }

        #endregion Others

        #endregion Interface servcive methods

        #endregion Methods
    }
}
