/*
 * Builds an in-memory XML database for an update catalog and wraps its tables in typed insert,
 * select, update, delete and getter methods. Every constructor calls CreateDb, which declares the
 * schema, sequences, custom XML data types, tables, keys and foreign keys. One constructor then
 * loads rows from an XML document through ImportData. Rows are XElement tuples whose attributes
 * hold column values, and the single-column getters check that a tuple belongs to the expected
 * table by comparing its Parent with that table's data element. The translation tables back
 * GetText, which falls back from the requested language to the default language, then to the
 * invariant language, then to a parent entity. Helpers at the end read and write key-value strings
 * stored inside one column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DbEmbedded;
using SharedLibrary.Tool;

namespace UpdateManagerCtrl
{
  /// <summary>
  /// Owns one DbManager and exposes each table through its own region of methods. Each constructor
  /// creates its own manager, so two instances hold two separate databases.
  /// </summary>
  public class UpdateCtrl
  {
    /// <summary>
    /// Translator whose DefaultCultureInfo steers GetText. It stays null when the parameterless
    /// constructor is used, and any call that reaches GetText(XElement) then throws.
    /// </summary>
    readonly TextTranslate _textTranslate;
    /// <summary>
    /// Created fresh in CreateDb. ToString, ToXElement and ImportData reach the whole database
    /// through it.
    /// </summary>
    DbManager _dbManager;

    /// <summary>
    /// Table handles assigned once in CreateDb. Besides serving inserts and selects, each one's
    /// XDataTable is the reference the getters compare with a tuple's Parent. A tuple from another
    /// table, or a detached copy, therefore fails that check.
    /// </summary>
    DbTable _dbTableConstant;
    DbTable _dbTableCountry;
    DbTable _dbTableOwner;
    DbTable _dbTableSalesoffice;
    DbTable _dbTableCollaborator;
    DbTable _dbTableContact;
    DbTable _dbTableTranslang;
    DbTable _dbTableTransentity;
    DbTable _dbTableTranstext;
    DbTable _dbTableCategory;
    DbTable _dbTableProduct;
    DbTable _dbTableLicense;
    DbTable _dbTableFile;
    DbTable _dbTableDepend;
    DbTable _dbTableLogtype;
    DbTable _dbTableReport;
    DbTable _dbTableLog;

    /// <summary>
    /// Column handles are public so callers can build their own filters. The generic Select and
    /// Update overloads take alternating column and value arguments, e.g.
    /// SelectProduct(TabProductColActif, 1). Each handle is set once in CreateDb, and the private
    /// setters keep callers from replacing them.
    /// </summary>
    public DbColumn TabConstantColName { get; private set; }
    public DbColumn TabConstantColValue { get; private set; }
    public DbColumn TabCountryColCode { get; private set; }
    public DbColumn TabCountryColEnglishname { get; private set; }
    public DbColumn TabOwnerColId { get; private set; }
    public DbColumn TabOwnerColRefSalesoffice { get; private set; }
    public DbColumn TabOwnerColCompany { get; private set; }
    public DbColumn TabOwnerColFirstname { get; private set; }
    public DbColumn TabOwnerColFamilyname { get; private set; }
    public DbColumn TabOwnerColStreet { get; private set; }
    public DbColumn TabOwnerColCity { get; private set; }
    public DbColumn TabOwnerColStat { get; private set; }
    public DbColumn TabOwnerColZip { get; private set; }
    public DbColumn TabOwnerColRefCountry { get; private set; }
    public DbColumn TabOwnerColLogin { get; private set; }
    public DbColumn TabOwnerColPassword { get; private set; }
    public DbColumn TabOwnerColFirstlogon { get; private set; }
    public DbColumn TabOwnerColLastlogon { get; private set; }
    public DbColumn TabOwnerColRefExt { get; private set; }
    public DbColumn TabOwnerColActif { get; private set; }
    public DbColumn TabOwnerColParams { get; private set; }
    public DbColumn TabSalesofficeColIdRefOwner { get; private set; }
    public DbColumn TabSalesofficeColName { get; private set; }
    public DbColumn TabSalesofficeColRefExt { get; private set; }
    public DbColumn TabCollaboratorColIdRefOwner { get; private set; }
    public DbColumn TabCollaboratorColIdRefCollaborator { get; private set; }
    public DbColumn TabCollaboratorColRoles { get; private set; }
    public DbColumn TabCollaboratorColParams { get; private set; }
    public DbColumn TabContactColId { get; private set; }
    public DbColumn TabContactColRefOwner { get; private set; }
    public DbColumn TabContactColType { get; private set; }
    public DbColumn TabContactColAddress { get; private set; }
    public DbColumn TabContactColActif { get; private set; }
    public DbColumn TabContactColParams { get; private set; }
    public DbColumn TabTranslangColCode { get; private set; }
    public DbColumn TabTranslangColEnglishname { get; private set; }
    public DbColumn TabTranslangColNativename { get; private set; }
    public DbColumn TabTransentityColId { get; private set; }
    public DbColumn TabTransentityColIdstring { get; private set; }
    public DbColumn TabTransentityColRefEntity { get; private set; }
    public DbColumn TabTransentityColLocation { get; private set; }
    public DbColumn TabTransentityColComment { get; private set; }
    public DbColumn TabTranstextColId { get; private set; }
    public DbColumn TabTranstextColRefEntity { get; private set; }
    public DbColumn TabTranstextColRefAuthor { get; private set; }
    public DbColumn TabTranstextColLang { get; private set; }
    public DbColumn TabTranstextColSelected { get; private set; }
    public DbColumn TabTranstextColContext { get; private set; }
    public DbColumn TabTranstextColText { get; private set; }
    public DbColumn TabTranstextColComment { get; private set; }
    public DbColumn TabTranstextColRefExt { get; private set; }
    public DbColumn TabCategoryColId { get; private set; }
    public DbColumn TabCategoryColRefCat { get; private set; }
    public DbColumn TabCategoryColRefEntity { get; private set; }
    public DbColumn TabCategoryColPosition { get; private set; }
    public DbColumn TabCategoryColActif { get; private set; }
    public DbColumn TabCategoryColRefExt { get; private set; }
    public DbColumn TabProductColId { get; private set; }
    public DbColumn TabProductColRefCat { get; private set; }
    public DbColumn TabProductColRefEntity { get; private set; }
    public DbColumn TabProductColRefOwner { get; private set; }
    public DbColumn TabProductColPosition { get; private set; }
    public DbColumn TabProductColActif { get; private set; }
    public DbColumn TabProductColRefExt { get; private set; }
    public DbColumn TabProductColParams { get; private set; }
    public DbColumn TabLicenseColIdRefProd { get; private set; }
    public DbColumn TabLicenseColMinVersion { get; private set; }
    public DbColumn TabLicenseColType { get; private set; }
    public DbColumn TabFileColId { get; private set; }
    public DbColumn TabFileColRefProd { get; private set; }
    public DbColumn TabFileColVersion { get; private set; }
    public DbColumn TabFileColVersionstring { get; private set; }
    public DbColumn TabFileColDatetime { get; private set; }
    public DbColumn TabFileColSystem { get; private set; }
    public DbColumn TabFileColMode { get; private set; }
    public DbColumn TabFileColQuality { get; private set; }
    public DbColumn TabFileColLevel { get; private set; }
    public DbColumn TabFileColSeverity { get; private set; }
    public DbColumn TabFileColLangs { get; private set; }
    public DbColumn TabFileColSize { get; private set; }
    public DbColumn TabFileColHash { get; private set; }
    public DbColumn TabFileColSignedHash { get; private set; }
    public DbColumn TabFileColUrlfile { get; private set; }
    public DbColumn TabFileColFilename { get; private set; }
    public DbColumn TabFileColActif { get; private set; }
    public DbColumn TabFileColRefEntity { get; private set; }
    public DbColumn TabFileColRefExt { get; private set; }
    public DbColumn TabFileColParams { get; private set; }
    public DbColumn TabDependColIdRefFile { get; private set; }
    public DbColumn TabDependColIdRefProduct { get; private set; }
    public DbColumn TabDependColMinversion { get; private set; }
    public DbColumn TabDependColMaxversion { get; private set; }
    public DbColumn TabDependColSystem { get; private set; }
    public DbColumn TabDependColParams { get; private set; }
    public DbColumn TabLogtypeColId { get; private set; }
    public DbColumn TabLogtypeColName { get; private set; }
    public DbColumn TabLogtypeColDescription { get; private set; }
    public DbColumn TabLogtypeColParams { get; private set; }
    public DbColumn TabReportColId { get; private set; }
    public DbColumn TabReportColRefOwner { get; private set; }
    public DbColumn TabReportColRefContact { get; private set; }
    public DbColumn TabReportColRefLogtype { get; private set; }
    public DbColumn TabReportColLastsend { get; private set; }
    public DbColumn TabReportColNextsend { get; private set; }
    public DbColumn TabReportColFrequency { get; private set; }
    public DbColumn TabReportColActif { get; private set; }
    public DbColumn TabReportColParams { get; private set; }
    public DbColumn TabLogColRefLogtype { get; private set; }
    public DbColumn TabLogColRefOwner { get; private set; }
    public DbColumn TabLogColDatetime { get; private set; }
    public DbColumn TabLogColAction { get; private set; }
    public DbColumn TabLogColParams { get; private set; }

    /// <summary>
    /// Work with XML content
    /// </summary>
    /// <param name="xDocument">correct XML content</param>
    /// <param name="textTranslate">text translator</param>
    /// <exception cref="ArgumentNullException">textTranslate is null</exception>
    public UpdateCtrl(XDocument xDocument, TextTranslate textTranslate)
    {
      // The check comes before CreateDb, so a null translator fails without building a database.
      if (textTranslate == null)
        throw new ArgumentNullException();
      _textTranslate = textTranslate;
      CreateDb();
      // ImportData must follow CreateDb, because it walks the tables CreateDb registered and looks
      // up their columns by attribute name.
      ImportData(xDocument);
    }

    /// <summary>
    /// Work with an empty database
    /// </summary>
    /// <param name="textTranslate">text translator</param>
    /// <exception cref="ArgumentNullException">textTranslate is null</exception>
    public UpdateCtrl(TextTranslate textTranslate)
    {
      if (textTranslate == null)
        throw new ArgumentNullException();
      _textTranslate = textTranslate;
      // Same setup as the XML constructor, but no rows are loaded, so every table starts empty.
      CreateDb();
    }

    /// <summary>
    /// Work with an empty database
    /// </summary>
    public UpdateCtrl()
    {
      // Leaves _textTranslate null. The table methods work, but translation lookups through
      // GetText throw.
      CreateDb();
    }

    /// <summary>
    /// Builds the whole schema in one pass: a root role and tablespace, the updatemanager database
    /// with its public schema, nine id sequences, four XML Schema simple types, then seventeen
    /// tables with their columns, primary keys and unique keys, and last all foreign keys. The
    /// primary-key constraints are kept in locals such as kOwner and kCountry because the foreign
    /// keys at the end must name them.
    /// </summary>
    void CreateDb()
    {
      // Each constructor calls CreateDb exactly once, so the manager always starts empty.
      _dbManager = new DbManager();

      // The root role is passed as owner to the tablespace, database, schema, every sequence and
      // every table created below.
      DbRole root = _dbManager.Repository.AddRole("root", true, true, true, true, true, true, true, null, true, -1, null, null, null);
      DbTablespace self = _dbManager.Repository.AddTablespace("self", root, null, null);

      /////////////////////////////////
      // DB CREATION
      ////////////////////////////////
      DbSchema public1 = _dbManager.Repository.AddDatabase("updatemanager", root, self, -1, null, null).AddSchema("public", root, string.Format("{0}; {1}; UpdateCtrl.cs", "ElveRo Controls AG", "Jane Roe, John Doe"));

      // Nine sequences, all created with identical arguments. Each is later bound to exactly one
      // id column (owner, contact, trans_entity, trans_text, category, product, file, logtype,
      // report) as that column's default source. That binding is what lets the Insert overloads
      // that omit an id still get one.
      DbSequence seqOwnerId = public1.AddSequence("seq_owner_id", root, 1, 1, 1, long.MaxValue, 1, false, null);
      DbSequence seqContactId = public1.AddSequence("seq_contact_id", root, 1, 1, 1, long.MaxValue, 1, false, null);
      DbSequence seqTransentityId = public1.AddSequence("seq_trans_entity_id", root, 1, 1, 1, long.MaxValue, 1, false, null);
      DbSequence seqTranstextId = public1.AddSequence("seq_trans_text_id", root, 1, 1, 1, long.MaxValue, 1, false, null);
      DbSequence seqCategoryId = public1.AddSequence("seq_category_id", root, 1, 1, 1, long.MaxValue, 1, false, null);
      DbSequence seqProductId = public1.AddSequence("seq_product_id", root, 1, 1, 1, long.MaxValue, 1, false, null);
      DbSequence seqFileId = public1.AddSequence("seq_file_id", root, 1, 1, 1, long.MaxValue, 1, false, null);
      DbSequence seqLogtypeId = public1.AddSequence("seq_logtype_id", root, 1, 1, 1, long.MaxValue, 1, false, null);
      DbSequence seqReportId = public1.AddSequence("seq_report_id", root, 1, 1, 1, long.MaxValue, 1, false, null);

      // Custom type 'culture': a union that accepts an xs:language tag or a string of length zero.
      // It is used for trans_lang.code and trans_text.lang, so both sides of their foreign key
      // share one type.
      XElement xsDataTypeCulture = XElement.Parse("<xs:simpleType name=\"culture\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:union memberTypes=\"xs:language\"><xs:simpleType><xs:restriction base=\"xs:string\"><xs:length value=\"0\"/></xs:restriction></xs:simpleType></xs:union></xs:simpleType>");
      // The last attribute is the xmlns:xs declaration. Removing it before registering the type
      // drops the inline namespace declaration, while the element names keep their namespace.
      xsDataTypeCulture.LastAttribute.Remove();
      _dbManager.Repository.AddXmlDataType(xsDataTypeCulture);
      // 'langspaceseparated' accepts an empty string or two-character word groups separated by
      // single spaces. 'en fr de' passes; 'en,fr', 'eng' and 'en  fr' with two spaces fail. Used
      // for file.langs.
      XElement xsDataTypeLangspaceseparated = XElement.Parse("<xs:simpleType name=\"langspaceseparated\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:restriction base=\"xs:string\"><xs:pattern value=\"(\\w\\w( \\w\\w)*)?\"/></xs:restriction></xs:simpleType>");
      xsDataTypeLangspaceseparated.LastAttribute.Remove();
      _dbManager.Repository.AddXmlDataType(xsDataTypeLangspaceseparated);
      // 'version' is one or more digit groups joined by dots, e.g. '2' or '1.0.15'; '1.', '.1' and
      // 'v1' fail. Used by file.version, license id_minversion, and depend minversion and
      // maxversion.
      XElement xsDataTypeVersion = XElement.Parse("<xs:simpleType name=\"version\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:restriction base=\"xs:string\"><xs:pattern value=\"\\d+(\\.\\d+)*\"/></xs:restriction></xs:simpleType>");
      xsDataTypeVersion.LastAttribute.Remove();
      _dbManager.Repository.AddXmlDataType(xsDataTypeVersion);
      // 'countrytreeletteriso' is any string of exactly three characters. It is shared by
      // country.code and owner.ref_country.
      XElement xsDataTypeCountrytreeletteriso = XElement.Parse("<xs:simpleType name=\"countrytreeletteriso\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:restriction base=\"xs:string\"><xs:length value=\"3\"/></xs:restriction></xs:simpleType>");
      xsDataTypeCountrytreeletteriso.LastAttribute.Remove();
      _dbManager.Repository.AddXmlDataType(xsDataTypeCountrytreeletteriso);

      /////////////////////////////
      // Constant
      ////////////////////////////
      _dbTableConstant = public1.AddTable("constant", root, null, null);

      // Constants are name/value pairs keyed by name. Because name is an xs:NCName, it cannot
      // contain spaces or colons or start with a digit.
      TabConstantColName = _dbTableConstant.AddColumn(255, "name", _dbManager.Repository.DataTypeSet.DataType("xs:NCName"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabConstantColValue = _dbTableConstant.AddColumn(255, "value", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      _dbTableConstant.AddConstraintPrimary("k_constant", null, null, TabConstantColName);

      /////////////////////////////
      // Country
      ////////////////////////////
      _dbTableCountry = public1.AddTable("country", root, null, null);

      TabCountryColCode = _dbTableCountry.AddColumn(255, "code", _dbManager.Repository.DataTypeSet.DataType("countrytreeletteriso"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabCountryColEnglishname = _dbTableCountry.AddColumn(255, "englishname", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);

      // Country is keyed by code, and englishname has its own unique constraint, so
      // SelectCountryFromEnglishname can match at most one row.
      DbConstraint kCountry = _dbTableCountry.AddConstraintPrimary("k_country_code", null, null, TabCountryColCode);
      _dbTableCountry.AddConstraintUnique("u_country_englishname", null, null, TabCountryColEnglishname);

      /////////////////////////////
      // Owner
      ////////////////////////////
      _dbTableOwner = public1.AddTable("owner", root, null, null);

      // Owner ids come from seqOwnerId when an insert omits them, and InsertOwner never passes
      // one.
      TabOwnerColId = _dbTableOwner.AddColumn(255, "id", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.Sequence, null, seqOwnerId, true, null);
      // ref_salesoffice points back at owner.id (r_owner_ref_salesoffice), so a sales office is
      // itself an owner row. InsertOwner fills it from an owner tuple.
      TabOwnerColRefSalesoffice = _dbTableOwner.AddColumn(255, "ref_salesoffice", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColCompany = _dbTableOwner.AddColumn(255, "company", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColFirstname = _dbTableOwner.AddColumn(255, "firstname", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColFamilyname = _dbTableOwner.AddColumn(255, "familyname", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColStreet = _dbTableOwner.AddColumn(255, "street", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColCity = _dbTableOwner.AddColumn(255, "city", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColStat = _dbTableOwner.AddColumn(255, "stat", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColZip = _dbTableOwner.AddColumn(255, "zip", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      // Same three-character type as country.code, so values can satisfy the r_owner_ref_country
      // foreign key.
      TabOwnerColRefCountry = _dbTableOwner.AddColumn(255, "ref_country", _dbManager.Repository.DataTypeSet.DataType("countrytreeletteriso"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColLogin = _dbTableOwner.AddColumn(255, "login", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColPassword = _dbTableOwner.AddColumn(255, "password", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColFirstlogon = _dbTableOwner.AddColumn(255, "firstlogon", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColLastlogon = _dbTableOwner.AddColumn(255, "lastlogon", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColRefExt = _dbTableOwner.AddColumn(255, "ref_ext", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabOwnerColActif = _dbTableOwner.AddColumn(255, "actif", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabOwnerColParams = _dbTableOwner.AddColumn(255, "params", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      DbConstraint kOwner = _dbTableOwner.AddConstraintPrimary("k_owner_id", null, null, TabOwnerColId);
      // Logins are unique across all owners, which InsertOwner callers must respect.
      _dbTableOwner.AddConstraintUnique("u_owner_login", null, null, TabOwnerColLogin);

      /////////////////////////////
      // Salesoffice
      ////////////////////////////
      _dbTableSalesoffice = public1.AddTable("salesoffice", root, null, null);

      // Sales-office rows are keyed by the owner id they extend, so each owner has at most one
      // sales-office row.
      TabSalesofficeColIdRefOwner = _dbTableSalesoffice.AddColumn(255, "id_ref_owner", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabSalesofficeColName = _dbTableSalesoffice.AddColumn(255, "name", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabSalesofficeColRefExt = _dbTableSalesoffice.AddColumn(255, "ref_ext", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      _dbTableSalesoffice.AddConstraintPrimary("k_salesoffice_id_ref_owner", null, null, TabSalesofficeColIdRefOwner);

      /////////////////////////////
      // collaborator
      ////////////////////////////
      _dbTableCollaborator = public1.AddTable("collaborator", root, null, null);

      TabCollaboratorColIdRefOwner = _dbTableCollaborator.AddColumn(255, "id_ref_owner", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabCollaboratorColIdRefCollaborator = _dbTableCollaborator.AddColumn(255, "id_ref_collaborator", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabCollaboratorColRoles = _dbTableCollaborator.AddColumn(255, "roles", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabCollaboratorColParams = _dbTableCollaborator.AddColumn(255, "params", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      // Composite key: each owner/collaborator pair appears once, while one owner may have many
      // collaborators and the reverse. Both columns refer to owner.id.
      _dbTableCollaborator.AddConstraintPrimary("k_collaborator_owner_office", null, null, TabCollaboratorColIdRefOwner, TabCollaboratorColIdRefCollaborator);

      /////////////////////////////
      // contact
      ////////////////////////////
      _dbTableContact = public1.AddTable("contact", root, null, null);

      // Contact ids default from seqContactId. Report rows refer to this key through ref_contact.
      TabContactColId = _dbTableContact.AddColumn(255, "id", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.Sequence, null, seqContactId, false, null);
      TabContactColRefOwner = _dbTableContact.AddColumn(255, "ref_owner", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabContactColType = _dbTableContact.AddColumn(255, "type", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabContactColAddress = _dbTableContact.AddColumn(255, "address", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabContactColActif = _dbTableContact.AddColumn(255, "actif", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabContactColParams = _dbTableContact.AddColumn(255, "params", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      DbConstraint kContact = _dbTableContact.AddConstraintPrimary("k_contact", null, null, TabContactColId);

      /////////////////////////////
      // trans_lang
      ////////////////////////////
      _dbTableTranslang = public1.AddTable("trans_lang", root, null, null);

      // Language rows are keyed by the CultureInfo.Name that InsertTranslang writes, and
      // trans_text.lang refers to this code.
      TabTranslangColCode = _dbTableTranslang.AddColumn(255, "code", _dbManager.Repository.DataTypeSet.DataType("culture"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabTranslangColEnglishname = _dbTableTranslang.AddColumn(255, "englishname", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabTranslangColNativename = _dbTableTranslang.AddColumn(255, "nativename", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);

      DbConstraint kTranslang = _dbTableTranslang.AddConstraintPrimary("k_trans_lang_code", null, null, TabTranslangColCode);

      /////////////////////////////
      // trans_entity
      ////////////////////////////
      _dbTableTransentity = public1.AddTable("trans_entity", root, null, null);

      TabTransentityColId = _dbTableTransentity.AddColumn(255, "id", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.Sequence, null, seqTransentityId, true, null);
      // ref_entity refers back into trans_entity, giving each entity an optional parent. GetText
      // climbs this chain when an entity has no usable text.
      TabTransentityColRefEntity = _dbTableTransentity.AddColumn(255, "ref_entity", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabTransentityColIdstring = _dbTableTransentity.AddColumn(255, "idstring", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabTransentityColLocation = _dbTableTransentity.AddColumn(255, "location", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabTransentityColComment = _dbTableTransentity.AddColumn(255, "comment", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      DbConstraint kTransentity = _dbTableTransentity.AddConstraintPrimary("k_trans_entity_id", null, null, TabTransentityColId);
      // idstring is unique, and GetSetText relies on that to find or create an entity from a
      // caller's string key.
      _dbTableTransentity.AddConstraintUnique("u_trans_entity_idstring", null, null, TabTransentityColIdstring);

      /////////////////////////////
      // trans_text
      ////////////////////////////
      _dbTableTranstext = public1.AddTable("trans_text", root, null, null);

      TabTranstextColId = _dbTableTranstext.AddColumn(255, "id", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.Sequence, null, seqTranstextId, true, null);
      TabTranstextColRefEntity = _dbTableTranstext.AddColumn(255, "ref_entity", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      // ref_author refers to owner.id. InsertTranstext always writes '1' here, so its rows point
      // at owner 1.
      TabTranstextColRefAuthor = _dbTableTranstext.AddColumn(255, "ref_author", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabTranstextColLang = _dbTableTranstext.AddColumn(255, "lang", _dbManager.Repository.DataTypeSet.DataType("culture"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      // selected marks which text of an entity and language is current. InsertTranstext and
      // UpdateTranstext clear it on the other rows of that pair, and GetText keeps only rows whose
      // value is not '0'.
      TabTranstextColSelected = _dbTableTranstext.AddColumn(255, "selected", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabTranstextColContext = _dbTableTranstext.AddColumn(255, "context", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabTranstextColText = _dbTableTranstext.AddColumn(255, "text", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabTranstextColComment = _dbTableTranstext.AddColumn(255, "comment", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabTranstextColRefExt = _dbTableTranstext.AddColumn(255, "ref_ext", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      _dbTableTranstext.AddConstraintPrimary("k_trans_text_id", null, null, TabTranstextColId);
      // The unique key (ref_entity, lang, context) lets one entity hold several texts per
      // language, told apart by context. For example, entity 7 may have 'de-DE' texts with
      // contexts 'menu' and 'tooltip'.
      _dbTableTranstext.AddConstraintUnique("u_ref_entity_lang_context", null, null, TabTranstextColRefEntity, TabTranstextColLang, TabTranstextColContext);

      /////////////////////////////
      // category
      ////////////////////////////
      _dbTableCategory = public1.AddTable("category", root, null, null);

      TabCategoryColId = _dbTableCategory.AddColumn(255, "id", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.Sequence, null, seqCategoryId, true, null);
      // ref_cat refers to category.id, building a tree. Rows without ref_cat are roots, which
      // SelectExistingOrNewCategoryRootFromName filters on.
      TabCategoryColRefCat = _dbTableCategory.AddColumn(255, "ref_cat", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabCategoryColRefEntity = _dbTableCategory.AddColumn(255, "ref_entity", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabCategoryColPosition = _dbTableCategory.AddColumn(255, "position", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabCategoryColActif = _dbTableCategory.AddColumn(255, "actif", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabCategoryColRefExt = _dbTableCategory.AddColumn(255, "ref_ext", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      DbConstraint kCategory = _dbTableCategory.AddConstraintPrimary("k_cat_id", null, null, TabCategoryColId);
      // Unique ref_entity means a translation entity names at most one category, which fits
      // GetCategoryRelateRefEntity's FirstOrDefault.
      _dbTableCategory.AddConstraintUnique("u_cat_entity", null, null, TabCategoryColRefEntity);

      /////////////////////////////
      // product
      ////////////////////////////
      _dbTableProduct = public1.AddTable("product", root, null, null);

      // Product ids default from seqProductId. Each product must name a category and an owner
      // through the foreign keys declared at the end.
      TabProductColId = _dbTableProduct.AddColumn(255, "id", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.Sequence, null, seqProductId, true, null);
      TabProductColRefCat = _dbTableProduct.AddColumn(255, "ref_cat", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabProductColRefEntity = _dbTableProduct.AddColumn(255, "ref_entity", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabProductColRefOwner = _dbTableProduct.AddColumn(255, "ref_owner", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabProductColPosition = _dbTableProduct.AddColumn(255, "position", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabProductColActif = _dbTableProduct.AddColumn(255, "actif", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabProductColRefExt = _dbTableProduct.AddColumn(255, "ref_ext", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabProductColParams = _dbTableProduct.AddColumn(255, "params", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      DbConstraint kProduct = _dbTableProduct.AddConstraintPrimary("k_product_id", null, null, TabProductColId);
      // Unique ref_entity, so SelectProductFromRefEntity and GetProductByRefEntity find at most
      // one product.
      _dbTableProduct.AddConstraintUnique("u_product_ref_entity", null, null, TabProductColRefEntity);

      /////////////////////////////
      // license
      ////////////////////////////
      _dbTableLicense = public1.AddTable("license", root, null, null);

      TabLicenseColIdRefProd = _dbTableLicense.AddColumn(255, "id_ref_prod", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabLicenseColMinVersion = _dbTableLicense.AddColumn(255, "id_minversion", _dbManager.Repository.DataTypeSet.DataType("version"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabLicenseColType = _dbTableLicense.AddColumn(255, "type", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);

      // The license key is (product, minimum version), so a product can have several license rows,
      // one per id_minversion value.
      _dbTableLicense.AddConstraintPrimary("k_license_id_ref_prod_id_minversion", null, null, TabLicenseColIdRefProd, TabLicenseColMinVersion);

      /////////////////////////////
      // file
      ////////////////////////////
      _dbTableFile = public1.AddTable("file", root, null, null);

      TabFileColId = _dbTableFile.AddColumn(255, "id", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.Sequence, null, seqFileId, true, null);
      TabFileColRefProd = _dbTableFile.AddColumn(255, "ref_prod", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      // version must pass the 'version' pattern, while versionstring next to it takes any text.
      TabFileColVersion = _dbTableFile.AddColumn(255, "version", _dbManager.Repository.DataTypeSet.DataType("version"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabFileColVersionstring = _dbTableFile.AddColumn(255, "versionstring", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabFileColDatetime = _dbTableFile.AddColumn(255, "datetime", _dbManager.Repository.DataTypeSet.DataType("xs:dateTime"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabFileColSystem = _dbTableFile.AddColumn(255, "system", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabFileColMode = _dbTableFile.AddColumn(255, "mode", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabFileColQuality = _dbTableFile.AddColumn(255, "quality", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabFileColLevel = _dbTableFile.AddColumn(255, "level", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabFileColSeverity = _dbTableFile.AddColumn(255, "severity", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      // langs must match 'langspaceseparated', e.g. 'en fr'.
      TabFileColLangs = _dbTableFile.AddColumn(255, "langs", _dbManager.Repository.DataTypeSet.DataType("langspaceseparated"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabFileColSize = _dbTableFile.AddColumn(255, "size", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabFileColHash = _dbTableFile.AddColumn(255, "hash", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabFileColSignedHash = _dbTableFile.AddColumn(255, "signed_hash", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabFileColUrlfile = _dbTableFile.AddColumn(255, "urlfile", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabFileColFilename = _dbTableFile.AddColumn(255, "filename", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabFileColActif = _dbTableFile.AddColumn(255, "actif", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabFileColRefEntity = _dbTableFile.AddColumn(255, "ref_entity", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabFileColRefExt = _dbTableFile.AddColumn(255, "ref_ext", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabFileColParams = _dbTableFile.AddColumn(255, "params", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      DbConstraint kFile = _dbTableFile.AddConstraintPrimary("k_file_id", null, null, TabFileColId);
      _dbTableFile.AddConstraintUnique("u_file_ref_entity", null, null, TabFileColRefEntity);
      // A product has at most one file for each combination of version, system and language list.
      // SelectFileFromRefProdVersionSystemLangs looks up exactly this key.
      _dbTableFile.AddConstraintUnique("u_file_ref_prod_version_system_langs", null, null, TabFileColRefProd, TabFileColVersion, TabFileColSystem, TabFileColLangs);

      /////////////////////////////
      // depend
      ////////////////////////////
      _dbTableDepend = public1.AddTable("depend", root, null, null);

      TabDependColIdRefFile = _dbTableDepend.AddColumn(255, "id_ref_file", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabDependColIdRefProduct = _dbTableDepend.AddColumn(255, "id_ref_product", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabDependColMinversion = _dbTableDepend.AddColumn(255, "minversion", _dbManager.Repository.DataTypeSet.DataType("version"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabDependColMaxversion = _dbTableDepend.AddColumn(255, "maxversion", _dbManager.Repository.DataTypeSet.DataType("version"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabDependColSystem = _dbTableDepend.AddColumn(255, "system", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabDependColParams = _dbTableDepend.AddColumn(255, "params", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      // Each file depends on a given product at most once. The version range and system for that
      // dependency sit in the other columns.
      _dbTableDepend.AddConstraintPrimary("k_depend_id", null, null, TabDependColIdRefFile, TabDependColIdRefProduct);

      /////////////////////////////
      // logtype
      ////////////////////////////
      _dbTableLogtype = public1.AddTable("logtype", root, null, null);

      // Log-type ids default from seqLogtypeId. Both report and log refer to this key.
      TabLogtypeColId = _dbTableLogtype.AddColumn(255, "id", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.Sequence, null, seqLogtypeId, false, null);
      TabLogtypeColName = _dbTableLogtype.AddColumn(255, "name", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabLogtypeColDescription = _dbTableLogtype.AddColumn(255, "description", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabLogtypeColParams = _dbTableLogtype.AddColumn(255, "params", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      DbConstraint kLogtype = _dbTableLogtype.AddConstraintPrimary("k_logtype", null, null, TabLogtypeColId);

      /////////////////////////////
      // report
      ////////////////////////////
      _dbTableReport = public1.AddTable("report", root, null, null);

      TabReportColId = _dbTableReport.AddColumn(255, "id", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.Sequence, null, seqReportId, false, null);
      TabReportColRefOwner = _dbTableReport.AddColumn(255, "ref_owner", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabReportColRefContact = _dbTableReport.AddColumn(255, "ref_contact", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabReportColRefLogtype = _dbTableReport.AddColumn(255, "ref_logtype", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      // lastsend and nextsend are xs:date values and frequency is an xs:duration, giving each
      // report a send schedule.
      TabReportColLastsend = _dbTableReport.AddColumn(255, "lastsend", _dbManager.Repository.DataTypeSet.DataType("xs:date"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabReportColNextsend = _dbTableReport.AddColumn(255, "nextsend", _dbManager.Repository.DataTypeSet.DataType("xs:date"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabReportColFrequency = _dbTableReport.AddColumn(255, "frequency", _dbManager.Repository.DataTypeSet.DataType("xs:duration"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabReportColActif = _dbTableReport.AddColumn(255, "actif", _dbManager.Repository.DataTypeSet.DataType("xs:int"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabReportColParams = _dbTableReport.AddColumn(255, "params", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      _dbTableReport.AddConstraintPrimary("k_report", null, null, TabReportColId);
      // The unique key allows one report per combination of owner, contact and log type.
      _dbTableReport.AddConstraintUnique("u_report_ref_owner_contact_logtype", null, null, TabReportColRefOwner, TabReportColRefContact, TabReportColRefLogtype);

      /////////////////////////////
      // log
      ////////////////////////////
      _dbTableLog = public1.AddTable("log", root, null, null);

      // Log rows get no key constraint. They refer to a log type and an owner and carry a
      // timestamp, an action and params.
      TabLogColRefLogtype = _dbTableLog.AddColumn(255, "ref_logtype", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabLogColRefOwner = _dbTableLog.AddColumn(255, "ref_owner", _dbManager.Repository.DataTypeSet.DataType("xs:long"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabLogColDatetime = _dbTableLog.AddColumn(255, "datetime", _dbManager.Repository.DataTypeSet.DataType("xs:dateTime"), DbColumn.DefaultExpressionTypeOption.None, null, null, true, null);
      TabLogColAction = _dbTableLog.AddColumn(255, "action", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);
      TabLogColParams = _dbTableLog.AddColumn(255, "params", _dbManager.Repository.DataTypeSet.DataType("xs:string"), DbColumn.DefaultExpressionTypeOption.None, null, null, false, null);

      /////////////////////////////
      // foreign keys
      ////////////////////////////
      _dbTableOwner.AddConstraintForeign("r_owner_ref_country", null, kCountry, DbConstraint.MatchOption.Simple, null, null, TabOwnerColRefCountry);
      // Every foreign key is declared here, after all tables and their primary keys exist, and
      // each one names the referenced primary-key constraint rather than a table. Three are
      // self-references: owner.ref_salesoffice to owner, trans_entity.ref_entity to trans_entity,
      // and category.ref_cat to category.
      _dbTableOwner.AddConstraintForeign("r_owner_ref_salesoffice", null, kOwner, DbConstraint.MatchOption.Simple, null, null, TabOwnerColRefSalesoffice);
      _dbTableSalesoffice.AddConstraintForeign("r_salesoffice_id_ref_owner", null, kOwner, DbConstraint.MatchOption.Simple, null, null, TabSalesofficeColIdRefOwner);
      _dbTableCollaborator.AddConstraintForeign("r_collaborator_id_ref_owner", null, kOwner, DbConstraint.MatchOption.Simple, null, null, TabCollaboratorColIdRefOwner);
      // Both collaborator columns point at owner.id, so both sides of a collaboration are owners.
      _dbTableCollaborator.AddConstraintForeign("r_collaborator_id_ref_collaborator", null, kOwner, DbConstraint.MatchOption.Simple, null, null, TabCollaboratorColIdRefCollaborator);
      _dbTableContact.AddConstraintForeign("r_contact_ref_owner", null, kOwner, DbConstraint.MatchOption.Simple, null, null, TabContactColRefOwner);
      _dbTableTransentity.AddConstraintForeign("r_entity_ref_entity_ref_trans_entity_id", null, kTransentity, DbConstraint.MatchOption.Simple, null, null, TabTransentityColRefEntity);
      _dbTableTranstext.AddConstraintForeign("r_lang_ref_trans_lang_code", null, kTranslang, DbConstraint.MatchOption.Simple, null, null, TabTranstextColLang);
      _dbTableTranstext.AddConstraintForeign("r_text_ref_entity_ref_trans_entity_id", null, kTransentity, DbConstraint.MatchOption.Simple, null, null, TabTranstextColRefEntity);
      // The author of a translated text is an owner, which is why InsertTranstext's fixed '1'
      // refers to an owner id.
      _dbTableTranstext.AddConstraintForeign("r_text_ref_author_ref_owner_id", null, kOwner, DbConstraint.MatchOption.Simple, null, null, TabTranstextColRefAuthor);
      _dbTableCategory.AddConstraintForeign("r_cat_ref_cat", null, kCategory, DbConstraint.MatchOption.Simple, null, null, TabCategoryColRefCat);
      _dbTableCategory.AddConstraintForeign("r_cat_ref_entity", null, kTransentity, DbConstraint.MatchOption.Simple, null, null, TabCategoryColRefEntity);
      _dbTableProduct.AddConstraintForeign("r_product_ref_category", null, kCategory, DbConstraint.MatchOption.Simple, null, null, TabProductColRefCat);
      _dbTableProduct.AddConstraintForeign("r_product_ref_entity", null, kTransentity, DbConstraint.MatchOption.Simple, null, null, TabProductColRefEntity);
      _dbTableProduct.AddConstraintForeign("r_product_ref_owner_id", null, kOwner, DbConstraint.MatchOption.Simple, null, null, TabProductColRefOwner);
      // Licenses, files and dependencies all hang off product.id, so they refer to the product key
      // rather than to its entity.
      _dbTableLicense.AddConstraintForeign("r_license_id_ref_prod", null, kProduct, DbConstraint.MatchOption.Simple, null, null, TabLicenseColIdRefProd);
      _dbTableFile.AddConstraintForeign("r_file_ref_prod", null, kProduct, DbConstraint.MatchOption.Simple, null, null, TabFileColRefProd);
      _dbTableFile.AddConstraintForeign("r_file_entity_ref_trans_entity", null, kTransentity, DbConstraint.MatchOption.Simple, null, null, TabFileColRefEntity);
      _dbTableDepend.AddConstraintForeign("r_depend_ref_to_file_id", null, kFile, DbConstraint.MatchOption.Simple, null, null, TabDependColIdRefFile);
      _dbTableDepend.AddConstraintForeign("r_depend_ref_to_product_id", null, kProduct, DbConstraint.MatchOption.Simple, null, null, TabDependColIdRefProduct);
      _dbTableReport.AddConstraintForeign("r_report_ref_owner", null, kOwner, DbConstraint.MatchOption.Simple, null, null, TabReportColRefOwner);
      _dbTableReport.AddConstraintForeign("r_report_ref_contact", null, kContact, DbConstraint.MatchOption.Simple, null, null, TabReportColRefContact);
      _dbTableReport.AddConstraintForeign("r_report_ref_logtype", null, kLogtype, DbConstraint.MatchOption.Simple, null, null, TabReportColRefLogtype);
      _dbTableLog.AddConstraintForeign("r_log_ref_owner", null, kOwner, DbConstraint.MatchOption.Simple, null, null, TabLogColRefOwner);
      _dbTableLog.AddConstraintForeign("r_log_ref_logtype", null, kLogtype, DbConstraint.MatchOption.Simple, null, null, TabLogColRefLogtype);
    }

    /// <summary>
    /// Expects the path root/data/updatemanager/public. Under it sits one child per table, named
    /// like the table, holding one element per row whose attributes are column names with string
    /// values. Tables absent from the document are skipped. Elements that match no table are never
    /// visited, because the loop is driven by the schema's tables.
    /// </summary>
    void ImportData(XDocument xDocument)
    {
      // Element returns null for a missing step. A document without data/updatemanager/public
      // therefore makes this chain or the loop below throw NullReferenceException.
      XElement dbData = xDocument.Root.Element("data").Element("updatemanager").Element("public");

      // treat all known tables
      foreach (DbTable table in _dbManager.Repository.Database("updatemanager").Schema("public").Tables())
      {
        // Matched by the table's Name, e.g. rows for 'trans_text' sit under a trans_text element.
        XElement xTable = dbData.Element(table.Name);
        if (xTable != null)
        {
          // all tupples
          foreach (XElement xTupple in xTable.Elements())
          {
            // Builds the alternating argument list Insert expects: column, value, column, value. A
            // constant row with name="x" and value="y" becomes [TabConstantColName, "x",
            // TabConstantColValue, "y"], whatever the row element is called.
            List<object> columns = new List<object>();
            foreach (XAttribute xAttribute in xTupple.Attributes())
            {
              columns.Add(table.Column(xAttribute.Name.LocalName));
              // Values go in as the attribute's text, so the column types and patterns declared in
              // CreateDb apply to that text.
              columns.Add((string)xAttribute);
            }
            // Rows are inserted one at a time in the order the tables are enumerated. In CreateDb,
            // every referenced table is added before the tables that refer to it, apart from
            // self-references.
            table.Insert(columns.ToArray());
          }
        }
      }
    }

    #region Work directly with database

    /// <summary>
    /// Serialises the live data element with indentation (SaveOptions.None).
    /// </summary>
    public override string ToString()
    {
      return _dbManager.XData.ToString(SaveOptions.None);
    }

    /// <summary>
    /// Build XML by Content
    /// </summary>
    /// <returns>XML content</returns>
    public XElement ToXElement()
    {
      // The XElement copy constructor makes a deep copy of the repositories root, so changes to
      // the returned element do not reach the database.
      return new XElement(_dbManager.XRootDbRepositories);
    }

    #endregion

    #region Table Constant

    /// <summary>
    /// Both arguments are required. The name must be a valid NCName not yet used, since it is the
    /// constant table's key.
    /// </summary>
    public XElement InsertConstant(string name, string value)
    {
      if (name == null || value == null)
        throw new ArgumentNullException();
      return _dbTableConstant.Insert(TabConstantColName, name, TabConstantColValue, value);
    }

    /// <summary>
    /// Returns null when no constant has that name; the key allows at most one match.
    /// </summary>
    public XElement SelectConstantFromName(string name)
    {
      return _dbTableConstant.Select(TabConstantColName, name).FirstOrDefault();
    }

    /// <summary>
    /// Generic filter over constants, e.g. SelectConstant(TabConstantColValue, "1") for every
    /// constant whose value is "1".
    /// </summary>
    public IEnumerable<XElement> SelectConstant(params object[] aColumnsValues)
    {
      return _dbTableConstant.Select(aColumnsValues);
    }

    /// <param name="xTuples">tuple must be a constant tuple</param>
    /// <exception cref="ArgumentNullException">xTuples is null</exception>
    /// <exception cref="ArgumentException">one of the tuples not belong to the curently constant table</exception>
    /// <exception cref="ArgumentNullException">aColumnsValues is null or empty</exception>
    /// <exception cref="ArgumentNullException">all value of columns must be not null</exception>
    /// <exception cref="ArgumentException">all column must be from constant table</exception>
    /// <exception cref="NotSupportedException">Primary and Unique keys cannot be updated</exception>
    public IEnumerable<XElement> UpdateConstant(IEnumerable<XElement> xTuples, params object[] aColumnsValues)
    {
      return _dbTableConstant.Update(xTuples, aColumnsValues);
    }

    /// <summary>
    /// Same contract as every single-column getter in this class. Null throws
    /// ArgumentNullException, a tuple whose Parent is not this table's data element throws
    /// ArgumentException, and a missing attribute comes back as null through the explicit string
    /// conversion.
    /// </summary>
    public string GetConstantName(XElement xEntity)
    {
      if (xEntity == null)
        throw new ArgumentNullException();
      if (xEntity.Parent != _dbTableConstant.XDataTable)
        throw new ArgumentException();
      return (string)xEntity.Attribute(TabConstantColName.Name);
    }

    /// <summary>
    /// Returns the stored text unparsed; the value column is xs:string.
    /// </summary>
    public string GetConstantValue(XElement xEntity)
    {
      if (xEntity == null)
        throw new ArgumentNullException();
      if (xEntity.Parent != _dbTableConstant.XDataTable)
        throw new ArgumentException();
      return (string)xEntity.Attribute(TabConstantColValue.Name);
    }
    #endregion

    #region Table Language

    /// <summary>
    /// Stores the culture's Name as code, plus its English and native display names. A null
    /// cultureInfo throws NullReferenceException at the first property access.
    /// </summary>
    public XElement InsertTranslang(CultureInfo cultureInfo)
    {
      return _dbTableTranslang.Insert(TabTranslangColCode, cultureInfo.Name, TabTranslangColEnglishname, cultureInfo.EnglishName, TabTranslangColNativename, cultureInfo.NativeName);
    }

    /// <summary>
    /// Matches only on the code column, unlike the string overload below.
    /// </summary>
    public XElement SelectTranslangFromCode(CultureInfo cultureInfo)
    {
      return _dbTableTranslang.Select(TabTranslangColCode, cultureInfo.Name).FirstOrDefault();
    }

    /// <summary>
    /// Tries three columns in turn and returns the first hit: code, then englishname, then
    /// nativename. A caller may therefore pass either a culture code or a display name, and null
    /// comes back only when all three miss.
    /// </summary>
    public XElement SelectTranslangFromCode(string code)
    {
      XElement xLang = _dbTableTranslang.Select(TabTranslangColCode, code).FirstOrDefault();
      if (xLang != null)
        return xLang;
      xLang = _dbTableTranslang.Select(TabTranslangColEnglishname, code).FirstOrDefault();
      if (xLang != null)
        return xLang;
      xLang = _dbTableTranslang.Select(TabTranslangColNativename, code).FirstOrDefault();
      return xLang;
    }

    /// <summary>
    /// With no arguments it is used elsewhere, in CultureInfos, to list every language row.
    /// </summary>
    public IEnumerable<XElement> SelectTranslang(params object[] aColumnsValues)
    {
      return _dbTableTranslang.Select(aColumnsValues);
    }

    /// <returns>xTranslang</returns>
    /// <exception cref="ArgumentNullException">xTranslang is null</exception>
    /// <exception cref="ArgumentNullException">cultureInfo is null</exception>
    /// <exception cref="ArgumentException">xTranslang is not a member of table 'translang'</exception>
    /// <exception cref="NotSupportedException">Primary and Unique keys cannot be updated</exception>
    public XElement UpdateTranslang(XElement xTranslang, CultureInfo cultureInfo)
    {
      // Update takes a sequence of tuples, so the single tuple is wrapped in an array. The same
      // element is returned so calls can be chained.
      _dbTableTranslang.Update(new[] { xTranslang }, TabTranslangColCode, cultureInfo.Name);
      return xTranslang;
    }

    public IEnumerable<XElement> UpdateTranslang(IEnumerable<XElement> xTuples, params object[] aColumnsValues)
    {
      return _dbTableTranslang.Update(xTuples, aColumnsValues);
    }

    /// <summary>
    /// Returns the element it was given so callers can still read its values.
    /// </summary>
    public XElement DeleteTranslang(XElement xTranslang)
    {
      _dbTableTranslang.Delete(new[] { xTranslang });
      return xTranslang;
    }

    /// <summary>
    /// The code is the culture Name written by InsertTranslang, and GetCultureInfoFromTransLangCode
    /// turns it back into a CultureInfo.
    /// </summary>
    public string GetTranslangCode(XElement xTranslang)
    {
      if (xTranslang == null)
        throw new ArgumentNullException();
      if (xTranslang.Parent != _dbTableTranslang.XDataTable)
        throw new ArgumentException();
      return (string)xTranslang.Attribute(TabTranslangColCode.Name);
    }

    public string GetTranslangEnglishname(XElement xTranslang)
    {
      if (xTranslang == null)
        throw new ArgumentNullException();
      if (xTranslang.Parent != _dbTableTranslang.XDataTable)
        throw new ArgumentException();
      return (string)xTranslang.Attribute(TabTranslangColEnglishname.Name);
    }

    public string GetTranslangNativename(XElement xTranslang)
    {
      if (xTranslang == null)
        throw new ArgumentNullException();
      if (xTranslang.Parent != _dbTableTranslang.XDataTable)
        throw new ArgumentException();
      return (string)xTranslang.Attribute(TabTranslangColNativename.Name);
    }

    /// <summary>
    /// Follows trans_text.lang to its language row through the string overload of
    /// SelectTranslangFromCode. That overload also falls back to matching the display-name columns.
    /// </summary>
    public XElement GetTranslangFromTranstextLang(XElement xTranstext)
    {
      if (xTranstext == null)
        throw new ArgumentNullException();
      if (xTranstext.Parent != _dbTableTranstext.XDataTable)
        throw new ArgumentException();
      return SelectTranslangFromCode((string)xTranstext.Attribute(TabTranstextColLang.Name));
    }
    #endregion

    #region Table Transentity

    /// <returns>created transentity</returns>
    /// <exception cref="ArgumentException">id must be unique</exception>
    public XElement InsertTransentity(long id, string idstring, XElement refEntity = null, string location = null, string comment = null)
    {
      // refEntity is optional. When given, it must be a trans_entity tuple, and its id string
      // becomes the parent reference.
      string sRefEntity = null;
      if (refEntity != null)
        sRefEntity = GetTransentityId(refEntity);
      // This overload writes the id explicitly; the overload below omits it, so seqTransentityId
      // supplies it.
      return _dbTableTransentity.Insert(TabTransentityColId, id, TabTransentityColIdstring, idstring, TabTransentityColRefEntity, sRefEntity, TabTransentityColLocation, location, TabTransentityColComment, comment);
    }

    /// <returns>created transentity</returns>
    public XElement InsertTransentity(string idstring, XElement refEntity, string location, string comment)
    {
      string sRefEntity = null;
      if (refEntity != null)
        sRefEntity = GetTransentityId(refEntity);
      // Without an id argument, the sequence assigns one; read it back with GetTransentityId.
      return _dbTableTransentity.Insert(TabTransentityColIdstring, idstring, TabTransentityColRefEntity, sRefEntity, TabTransentityColLocation, location, TabTransentityColComment, comment);
    }

    /// <summary>
    /// The id is compared as a string, matching how ids are read back through GetTransentityId.
    /// </summary>
    public XElement SelectTransentityFromId(string id)
    {
      return _dbTableTransentity.Select(TabTransentityColId, id).FirstOrDefault();
    }

    /// <summary>
    /// idstring is unique, so at most one entity matches; GetSetText builds its find-or-create on
    /// this lookup.
    /// </summary>
    public XElement SelectTransentityFromIdstring(string idstring)
    {
      return _dbTableTransentity.Select(TabTransentityColIdstring, idstring).FirstOrDefault();
    }

    public IEnumerable<XElement> SelectTransentity(params object[] aColumnsValues)
    {
      return _dbTableTransentity.Select(aColumnsValues);
    }

    /// <summary>
    /// Update transentity with new values and return it
    /// </summary>
    /// <returns>'xTransentity'</returns>
    public XElement UpdateTransentity(XElement xTransentity, string idstring, XElement refEntity, string locations, string comment)
    {
      // Optional parent, resolved the same way as in InsertTransentity.
      string sRefEntity = null;
      if (refEntity != null)
        sRefEntity = GetTransentityId(refEntity);
      // All four columns are rewritten, so a caller keeps a value only by passing the current one.
      _dbTableTransentity.Update(new[] { xTransentity }, TabTransentityColIdstring, idstring, TabTransentityColRefEntity, sRefEntity, TabTransentityColLocation, locations, TabTransentityColComment, comment);
      return xTransentity;
    }

    public IEnumerable<XElement> UpdateTransentity(IEnumerable<XElement> xTuples, params object[] aColumnsValues)
    {
      return _dbTableTransentity.Update(xTuples, aColumnsValues);
    }

    /// <summary>
    /// Delete transentity
    /// </summary>
    /// <returns>'xTransentity'</returns>
    public XElement DeleteTransentity(XElement xTransentity)
    {
      // Wrapped in an array because Delete takes a sequence; texts, categories, products or files
      // that refer to this entity are not touched by this method.
      _dbTableTransentity.Delete(new[] { xTransentity });
      return xTransentity;
    }

    /// <summary>
    /// Ids come back as strings and are passed as strings to the Select*FromId lookups.
    /// </summary>
    public string GetTransentityId(XElement xTransentity)
    {
      if (xTransentity == null)
        throw new ArgumentNullException();
      if (xTransentity.Parent != _dbTableTransentity.XDataTable)
        throw new ArgumentException();
      return (string)xTransentity.Attribute(TabTransentityColId.Name);
    }

    public string GetTransentityIdstring(XElement xTransentity)
    {
      if (xTransentity == null)
        throw new ArgumentNullException();
      if (xTransentity.Parent != _dbTableTransentity.XDataTable)
        throw new ArgumentException();
      return (string)xTransentity.Attribute(TabTransentityColIdstring.Name);
    }

    /// <summary>
    /// Returns the parent's id string, or null for an entity without a parent.
    /// </summary>
    public string GetTransentityRefEntity(XElement xTransentity)
    {
      if (xTransentity == null)
        throw new ArgumentNullException();
      if (xTransentity.Parent != _dbTableTransentity.XDataTable)
        throw new ArgumentException();
      return (string)xTransentity.Attribute(TabTransentityColRefEntity.Name);
    }

    public string GetTransentityLocation(XElement xTransentity)
    {
      if (xTransentity == null)
        throw new ArgumentNullException();
      if (xTransentity.Parent != _dbTableTransentity.XDataTable)
        throw new ArgumentException();
      return (string)xTransentity.Attribute(TabTransentityColLocation.Name);
    }

    public string GetTransentityComment(XElement xTransentity)
    {
      if (xTransentity == null)
        throw new ArgumentNullException();
      if (xTransentity.Parent != _dbTableTransentity.XDataTable)
        throw new ArgumentException();
      return (string)xTransentity.Attribute(TabTransentityColComment.Name);
    }

    /// <summary>
    /// Returns the parent entity, or null when the ref_entity attribute is absent.
    /// </summary>
    public XElement GetTransentityFromTransentityRefEntity(XElement xTransentity)
    {
      if (xTransentity == null)
        throw new ArgumentNullException();
      if (xTransentity.Parent != _dbTableTransentity.XDataTable)
        throw new ArgumentException();
      string refent = GetTransentityRefEntity(xTransentity);
      // Only null is tested here, while the category, product and file versions below also treat
      // an empty string as no reference.
      if (refent == null)
        return null;
      return SelectTransentityFromId(refent);
    }

    /// <summary>
    /// Unlike the category, product and file lookups, this passes the reference straight to
    /// SelectTransentityFromId without testing it for empty.
    /// </summary>
    public XElement GetTransentityFromTranstextRefEntity(XElement xTranstext)
    {
      if (xTranstext == null)
        throw new ArgumentNullException();
      if (xTranstext.Parent != _dbTableTranstext.XDataTable)
        throw new ArgumentException();
      return SelectTransentityFromId(GetTranstextRefEntity(xTranstext));
    }

    public XElement GetTransentityFromCategoryRefEntity(XElement xCategory)
    {
      if (xCategory == null)
        throw new ArgumentNullException();
      if (xCategory.Parent != _dbTableCategory.XDataTable)
        throw new ArgumentException();
      string refent = GetCategoryRefEntity(xCategory);
      // An empty or missing ref_entity means the category has no translated name, so null is
      // returned without a select.
      if (string.IsNullOrEmpty(refent))
        return null;
      return SelectTransentityFromId(refent);
    }

    public XElement GetTransentityFromProductRefEntity(XElement xProduct)
    {
      if (xProduct == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      string refent = GetProductRefEntity(xProduct);
      // Same rule as for categories: no reference gives null.
      if (string.IsNullOrEmpty(refent))
        return null;
      return SelectTransentityFromId(refent);
    }

    public XElement GetTransentityFromFileRefEntity(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      string refent = GetFileRefEntity(xFile);
      // Same rule as for categories: no reference gives null.
      if (string.IsNullOrEmpty(refent))
        return null;
      return SelectTransentityFromId(refent);
    }

    /// <exception cref="ArgumentNullException">xTransentity is null</exception>
    /// <exception cref="ArgumentException">xTransentity is not a member of table 'trans_entity'</exception>
    public IEnumerable<XElement> GetTransentityRelateRefEntity(XElement xTransentity)
    {
      if (xTransentity == null)
        throw new ArgumentNullException();
      if (xTransentity.Parent != _dbTableTransentity.XDataTable)
        throw new ArgumentException();
      // Returns the children, that is every entity whose ref_entity equals this entity's id.
      return SelectTransentity(TabTransentityColRefEntity, GetTransentityId(xTransentity));
    }
    #endregion

    #region Table transtext

    /// <summary>
    /// Adds a translated text for an entity in a language and keeps the selected flag consistent
    /// for that entity/language pair. refEntity and refLang are required, because their getters
    /// throw on null. A non-zero selected inserts the row as selected and then clears selected on
    /// every other selected row of the same pair. With selected = 0 and no existing row for the
    /// pair, the first text is promoted to selected = 1, so each pair starts with a current text.
    /// </summary>
    public XElement InsertTranstext(XElement refEntity, XElement refLang, int selected, string context, string text, string comment, string refExt = null)
    {
      string sRefEntity = GetTransentityId(refEntity);
      string sRefLang = GetTranslangCode(refLang);
      // Copied before the promotion below. A promoted first text leaves selectedToUpdate at 0, so
      // no clearing pass runs, since there is nothing to clear.
      int selectedToUpdate = selected;
      if (selected == 0)
      {
        if (!_dbTableTranstext.Select(TabTranstextColRefEntity, sRefEntity, TabTranstextColLang, sRefLang).Any())
          selected = 1; // must be this one by default
        else
          selectedToUpdate = 1;
      }
      // The author is always '1' here, and ref_author references owner.id.
      XElement xTranstext = _dbTableTranstext.Insert(TabTranstextColRefEntity, sRefEntity, TabTranstextColRefAuthor, "1", TabTranstextColLang, sRefLang, TabTranstextColSelected, selected, TabTranstextColContext, context, TabTranstextColText, text, TabTranstextColComment, comment, TabTranstextColRefExt, refExt);
      // The new row's id is read back after the insert, because the sequence assigned it. It is
      // needed to keep this row out of the clearing pass.
      string sId = GetTranstextId(xTranstext);
      if (selectedToUpdate != 0)
      {
        // Example: entity 5 in 'fr-FR' has selected text 12. Inserting text 20 with selected = 1
        // finds row 12 here and sets its selected to 0, leaving 20 as the current text.
        IEnumerable<XElement> xAllTranstexts = _dbTableTranstext.Select(TabTranstextColRefEntity, sRefEntity, TabTranstextColLang, sRefLang, TabTranstextColSelected, true).Where(xText => GetTranstextId(xText) != sId);
        _dbTableTranstext.Update(xAllTranstexts, TabTranstextColSelected, 0);
      }
      return xTranstext;
    }

    /// <summary>
    /// Returns null when no text has that id.
    /// </summary>
    public XElement SelectTranstextFromId(string id)
    {
      return _dbTableTranstext.Select(TabTranstextColId, id).FirstOrDefault();
    }

    /// <summary>
    /// The three filters are exactly the u_ref_entity_lang_context key, so at most one row matches.
    /// </summary>
    public XElement SelectTranstextFromRefEntityLangContext(string refentity, string lang, string context)
    {
      return _dbTableTranstext.Select(TabTranstextColRefEntity, refentity, TabTranstextColLang, lang, TabTranstextColContext, context).FirstOrDefault();
    }

    /// <summary>
    /// Uses First, not FirstOrDefault, so when the pair has no selected text it throws
    /// InvalidOperationException instead of returning null.
    /// </summary>
    public XElement SelectTranstextFromRefEntityLangSelected(string entityId, string lang)
    {
      return _dbTableTranstext.Select(TabTranstextColRefEntity, entityId, TabTranstextColLang, lang, TabTranstextColSelected, true).First();
    }

    public IEnumerable<XElement> SelectTranstext(params object[] aColumnsValues)
    {
      return _dbTableTranstext.Select(aColumnsValues);
    }

    /// <returns>modified translated value</returns>
    /// <exception cref="ArgumentNullException">xTranstext is null</exception>
    /// <exception cref="ArgumentException">xTranstext is not a member of trans_text table</exception>
    public XElement UpdateTranstext(XElement xTranstext, int selected, string text, string comment, string refExt)
    {
      // newSelected records whether the caller asks to make this text the current one.
      bool newSelected = selected != 0;
      // A row that is already selected, meaning any stored value but '0' including a missing
      // attribute, keeps selected = 1 and skips the clearing pass, so this call cannot deselect a
      // current text. Example: stored '0' and called with 1, the row becomes 1 and the others of
      // its entity and language are cleared; stored '1' and called with 0, the row stays 1.
      if (GetTranstextSelected(xTranstext) != "0")
      {
        selected = 1;
        newSelected = false;
      }
      // Text, comment and refExt are always overwritten with the arguments, null included.
      _dbTableTranstext.Update(new[] { xTranstext }, TabTranstextColSelected, selected, TabTranstextColText, text, TabTranstextColComment, comment, TabTranstextColRefExt, refExt);
      if (newSelected)
      {
        {
          // Entity, language and id are read after the update. The id keeps the just-updated row
          // out of the clearing pass.
          string sEntity = GetTranstextRefEntity(xTranstext);
          string sLang = GetTranstextLang(xTranstext);
          string sId = GetTranstextId(xTranstext);
          IEnumerable<XElement> xOldSelectedTranstext = _dbTableTranstext.Select(TabTranstextColRefEntity, sEntity, TabTranstextColLang, sLang, TabTranstextColSelected, true).Where(xExistingText => GetTranstextId(xExistingText) != sId);
          _dbTableTranstext.Update(xOldSelectedTranstext, TabTranstextColSelected, false);
        }
      }
      return xTranstext;
    }

    public IEnumerable<XElement> UpdateTranstext(IEnumerable<XElement> xTuples, params object[] aColumnsValues)
    {
      return _dbTableTranstext.Update(xTuples, aColumnsValues);
    }

    /// <summary>
    /// Returns the element it was given; rows that name this text are not looked up.
    /// </summary>
    public XElement DeleteTranstext(XElement xTranstext)
    {
      _dbTableTranstext.Delete(new[] { xTranstext });
      return xTranstext;
    }

    public string GetTranstextId(XElement xTranstext)
    {
      if (xTranstext == null)
        throw new ArgumentNullException();
      if (xTranstext.Parent != _dbTableTranstext.XDataTable)
        throw new ArgumentException();
      return (string)xTranstext.Attribute(TabTranstextColId.Name);
    }

    public string GetTranstextRefEntity(XElement xTranstext)
    {
      if (xTranstext == null)
        throw new ArgumentNullException();
      if (xTranstext.Parent != _dbTableTranstext.XDataTable)
        throw new ArgumentException();
      return (string)xTranstext.Attribute(TabTranstextColRefEntity.Name);
    }

    public string GetTranstextRefAuthor(XElement xTranstext)
    {
      if (xTranstext == null)
        throw new ArgumentNullException();
      if (xTranstext.Parent != _dbTableTranstext.XDataTable)
        throw new ArgumentException();
      return (string)xTranstext.Attribute(TabTranstextColRefAuthor.Name);
    }

    public string GetTranstextLang(XElement xTranstext)
    {
      if (xTranstext == null)
        throw new ArgumentNullException();
      if (xTranstext.Parent != _dbTableTranstext.XDataTable)
        throw new ArgumentException();
      return (string)xTranstext.Attribute(TabTranstextColLang.Name);
    }

    /// <summary>
    /// Returns the raw string, e.g. '0' or '1'. Callers in this class compare it with '0' instead
    /// of parsing it.
    /// </summary>
    public string GetTranstextSelected(XElement xTranstext)
    {
      if (xTranstext == null)
        throw new ArgumentNullException();
      if (xTranstext.Parent != _dbTableTranstext.XDataTable)
        throw new ArgumentException();
      return (string)xTranstext.Attribute(TabTranstextColSelected.Name);
    }

    public string GetTranstextContext(XElement xTranstext)
    {
      if (xTranstext == null)
        throw new ArgumentNullException();
      if (xTranstext.Parent != _dbTableTranstext.XDataTable)
        throw new ArgumentException();
      return (string)xTranstext.Attribute(TabTranstextColContext.Name);
    }

    public string GetTranstextText(XElement xTranstext)
    {
      if (xTranstext == null)
        throw new ArgumentNullException();
      if (xTranstext.Parent != _dbTableTranstext.XDataTable)
        throw new ArgumentException();
      return (string)xTranstext.Attribute(TabTranstextColText.Name);
    }

    public string GetTranstextComment(XElement xTranstext)
    {
      if (xTranstext == null)
        throw new ArgumentNullException();
      if (xTranstext.Parent != _dbTableTranstext.XDataTable)
        throw new ArgumentException();
      return (string)xTranstext.Attribute(TabTranstextColComment.Name);
    }

    public string GetTranstextRefExt(XElement xTranstext)
    {
      if (xTranstext == null)
        throw new ArgumentNullException();
      if (xTranstext.Parent != _dbTableTranstext.XDataTable)
        throw new ArgumentException();
      return (string)xTranstext.Attribute(TabTranstextColRefExt.Name);
    }

    /// <summary>
    /// Returns all texts of one entity, in every language and context, selected or not; GetText
    /// filters this list.
    /// </summary>
    public IEnumerable<XElement> GetTranstextRelateRefEntity(XElement xTransentity)
    {
      if (xTransentity == null)
        throw new ArgumentNullException();
      if (xTransentity.Parent != _dbTableTransentity.XDataTable)
        throw new ArgumentException();
      return SelectTranstext(TabTranstextColRefEntity, GetTransentityId(xTransentity));
    }

    public IEnumerable<XElement> GetTranstextRelateRefAuthor(XElement xOwner)
    {
      if (xOwner == null)
        throw new ArgumentNullException();
      if (xOwner.Parent != _dbTableOwner.XDataTable)
        throw new ArgumentException();
      // Every text whose ref_author is this owner; InsertTranstext always writes '1' there.
      return SelectTranstext(TabTranstextColRefAuthor, GetOwnerId(xOwner));
    }

    public IEnumerable<XElement> GetTranstextRelateLang(XElement xTranslang)
    {
      if (xTranslang == null)
        throw new ArgumentNullException();
      if (xTranslang.Parent != _dbTableTranslang.XDataTable)
        throw new ArgumentException();
      // Every text stored in that language, across all entities.
      return SelectTranstext(TabTranstextColLang, GetTranslangCode(xTranslang));
    }
    #endregion

    #region Table category

    /// <returns>created category</returns>
    public XElement InsertCategory(long id, XElement refCategory, XElement refEntity, int position, int actif, string refExt)
    {
      // Both references are optional: a null refCategory makes a root category, and a null
      // refEntity leaves the category without a translated name.
      string sRefCategory = null;
      if (refCategory != null)
        sRefCategory = GetCategoryId(refCategory);
      string sRefEntity = null;
      if (refEntity != null)
        sRefEntity = GetTransentityId(refEntity);
      // Explicit-id variant; the overload below omits the id so seqCategoryId assigns it.
      return _dbTableCategory.Insert(TabCategoryColId, id, TabCategoryColRefCat, sRefCategory, TabCategoryColRefEntity, sRefEntity, TabCategoryColPosition, position, TabCategoryColActif, actif, TabCategoryColRefExt, refExt);
    }

    /// <returns>created category</returns>
    public XElement InsertCategory(XElement refCategory, XElement refEntity, int position, int actif, string refExt = null)
    {
      string sRefCategory = null;
      if (refCategory != null)
        sRefCategory = GetCategoryId(refCategory);
      string sRefEntity = null;
      if (refEntity != null)
        sRefEntity = GetTransentityId(refEntity);
      // No id is passed, so the sequence assigns one.
      return _dbTableCategory.Insert(TabCategoryColRefCat, sRefCategory, TabCategoryColRefEntity, sRefEntity, TabCategoryColPosition, position, TabCategoryColActif, actif, TabCategoryColRefExt, refExt);
    }

    /// <summary>
    /// Form of the client scan: a category given first is returned as it is, so a scan run again
    /// reuses it; otherwise a new category is made under refCategory. The category table has no
    /// owner, level or params column, so those arguments are not stored.
    /// </summary>
    /// <returns>the given or created category</returns>
    public XElement InsertCategory(XElement xCategory, XElement refCategory, XElement refOwner, int position, int actif, int level, string refExt = null, string @params = null)
    {
      if (xCategory != null)
        return xCategory;
      return InsertCategory(refCategory, null, position, actif, refExt);
    }

    /// <summary>
    /// Root categories whose ref_ext names them root=name; when there is none yet, one is created.
    /// </summary>
    public IEnumerable<XElement> SelectExistingOrNewCategoryRootFromName(string name)
    {
      // Scans category.ref_ext for the pair root=name through the key-value helpers and keeps only
      // rows without ref_cat. A category carrying root=name under another category is not a root
      // and is ignored. ToArray fixes the result before any insert happens.
      XElement[] xCategories = SelectTupleByKeyValueString(TabCategoryColRefExt, "root", name).Where(xCategory => GetCategoryRefCat(xCategory) == null).ToArray();
      // On a miss, creates one root with no parent, no entity, position 0, actif 1 and a ref_ext
      // holding only root=name, so the next call with the same name finds it.
      if (xCategories.Length == 0)
        xCategories = new[] { InsertCategory(null, null, 0, 1, KeyValueStringConverter.ConvertKeyValuesToString("root", name)) };
      return xCategories;
    }

    /// <summary>
    /// Returns null when no category has that id.
    /// </summary>
    public XElement SelectCategoryFromId(string id)
    {
      return _dbTableCategory.Select(TabCategoryColId, id).FirstOrDefault();
    }

    public XElement SelectCategoryFromRefEntity(string refentity)
    {
      return _dbTableCategory.Select(TabCategoryColRefEntity, refentity).FirstOrDefault();
    }

    public IEnumerable<XElement> SelectCategory(params object[] aColumnsValues)
    {
      return _dbTableCategory.Select(aColumnsValues);
    }

    /// <param name="xTuples">tuple must be a category tuple</param>
    /// <exception cref="ArgumentNullException">xTuples is null</exception>
    /// <exception cref="ArgumentException">one of the tuples not belong to the curently category table</exception>
    /// <exception cref="ArgumentNullException">aColumnsValues is null or empty</exception>
    /// <exception cref="ArgumentNullException">all value of columns must be not null</exception>
    /// <exception cref="ArgumentException">all column must be from category table</exception>
    /// <exception cref="NotSupportedException">Primary and Unique keys cannot be updated</exception>
    /// <exception cref="ArgumentException">Try to update 'ref_cat' witch is recursive on self</exception>
    public IEnumerable<XElement> UpdateCategory(IEnumerable<XElement> xTuples, params object[] aColumnsValues)
    {
      // Generic update over categories; the tuples must already belong to the category table.
      return _dbTableCategory.Update(xTuples, aColumnsValues);
    }

    /// <summary>
    /// The id comes back as a string; InsertProduct and the child lookups pass it on as is.
    /// </summary>
    public string GetCategoryId(XElement xCategory)
    {
      if (xCategory == null)
        throw new ArgumentNullException();
      if (xCategory.Parent != _dbTableCategory.XDataTable)
        throw new ArgumentException();
      return (string)xCategory.Attribute(TabCategoryColId.Name);
    }

    public string GetCategoryRefCat(XElement xCategory)
    {
      if (xCategory == null)
        throw new ArgumentNullException();
      if (xCategory.Parent != _dbTableCategory.XDataTable)
        throw new ArgumentException();
      return (string)xCategory.Attribute(TabCategoryColRefCat.Name);
    }

    public string GetCategoryRefEntity(XElement xCategory)
    {
      if (xCategory == null)
        throw new ArgumentNullException();
      if (xCategory.Parent != _dbTableCategory.XDataTable)
        throw new ArgumentException();
      return (string)xCategory.Attribute(TabCategoryColRefEntity.Name);
    }

    public string GetCategoryPosition(XElement xCategory)
    {
      if (xCategory == null)
        throw new ArgumentNullException();
      if (xCategory.Parent != _dbTableCategory.XDataTable)
        throw new ArgumentException();
      return (string)xCategory.Attribute(TabCategoryColPosition.Name);
    }

    public string GetCategoryActif(XElement xCategory)
    {
      if (xCategory == null)
        throw new ArgumentNullException();
      if (xCategory.Parent != _dbTableCategory.XDataTable)
        throw new ArgumentException();
      return (string)xCategory.Attribute(TabCategoryColActif.Name);
    }

    public string GetCategoryRefExt(XElement xCategory)
    {
      if (xCategory == null)
        throw new ArgumentNullException();
      if (xCategory.Parent != _dbTableCategory.XDataTable)
        throw new ArgumentException();
      return (string)xCategory.Attribute(TabCategoryColRefExt.Name);
    }

    /// <summary>
    /// Returns the parent category, or null for a root whose ref_cat attribute is absent.
    /// </summary>
    public XElement GetCategoryFromCategoryRefCat(XElement xCategory)
    {
      if (xCategory == null)
        throw new ArgumentNullException();
      if (xCategory.Parent != _dbTableCategory.XDataTable)
        throw new ArgumentException();
      string refcat = GetCategoryRefCat(xCategory);
      if (refcat == null)
        return null;
      return SelectCategoryFromId(refcat);
    }

    public XElement GetCategoryFromProductRefCat(XElement xProduct)
    {
      if (xProduct == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      // Both InsertProduct overloads set ref_cat through GetCategoryId, so a product made there
      // always has a category id to follow.
      return SelectCategoryFromId(GetProductRefCat(xProduct));
    }

    /// <exception cref="ArgumentNullException">xCategory is null</exception>
    /// <exception cref="ArgumentException">xCategory is not a member of table 'category'</exception>
    public IEnumerable<XElement> GetCategoryRelateRefCat(XElement xCategory)
    {
      if (xCategory == null)
        throw new ArgumentNullException();
      if (xCategory.Parent != _dbTableCategory.XDataTable)
        throw new ArgumentException();
      // Returns the direct children of a category, not deeper descendants.
      return SelectCategory(TabCategoryColRefCat, GetCategoryId(xCategory));
    }

    /// <exception cref="ArgumentNullException">xTransEntity is null</exception>
    /// <exception cref="ArgumentException">xTransEntity is not a member of table 'trans_entity'</exception>
    public XElement GetCategoryRelateRefEntity(XElement xTransEntity)
    {
      if (xTransEntity == null)
        throw new ArgumentNullException();
      if (xTransEntity.Parent != _dbTableTransentity.XDataTable)
        throw new ArgumentException();
      // FirstOrDefault is enough because ref_entity is unique in category.
      return SelectCategory(TabCategoryColRefEntity, GetTransentityId(xTransEntity)).FirstOrDefault();
    }
    #endregion

    #region Table product

    /// <returns>cretaed product</returns>
    public XElement InsertProduct(long id, XElement refCategory, XElement refEntity, XElement refOwner, int position, int actif, string refExt, string @params)
    {
      // refCategory and refOwner are required, since GetCategoryId and GetOwnerId throw
      // ArgumentNullException on null; only refEntity is optional.
      string sRefEntity = null;
      if (refEntity != null)
        sRefEntity = GetTransentityId(refEntity);
      // Explicit-id variant; the overload below leaves the id to seqProductId.
      return _dbTableProduct.Insert(TabProductColId, id, TabProductColRefCat, GetCategoryId(refCategory), TabProductColRefEntity, sRefEntity, TabProductColRefOwner, GetOwnerId(refOwner), TabProductColPosition, position, TabProductColActif, actif, TabProductColRefExt, refExt, TabProductColParams, @params);
    }

    /// <returns>cretaed product</returns>
    public XElement InsertProduct(XElement refCategory, XElement refEntity, XElement refOwner, int position, int actif, string refExt, string @params)
    {
      string sRefEntity = null;
      if (refEntity != null)
        sRefEntity = GetTransentityId(refEntity);
      // No id is passed, so the sequence assigns one.
      return _dbTableProduct.Insert(TabProductColRefCat, GetCategoryId(refCategory), TabProductColRefEntity, sRefEntity, TabProductColRefOwner, GetOwnerId(refOwner), TabProductColPosition, position, TabProductColActif, actif, TabProductColRefExt, refExt, TabProductColParams, @params);
    }

    public XElement SelectProductFromId(string id)
    {
      return _dbTableProduct.Select(TabProductColId, id).FirstOrDefault();
    }

    public XElement SelectProductFromRefEntity(string refentity)
    {
      return _dbTableProduct.Select(TabProductColRefEntity, refentity).FirstOrDefault();
    }

    public IEnumerable<XElement> SelectProduct(params object[] aColumnsValues)
    {
      return _dbTableProduct.Select(aColumnsValues);
    }

    /// <param name="xTuples">tuple must be a product tuple</param>
    /// <exception cref="ArgumentNullException">xTuples is null</exception>
    /// <exception cref="ArgumentException">one of the tuples not belong to the curently product table</exception>
    /// <exception cref="ArgumentNullException">aColumnsValues is null or empty</exception>
    /// <exception cref="ArgumentNullException">all value of columns must be not null</exception>
    /// <exception cref="ArgumentException">all column must be from product table</exception>
    /// <exception cref="NotSupportedException">Primary and Unique keys cannot be updated</exception>
    public IEnumerable<XElement> UpdateProduct(IEnumerable<XElement> xTuples, params object[] aColumnsValues)
    {
      return _dbTableProduct.Update(xTuples, aColumnsValues);
    }

    /// <param name="xProduct">tuple must be a product tuple</param>
    /// <exception cref="ArgumentNullException">xProduct is null</exception>
    /// <exception cref="ArgumentException">xProduct not belong to the curently product table</exception>
    public void DeleteProduct(XElement xProduct)
    {
      // Only null is checked here; this method does not compare Parent with the product table.
      // Files, licenses and depend rows that refer to the product are not touched by it.
      if (xProduct == null)
        throw new ArgumentNullException();
      _dbTableProduct.Delete(new[] { xProduct });
    }

    /// <summary>
    /// Files, licenses and depend rows store this string as their product reference.
    /// </summary>
    public string GetProductId(XElement xProduct)
    {
      if (xProduct == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      return (string)xProduct.Attribute(TabProductColId.Name);
    }

    public string GetProductRefCat(XElement xProduct)
    {
      if (xProduct == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      return (string)xProduct.Attribute(TabProductColRefCat.Name);
    }

    public string GetProductRefEntity(XElement xProduct)
    {
      if (xProduct == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      return (string)xProduct.Attribute(TabProductColRefEntity.Name);
    }

    public string GetProductRefOwner(XElement xProduct)
    {
      if (xProduct == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      return (string)xProduct.Attribute(TabProductColRefOwner.Name);
    }

    public string GetProductPosition(XElement xProduct)
    {
      if (xProduct == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      return (string)xProduct.Attribute(TabProductColPosition.Name);
    }

    public string GetProductActif(XElement xProduct)
    {
      if (xProduct == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      return (string)xProduct.Attribute(TabProductColActif.Name);
    }

    public string GetProductRefExt(XElement xProduct)
    {
      if (xProduct == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      return (string)xProduct.Attribute(TabProductColRefExt.Name);
    }

    public string GetProductParams(XElement xProduct)
    {
      if (xProduct == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      return (string)xProduct.Attribute(TabProductColParams.Name);
    }

    public XElement GetProductFromFileRefProd(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      // Follows file.ref_prod to its product; null when no product has that id.
      return SelectProductFromId(GetFileRefProd(xFile));
    }

    public XElement GetProductFromLicenseIdRefProd(XElement xLicense)
    {
      if (xLicense == null)
        throw new ArgumentNullException();
      if (xLicense.Parent != _dbTableLicense.XDataTable)
        throw new ArgumentException();
      // Follows license.id_ref_prod to its product; null when no product has that id.
      return SelectProductFromId(GetLicenseIdRefProd(xLicense));
    }

    /// <exception cref="ArgumentNullException">xCategory is null</exception>
    /// <exception cref="ArgumentException">xCategory is not a member of table 'category'</exception>
    public IEnumerable<XElement> GetProductRelateRefCat(XElement xCategory)
    {
      if (xCategory == null)
        throw new ArgumentNullException();
      if (xCategory.Parent != _dbTableCategory.XDataTable)
        throw new ArgumentException();
      // Every product directly in this category; products in subcategories are not included.
      return SelectProduct(TabProductColRefCat, GetCategoryId(xCategory));
    }

    /// <exception cref="ArgumentNullException">xTransEntity is null</exception>
    /// <exception cref="ArgumentException">xTransEntity is not a member of table 'trans_entity'</exception>
    public XElement GetProductByRefEntity(XElement xTransEntity)
    {
      if (xTransEntity == null)
        throw new ArgumentNullException();
      if (xTransEntity.Parent != _dbTableTransentity.XDataTable)
        throw new ArgumentException();
      // ref_entity is unique in product, so FirstOrDefault is enough.
      return SelectProduct(TabProductColRefEntity, GetTransentityId(xTransEntity)).FirstOrDefault();
    }

    public IEnumerable<XElement> GetProductRelateRefOwner(XElement xOwner)
    {
      if (xOwner == null)
        throw new ArgumentNullException();
      if (xOwner.Parent != _dbTableOwner.XDataTable)
        throw new ArgumentException();
      // Every product whose ref_owner is this owner.
      return SelectProduct(TabProductColRefOwner, GetOwnerId(xOwner));
    }
    #endregion

    #region Table license

    /// <returns>created license</returns>
    public XElement InsertLicense(XElement xProduct, VersionEx minVersion, int type)
    {
      // xProduct may be null, which leaves id_ref_prod null. minVersion must not be null, since
      // ToString('.') is called on it. That text goes into id_minversion, which the 'version' type
      // restricts to dot-separated digit groups.
      string sProduct = null;
      if (xProduct != null)
        sProduct = GetProductId(xProduct);
      return _dbTableLicense.Insert(TabLicenseColIdRefProd, sProduct, TabLicenseColMinVersion, minVersion.ToString('.'), TabLicenseColType, type);
    }

    /// <summary>
    /// Both filters together form the license key, yet the result is still returned as a sequence.
    /// </summary>
    public IEnumerable<XElement> SelectLicenseFromIdRefProdMinVersion(string idRefProd, string minVersion)
    {
      return _dbTableLicense.Select(TabLicenseColIdRefProd, idRefProd, TabLicenseColMinVersion, minVersion);
    }

    public IEnumerable<XElement> SelectLicense(params object[] aColumnsValues)
    {
      return _dbTableLicense.Select(aColumnsValues);
    }

    /// <param name="xTuples">tuple must be a license tuple</param>
    /// <exception cref="ArgumentNullException">xTuples is null</exception>
    /// <exception cref="ArgumentException">one of the tuples not belong to the curently license table</exception>
    /// <exception cref="ArgumentNullException">aColumnsValues is null or empty</exception>
    /// <exception cref="ArgumentNullException">all value of columns must be not null</exception>
    /// <exception cref="ArgumentException">all column must be from license table</exception>
    /// <exception cref="NotSupportedException">Primary and Unique keys cannot be updated</exception>
    public IEnumerable<XElement> UpdateLicense(IEnumerable<XElement> xTuples, params object[] aColumnsValues)
    {
      return _dbTableLicense.Update(xTuples, aColumnsValues);
    }

    public string GetLicenseIdRefProd(XElement xLicense)
    {
      if (xLicense == null)
        throw new ArgumentNullException();
      if (xLicense.Parent != _dbTableLicense.XDataTable)
        throw new ArgumentException();
      return (string)xLicense.Attribute(TabLicenseColIdRefProd.Name);
    }

    public string GetLicenseMinVersion(XElement xLicense)
    {
      if (xLicense == null)
        throw new ArgumentNullException();
      if (xLicense.Parent != _dbTableLicense.XDataTable)
        throw new ArgumentException();
      return (string)xLicense.Attribute(TabLicenseColMinVersion.Name);
    }

    public string GetLicenseType(XElement xLicense)
    {
      if (xLicense == null)
        throw new ArgumentNullException();
      if (xLicense.Parent != _dbTableLicense.XDataTable)
        throw new ArgumentException();
      return (string)xLicense.Attribute(TabLicenseColType.Name);
    }

    /// <exception cref="ArgumentNullException">xProduct is null</exception>
    /// <exception cref="ArgumentException">xProduct is not member of 'product' table</exception>
    public IEnumerable<XElement> GetLicenseRelateIdRefProd(XElement xProduct)
    {
      if (xProduct == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      // All license rows of one product, one per minimum version.
      return SelectLicense(TabLicenseColIdRefProd, GetProductId(xProduct));
    }
    #endregion

    #region Table file

    /// <summary>
    /// Explicit-id variant. refProduct is required, because GetProductId throws on null, and
    /// refEntity is optional. version must fit the 'version' pattern and langs must fit
    /// 'langspaceseparated'.
    /// </summary>
    public XElement InsertFile(long id, XElement refProduct, string version, string versionString, DateTime dateTime, string system, int mode, int quality, int level, int severity, string langs, long size, string hash, string url, string filename, int actif, XElement refEntity, string refExt, string @params)
    {
      string sRefEntity = null;
      if (refEntity != null)
        sRefEntity = GetTransentityId(refEntity);
      return _dbTableFile.Insert(TabFileColId, id, TabFileColRefProd, GetProductId(refProduct), TabFileColVersion, version, TabFileColVersionstring, versionString, TabFileColDatetime, dateTime, TabFileColSystem, system, TabFileColMode, mode, TabFileColQuality, quality, TabFileColLevel, level, TabFileColSeverity, severity, TabFileColLangs, langs, TabFileColSize, size, TabFileColHash, hash, TabFileColUrlfile, url, TabFileColFilename, filename, TabFileColActif, actif, TabFileColRefEntity, sRefEntity, TabFileColRefExt, refExt, TabFileColParams, @params);
    }

    /// <returns>created file</returns>
    public XElement InsertFile(XElement refProduct, string version, string versionString, DateTime dateTime, string system, int mode, int quality, int level, int severity, string langs, long size, string hash, string url, string filename, int actif, XElement refEntity, string refExt, string @params)
    {
      string sRefEntity = null;
      if (refEntity != null)
        sRefEntity = GetTransentityId(refEntity);
      // No id is passed, so seqFileId assigns it; the product/version/system/langs combination
      // must not already exist.
      return _dbTableFile.Insert(TabFileColRefProd, GetProductId(refProduct), TabFileColVersion, version, TabFileColVersionstring, versionString, TabFileColDatetime, dateTime, TabFileColSystem, system, TabFileColMode, mode, TabFileColQuality, quality, TabFileColLevel, level, TabFileColSeverity, severity, TabFileColLangs, langs, TabFileColSize, size, TabFileColHash, hash, TabFileColUrlfile, url, TabFileColFilename, filename, TabFileColActif, actif, TabFileColRefEntity, sRefEntity, TabFileColRefExt, refExt, TabFileColParams, @params);
    }

    public XElement SelectFileFromId(string id)
    {
      return _dbTableFile.Select(TabFileColId, id).FirstOrDefault();
    }

    public XElement SelectFileFromRefEntity(string refentity)
    {
      return _dbTableFile.Select(TabFileColRefEntity, refentity).FirstOrDefault();
    }

    /// <summary>
    /// All four arguments are required, and xProduct must be a product tuple. The four filters make
    /// up u_file_ref_prod_version_system_langs, so at most one file matches.
    /// </summary>
    public XElement SelectFileFromRefProdVersionSystemLangs(XElement xProduct, string version, string system, string langs)
    {
      if (xProduct == null || version == null || system == null || langs == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      return _dbTableFile.Select(TabFileColRefProd, GetProductId(xProduct), TabFileColVersion, version, TabFileColSystem, system, TabFileColLangs, langs).FirstOrDefault();
    }

    public IEnumerable<XElement> SelectFile(params object[] aColumnsValues)
    {
      return _dbTableFile.Select(aColumnsValues);
    }

    /// <returns>modified file</returns>
    public XElement UpdateFile(XElement xFile, XElement refProduct, string version, string versionString, DateTime dateTime, string system, int mode, int quality, int level, int severity, string langs, long size, string hash, string url, string filename, int actif, XElement refEntity, string refExt, string @params)
    {
      string sRefEntity = null;
      if (refEntity != null)
        sRefEntity = GetTransentityId(refEntity);
      // Every column except id is rewritten from the arguments, so a caller changing one field
      // must pass the current values of all the others.
      _dbTableFile.Update(new[] { xFile }, TabFileColRefProd, GetProductId(refProduct), TabFileColVersion, version, TabFileColVersionstring, versionString, TabFileColDatetime, dateTime, TabFileColSystem, system, TabFileColMode, mode, TabFileColQuality, quality, TabFileColLevel, level, TabFileColSeverity, severity, TabFileColLangs, langs, TabFileColSize, size, TabFileColHash, hash, TabFileColUrlfile, url, TabFileColFilename, filename, TabFileColActif, actif, TabFileColRefEntity, sRefEntity, TabFileColRefExt, refExt, TabFileColParams, @params);
      return xFile;
    }

    /// <param name="xTuples">tuple must be a file tuple</param>
    /// <exception cref="ArgumentNullException">xTuples is null</exception>
    /// <exception cref="ArgumentException">one of the tuples not belong to the curently file table</exception>
    /// <exception cref="ArgumentNullException">aColumnsValues is null or empty</exception>
    /// <exception cref="ArgumentNullException">all value of columns must be not null</exception>
    /// <exception cref="ArgumentException">all column must be from file table</exception>
    /// <exception cref="NotSupportedException">Primary and Unique keys cannot be updated</exception>
    public IEnumerable<XElement> UpdateFile(IEnumerable<XElement> xTuples, params object[] aColumnsValues)
    {
      return _dbTableFile.Update(xTuples, aColumnsValues);
    }

    /// <param name="xFile">tuple must be a file tuple</param>
    /// <exception cref="ArgumentNullException">xFile is null</exception>
    /// <exception cref="ArgumentException">xFile is not a member of table 'file'</exception>
    public void DeleteFile(XElement xFile)
    {
      // As in DeleteProduct, only null is checked here; depend rows that refer to the file are not
      // removed by this method.
      if (xFile == null)
        throw new ArgumentNullException();
      _dbTableFile.Delete(new[] { xFile });
    }

    /// <summary>
    /// Depend rows store this string in id_ref_file.
    /// </summary>
    public string GetFileId(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColId.Name);
    }

    public string GetFileRefProd(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColRefProd.Name);
    }

    public string GetFileVersion(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColVersion.Name);
    }

    public string GetFileVersionstring(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColVersionstring.Name);
    }

    public string GetFileDatetime(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      // The xs:dateTime value comes back as its stored text, not parsed into a DateTime.
      return (string)xFile.Attribute(TabFileColDatetime.Name);
    }

    public string GetFileSystem(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColSystem.Name);
    }

    public string GetFileMode(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColMode.Name);
    }

    public string GetFileQuality(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColQuality.Name);
    }

    public string GetFileLevel(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColLevel.Name);
    }

    public string GetFileSeverity(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColSeverity.Name);
    }

    public string GetFileLangs(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      // Returns the space-separated code list, e.g. 'en fr', unsplit.
      return (string)xFile.Attribute(TabFileColLangs.Name);
    }

    public string GetFileSize(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColSize.Name);
    }

    public string GetFileHash(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColHash.Name);
    }

    public string GetFileSignedHash(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColSignedHash.Name);
    }

    public string GetFileUrlfile(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColUrlfile.Name);
    }

    public string GetFileFilename(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColFilename.Name);
    }

    public string GetFileActif(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColActif.Name);
    }

    public string GetFileRefEntity(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColRefEntity.Name);
    }

    public string GetFileRefExt(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColRefExt.Name);
    }

    public string GetFileParams(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      return (string)xFile.Attribute(TabFileColParams.Name);
    }

    /// <exception cref="ArgumentNullException">xDepend is null</exception>
    /// <exception cref="ArgumentException">xDepend is not member of 'depend' table</exception>
    public XElement GetFileFromDependIdRefFile(XElement xDepend)
    {
      if (xDepend == null)
        throw new ArgumentNullException();
      if (xDepend.Parent != _dbTableDepend.XDataTable)
        throw new ArgumentException();
      // Follows depend.id_ref_file to the file; null when no file has that id.
      return SelectFileFromId(GetDependIdRefFile(xDepend));
    }

    /// <exception cref="ArgumentNullException">xProduct is null</exception>
    /// <exception cref="ArgumentException">xProduct is not member of 'product' table</exception>
    public IEnumerable<XElement> GetFileRelateRefProd(XElement xProduct)
    {
      if (xProduct == null)
        throw new ArgumentNullException();
      if (xProduct.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      // Every file of one product, across all versions, systems and languages.
      return SelectFile(TabFileColRefProd, GetProductId(xProduct));
    }

    /// <exception cref="ArgumentNullException">xTransEntity is null</exception>
    /// <exception cref="ArgumentException">xTransEntity is not member of 'trans_entity' table</exception>
    public IEnumerable<XElement> GetFileRelateRefEntity(XElement xTransEntity)
    {
      if (xTransEntity == null)
        throw new ArgumentNullException();
      if (xTransEntity.Parent != _dbTableTransentity.XDataTable)
        throw new ArgumentException();
      // Every file whose ref_entity is this entity; the unique key allows at most one.
      return SelectFile(TabFileColRefEntity, GetTransentityId(xTransEntity));
    }
    #endregion

    #region Table depend

    public XElement InsertDepend(XElement idRefFile, XElement idRefProduct, string minversion, string maxversion, string system, string @params)
    {
      // idRefFile must be a file tuple and idRefProduct a product tuple, both required because
      // their getters throw on null. The pair forms the depend key, so a file can depend on the
      // same product only once.
      return _dbTableDepend.Insert(TabDependColIdRefFile, GetFileId(idRefFile), TabDependColIdRefProduct, GetProductId(idRefProduct), TabDependColMinversion, minversion, TabDependColMaxversion, maxversion, TabDependColSystem, system, TabDependColParams, @params);
    }

    public XElement SelectDependFromIdRefFileIdRefProduct(string idRefFile, string idRefProduct)
    {
      // Both filters together form the depend key, so at most one row matches.
      return _dbTableDepend.Select(TabDependColIdRefFile, idRefFile, TabDependColIdRefProduct, idRefProduct).FirstOrDefault();
    }

    public IEnumerable<XElement> SelectDepend(params object[] aColumnsValues)
    {
      return _dbTableDepend.Select(aColumnsValues);
    }

    public string GetDependIdRefFile(XElement xDepend)
    {
      if (xDepend == null)
        throw new ArgumentNullException();
      if (xDepend.Parent != _dbTableDepend.XDataTable)
        throw new ArgumentException();
      return (string)xDepend.Attribute(TabDependColIdRefFile.Name);
    }

    public string GetDependIdRefProduct(XElement xDepend)
    {
      if (xDepend == null)
        throw new ArgumentNullException();
      if (xDepend.Parent != _dbTableDepend.XDataTable)
        throw new ArgumentException();
      return (string)xDepend.Attribute(TabDependColIdRefProduct.Name);
    }

    public string GetDependMinversion(XElement xDepend)
    {
      if (xDepend == null)
        throw new ArgumentNullException();
      if (xDepend.Parent != _dbTableDepend.XDataTable)
        throw new ArgumentException();
      return (string)xDepend.Attribute(TabDependColMinversion.Name);
    }

    public string GetDependMaxversion(XElement xDepend)
    {
      if (xDepend == null)
        throw new ArgumentNullException();
      if (xDepend.Parent != _dbTableDepend.XDataTable)
        throw new ArgumentException();
      return (string)xDepend.Attribute(TabDependColMaxversion.Name);
    }

    public string GetDependSystem(XElement xDepend)
    {
      if (xDepend == null)
        throw new ArgumentNullException();
      if (xDepend.Parent != _dbTableDepend.XDataTable)
        throw new ArgumentException();
      return (string)xDepend.Attribute(TabDependColSystem.Name);
    }

    public string GetDependParams(XElement xDepend)
    {
      if (xDepend == null)
        throw new ArgumentNullException();
      if (xDepend.Parent != _dbTableDepend.XDataTable)
        throw new ArgumentException();
      return (string)xDepend.Attribute(TabDependColParams.Name);
    }

    public IEnumerable<XElement> GetDependRelateIdRefFile(XElement xFile)
    {
      if (xFile == null)
        throw new ArgumentNullException();
      if (xFile.Parent != _dbTableFile.XDataTable)
        throw new ArgumentException();
      // Every dependency declared by this file.
      return SelectDepend(TabDependColIdRefFile, GetFileId(xFile));
    }

    public IEnumerable<XElement> GetDependRelateIdRefProduct(XElement xProd)
    {
      if (xProd == null)
        throw new ArgumentNullException();
      if (xProd.Parent != _dbTableProduct.XDataTable)
        throw new ArgumentException();
      // Every dependency that names this product, one per depending file.
      return SelectDepend(TabDependColIdRefProduct, GetProductId(xProd));
    }
    #endregion

    #region Table Country

    public XElement InsertCountry(string code, string englishName)
    {
      // code must be exactly three characters, and englishName must not be used by another
      // country.
      return _dbTableCountry.Insert(TabCountryColCode, code, TabCountryColEnglishname, englishName);
    }

    public XElement SelectCountryFromCode(string code)
    {
      return _dbTableCountry.Select(TabCountryColCode, code).FirstOrDefault();
    }

    public XElement SelectCountryFromEnglishname(string englishName)
    {
      return _dbTableCountry.Select(TabCountryColEnglishname, englishName).FirstOrDefault();
    }

    public IEnumerable<XElement> SelectCountry(params object[] aColumnsValues)
    {
      return _dbTableCountry.Select(aColumnsValues);
    }

    public XElement DeleteCountry(XElement xCountry)
    {
      // Returns the element it was given; owners that refer to this code are not touched by this
      // method.
      _dbTableCountry.Delete(new[] { xCountry });
      return xCountry;
    }

    public string GetCountryCode(XElement xCountry)
    {
      if (xCountry == null)
        throw new ArgumentNullException();
      if (xCountry.Parent != _dbTableCountry.XDataTable)
        throw new ArgumentException();
      return (string)xCountry.Attribute(TabCountryColCode.Name);
    }

    public string GetCountryEnglishname(XElement xCountry)
    {
      if (xCountry == null)
        throw new ArgumentNullException();
      if (xCountry.Parent != _dbTableCountry.XDataTable)
        throw new ArgumentException();
      return (string)xCountry.Attribute(TabCountryColEnglishname.Name);
    }

    public XElement GetCountryFromOwnerRefCountry(XElement xOwner)
    {
      if (xOwner == null)
        throw new ArgumentNullException();
      if (xOwner.Parent != _dbTableOwner.XDataTable)
        throw new ArgumentException();
      // Follows owner.ref_country to its country row.
      return SelectCountryFromCode(GetOwnerRefCountry(xOwner));
    }

    #endregion

    #region Table Owner

    /// <summary>
    /// xRefSalesOffice is an owner tuple, since ref_salesoffice refers to owner.id; it and
    /// xRefCountry are both optional. No id is passed, so seqOwnerId assigns it, and login must
    /// differ from every existing login (u_owner_login).
    /// </summary>
    public XElement InsertOwner(XElement xRefSalesOffice, string company, string firstname, string familyname, string street, string city, string stat, string zip, XElement xRefCountry, string login, string password, DateTimeOffset? firstLogin, DateTimeOffset? lastLogin, string refExt, int actif, string @params)
    {
      string refoffice = null;
      if (xRefSalesOffice != null)
        refoffice = GetOwnerId(xRefSalesOffice);
      string refcountry = null;
      if (xRefCountry != null)
        refcountry = GetCountryCode(xRefCountry);
      // firstLogin and lastLogin are nullable DateTimeOffset values passed as objects into columns
      // typed xs:string.
      return _dbTableOwner.Insert(TabOwnerColRefSalesoffice, refoffice, TabOwnerColCompany, company, TabOwnerColFirstname, firstname, TabOwnerColFamilyname, familyname, TabOwnerColStreet, street, TabOwnerColCity, city, TabOwnerColStat, stat, TabOwnerColZip, zip, TabOwnerColRefCountry, refcountry, TabOwnerColLogin, login, TabOwnerColPassword, password, TabOwnerColFirstlogon, firstLogin, TabOwnerColLastlogon, lastLogin, TabOwnerColRefExt, refExt, TabOwnerColActif, actif, TabOwnerColParams, @params);
    }

    public IEnumerable<XElement> SelectOwner(params object[] aColumnsValues)
    {
      return _dbTableOwner.Select(aColumnsValues);
    }

    /// <summary>
    /// Products, contacts, reports, logs and translated texts store this string as their owner
    /// reference.
    /// </summary>
    public string GetOwnerId(XElement xOwner)
    {
      if (xOwner == null)
        throw new ArgumentNullException();
      if (xOwner.Parent != _dbTableOwner.XDataTable)
        throw new ArgumentException();
      return (string)xOwner.Attribute(TabOwnerColId.Name);
    }

    public string GetOwnerRefCountry(XElement xOwner)
    {
      if (xOwner == null)
        throw new ArgumentNullException();
      if (xOwner.Parent != _dbTableOwner.XDataTable)
        throw new ArgumentException();
      return (string)xOwner.Attribute(TabOwnerColRefCountry.Name);
    }
    #endregion

    #region Tools

    public CultureInfo GetCultureInfoFromTransLangCode(XElement xTransLang)
    {
      // A code that .NET does not recognise makes the CultureInfo constructor throw
      // CultureNotFoundException.
      return new CultureInfo(GetTranslangCode(xTransLang));
    }

    public CultureInfo GetCultureInfoFromTransTextLang(XElement xTransText)
    {
      return new CultureInfo(GetTranstextLang(xTransText));
    }

    /// <exception cref="ArgumentNullException">'xTransLangs' can not be null</exception>
    public IEnumerable<CultureInfo> GetCultureInfosFromTransLangCodes(IEnumerable<XElement> xTransLangs)
    {
      if (xTransLangs == null)
        throw new ArgumentNullException();
      // Select is deferred, so each enumeration builds new CultureInfo objects, and a bad element
      // throws only when it is reached.
      return xTransLangs.Select(GetCultureInfoFromTransLangCode);
    }

    /// <summary>
    /// Raised by AddCultureInfo around the insert of a new language: Changing comes first and can
    /// cancel, then Changed follows once the row exists.
    /// </summary>
    public event CollectionChangingCancelEventHandler CultureInfoCollectionChanging;
    public event CollectionChangedEventHandler CultureInfoCollectionChanged;

    /// <exception cref="ArgumentNullException">cultureInfo cannot be null</exception>
    /// <returns>Added or existring CultureInfo or null if event returns cancel</returns>
    public CultureInfo AddCultureInfo(CultureInfo cultureInfo)
    {
      if (cultureInfo == null)
        throw new ArgumentNullException();
      // A code already present is returned at once and neither event is raised, so repeated calls
      // insert nothing.
      if (SelectTranslang(TabTranslangColCode, cultureInfo.Name).Any())
        return cultureInfo;
      if (CultureInfoCollectionChanging != null)
      {
        CollectionChangingCancelEventArgs e = new CollectionChangingCancelEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, new[] { cultureInfo });
        CultureInfoCollectionChanging(this, e);
        // If Cancel is true after the handlers run, nothing is inserted and null is returned.
        if (e.Cancel)
          return null;
      }
      // The row is inserted before Changed is raised, so handlers of that event already see the
      // new language.
      InsertTranslang(cultureInfo);
      if (CultureInfoCollectionChanged != null)
      {
        CultureInfoCollectionChanged(this, new CollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, new[] { cultureInfo }));
      }
      return cultureInfo;
    }

    /// <summary>
    /// Return all added CultureInfo from translang
    /// </summary>
    /// <returns>all added CultureInfo from translang</returns>
    public IEnumerable<CultureInfo> CultureInfos()
    {
      // Reads the code attribute directly instead of through GetTranslangCode, so no Parent check
      // is made. Each call creates new CultureInfo objects.
      return SelectTranslang().Select(xLang => new CultureInfo((string)xLang.Attribute(TabTranslangColCode.Name)));
    }

    /// <returns>xTransText</returns>
    public XElement GetSetText(string entityIdString, string location, CultureInfo ciDefault, string text, string context, CultureInfo selectedLang)
    {
      // Find-or-create by idstring. An existing entity has its location rewritten only when it
      // differs, so repeated calls with the same location write nothing. If GetText then finds any
      // usable text for selectedLang, that row is returned unchanged and the text argument is
      // ignored. A usable text may be a fallback in the default or invariant language, or a
      // parent's text.
      XElement xTransEntity = SelectTransentityFromIdstring(entityIdString);
      if (xTransEntity == null)
        xTransEntity = InsertTransentity(entityIdString, null, location, null);
      else if (GetTransentityLocation(xTransEntity) != location)
        _dbTableTransentity.Update(new[] { xTransEntity }, TabTransentityColLocation, location);
      // The default-language row must exist before InsertTranstext can refer to it, so it is
      // created on demand.
      XElement xTransLangDefault = SelectTranslangFromCode(ciDefault);
      if (xTransLangDefault == null)
        xTransLangDefault = InsertTranslang(ciDefault);
      XElement xTransText = GetText(xTransEntity, selectedLang);
      if (xTransText != null)
        return xTransText;
      // Reached only when no text resolved. The new text is stored in the default language, not in
      // selectedLang, and with selected = 1 clears any other selected text of the entity in that
      // language.
      return InsertTranstext(xTransEntity, xTransLangDefault, 1, context, text, null, null);
    }

    /// <summary>
    /// Return the transtext value
    /// </summary>
    /// <param name="sTransEntityId">TransEntity id to look for</param>
    /// <param name="selectedLang">look for this language</param>
    /// <returns>transtext value if query is correct, otherwise null</returns>
    public string GetText(string sTransEntityId, CultureInfo selectedLang)
    {
      // Returns null both when no entity has this id and when no text resolves, so the two cases
      // look the same to callers.
      var xTransEntity = SelectTransentityFromId(sTransEntityId);
      if (xTransEntity == null)
        return null;
      var xTranstext = GetText(xTransEntity, selectedLang);
      if (xTranstext != null)
        return GetTranstextText(xTranstext);
      return null;
    }

    /// <returns>translation text or null</returns>
    /// <exception cref="Exception">translation controler not set</exception>
    public XElement GetText(XElement xTransEntity, CultureInfo selectedLang)
    {
      // _textTranslate is needed for DefaultCultureInfo, so with the parameterless constructor
      // every call throws here.
      if (_textTranslate == null)
        throw new Exception("Try to get translation when translation controler not set");
      // Only current texts take part. Rows whose selected attribute is '0' are dropped, and a
      // missing attribute counts as selected.
      IEnumerable<XElement> possTranstex = GetTranstextRelateRefEntity(xTransEntity).Where(tuple => GetTranstextSelected(tuple) != "0");
      // Three filter cases, chosen by the default and requested cultures. When the default culture
      // is the invariant one, an invariant request keeps only invariant texts, and any other
      // request keeps texts in the requested or invariant language.
      if (_textTranslate.DefaultCultureInfo.LCID == CultureInfo.InvariantCulture.LCID)
      {
        // there is no translation available
        if (selectedLang.LCID == CultureInfo.InvariantCulture.LCID)
          possTranstex = possTranstex.Where(tuple => (string)tuple.Attribute(TabTranstextColLang.Name) == CultureInfo.InvariantCulture.Name);
        else
          possTranstex = possTranstex.Where(tuple => (string)tuple.Attribute(TabTranstextColLang.Name) == selectedLang.Name || (string)tuple.Attribute(TabTranstextColLang.Name) == CultureInfo.InvariantCulture.Name);
      }
      else if (selectedLang == CultureInfo.InvariantCulture || _textTranslate.DefaultCultureInfo == selectedLang)
      {
        // The request is the invariant culture or the default culture itself, so texts in that
        // language or in the invariant language are kept.
        possTranstex = possTranstex.Where(tuple => (string)tuple.Attribute(TabTranstextColLang.Name) == selectedLang.Name || (string)tuple.Attribute(TabTranstextColLang.Name) == CultureInfo.InvariantCulture.Name);
      }
      else
      {
        // Any other request keeps the requested, default and invariant languages. With default
        // 'fr-FR' and request 'de-DE', texts in 'de-DE', 'fr-FR' and invariant survive.
        possTranstex = possTranstex.Where(tuple => (string)tuple.Attribute(TabTranstextColLang.Name) == selectedLang.Name || (string)tuple.Attribute(TabTranstextColLang.Name) == _textTranslate.DefaultCultureInfo.Name || (string)tuple.Attribute(TabTranstextColLang.Name) == CultureInfo.InvariantCulture.Name);
      }
      // Remembered while scanning: the last default-language text seen and the last text in any
      // other remaining language.
      XElement tranDefault = null;
      XElement tranOther = null;
      foreach (XElement xTransTexT in possTranstex)
      {
        string sLang = (string)xTransTexT.Attribute(TabTranstextColLang.Name);
        // An exact language match wins at once. With request 'de-DE', default 'fr-FR' and rows in
        // invariant, 'fr-FR' and 'de-DE', the 'de-DE' row is returned; without it the 'fr-FR' row
        // is; with only the invariant row, that one is.
        if (sLang == selectedLang.Name)
          return xTransTexT;
        if (sLang == _textTranslate.DefaultCultureInfo.Name)
          tranDefault = xTransTexT;
        else
          tranOther = xTransTexT;
      }
      if (tranDefault != null)
        return tranDefault;
      if (tranOther != null)
        return tranOther;
      // With no candidate at all, the whole lookup repeats on the parent entity and so on up the
      // ref_entity chain; a root entity with nothing yields null.
      var xTransEntityParent = GetTransentityFromTransentityRefEntity(xTransEntity);
      if (xTransEntityParent != null)
        return GetText(xTransEntityParent, selectedLang);
      return null;
    }
    #endregion

    #region Old helpers
    /// <summary>
    /// Return value from constant
    /// </summary>
    /// <param name="name">the constant name</param>
    /// <returns>the constant value correctly encoded</returns>
    public string GetConstantValue(string name)
    {
      // A missing name makes SelectConstantFromName return null, which the tuple overload rejects
      // with ArgumentNullException, so an absent constant throws rather than returning null.
      return GetConstantValue(SelectConstantFromName(name));
    }

    /// <summary>
    /// Convert Key,Value pair to dictionnary from an attribute
    /// </summary>
    /// <param name="tuple">the tuple to look for</param>
    /// <param name="column">the dico colmun to look for</param>
    /// <returns>the dico, empty dico if none</returns>
    public Dictionary<string, string> GetDictionaryKeyValueString(XElement tuple, DbColumn column)
    {
      return GetDictionaryKeyValueString(tuple, column, false);
    }

    public Dictionary<string, string> GetDictionaryKeyValueString(XElement tuple, DbColumn column, bool useOdbcRules)
    {
      // Parses the column's raw string with KeyValueStringConverter, passing useOdbcRules through.
      // There is no table check, so any tuple and column are accepted.
      return KeyValueStringConverter.ConvertStringToKeyValue((string)tuple.Attribute(column.Name), useOdbcRules);
    }

    /// <summary>
    /// Select a column from the dico column witch contains key
    /// </summary>
    /// <param name="column">the dico column to look for</param>
    /// <param name="existingKey">the existing key in the dico column to look for</param>
    /// <returns>the list of tuple correctly encoded witch contain existingKey in the </returns>
    /// <exception cref="ArgumentNullException">column must not be null</exception>
    /// <exception cref="ArgumentNullException">existingKey must not be null</exception>
    public IEnumerable<XElement> SelectTupleByKeyValueString(DbColumn column, string existingKey)
    {
      return SelectTupleByKeyValueString(column, existingKey, false);
    }

    public IEnumerable<XElement> SelectTupleByKeyValueString(DbColumn column, string existingKey, bool useOdbcRules)
    {
      if (column == null)
        throw new ArgumentNullException("column");
      if (string.IsNullOrEmpty(existingKey))
        throw new ArgumentNullException("existingKey");
      // Scans the column's whole table, skips rows whose column is null or empty, and keeps rows
      // whose parsed pairs contain the key, whatever its value. The Where is deferred, so parsing
      // happens while the caller enumerates.
      return column.ParentDbTable.Select().Where(xTuple => !string.IsNullOrEmpty((string)xTuple.Attribute(column.Name)) && KeyValueStringConverter.ConvertStringToKeyValue((string)xTuple.Attribute(column.Name), useOdbcRules).ContainsKey(existingKey));
    }

    public IEnumerable<XElement> SelectTupleByKeyValueString(DbColumn column, string existingKey, string expectedValue)
    {
      return SelectTupleByKeyValueString(column, existingKey, expectedValue, false);
    }

    /// <summary>
    /// Select a column from the dico column witch contains key and has expected value
    /// </summary>
    /// <param name="column">the dico column to look for</param>
    /// <param name="existingKey">the existing key in the dico column to look for</param>
    /// <param name="expectedValue">the expected value associated to existing key  in the dico column to look for</param>
    /// <returns>the list of tuple correctly encoded witch contain existingKey and has expected value</returns>
    /// <exception cref="ArgumentNullException">column must not be null</exception>
    /// <exception cref="ArgumentNullException">existingKey must not be null</exception>
    /// <exception cref="ArgumentNullException">expectedValue must not be null</exception>
    public IEnumerable<XElement> SelectTupleByKeyValueString(DbColumn column, string existingKey, string expectedValue, bool useOdbcRules)
    {
      // Because this method uses yield, its argument checks run only when enumeration begins, not
      // at the call. The overloads returning a single tuple check at once.
      if (column == null)
        throw new ArgumentNullException("column");
      if (string.IsNullOrEmpty(existingKey))
        throw new ArgumentNullException("existingKey");
      if (expectedValue == null)
        throw new ArgumentNullException("expectedValue");
      foreach (XElement xTuple in column.ParentDbTable.Select().Where(xTuple => !string.IsNullOrEmpty((string)xTuple.Attribute(column.Name))))
      {
        Dictionary<string, string> dico = KeyValueStringConverter.ConvertStringToKeyValue((string)xTuple.Attribute(column.Name), useOdbcRules);
        string sValue;
        if (!dico.TryGetValue(existingKey, out sValue))
          continue;
        // Values are compared with ordinal string equality, so case and spacing must match
        // exactly.
        if (sValue != expectedValue)
          continue;
        yield return xTuple;
      }
    }

    /// <summary>
    /// Select  a tuple and export its content from the dico column witch contain key
    /// </summary>
    /// <param name="column">the dico column to look for</param>
    /// <param name="existingKey">the existing key in the dico column to look for</param>
    /// <param name="dico">out the content os the column</param>
    /// <returns>the first selected column or null</returns>
    /// <exception cref="ArgumentNullException">column must not be null</exception>
    /// <exception cref="ArgumentNullException">existingKey must not be null</exception>
    public XElement SelectTupleByKeyValueString(DbColumn column, string existingKey, out Dictionary<string, string> dico)
    {
      return SelectTupleByKeyValueString(column, existingKey, false, out dico);
    }

    /// <summary>
    /// Returns the first row in enumeration order whose pairs contain the key, together with those
    /// parsed pairs in dico.
    /// </summary>
    public XElement SelectTupleByKeyValueString(DbColumn column, string existingKey, bool useOdbcRules, out Dictionary<string, string> dico)
    {
      if (column == null)
        throw new ArgumentNullException("column");
      if (string.IsNullOrEmpty(existingKey))
        throw new ArgumentNullException("existingKey");
      foreach (XElement xTuple in column.ParentDbTable.Select().Where(xTuple => !string.IsNullOrEmpty((string)xTuple.Attribute(column.Name))))
      {
        Dictionary<string, string> localDico = KeyValueStringConverter.ConvertStringToKeyValue((string)xTuple.Attribute(column.Name), useOdbcRules);
        if (localDico.ContainsKey(existingKey))
        {
          dico = localDico;
          return xTuple;
        }
      }
      // On no match both the result and dico are null; dico is assigned on every path, as an out
      // parameter requires.
      dico = null;
      return null;
    }

    /// <summary>
    /// Select  a tuple and export its content from the dico column witch contains key and has expected value
    /// </summary>
    /// <param name="column">the dico column to look for</param>
    /// <param name="existingKey">the existing key in the dico column to look for</param>
    /// <param name="expectedValue">the expected value associated to existing key in the dico column to look for</param>
    /// <param name="dico">out the content os the column</param>
    /// <returns>the first selected column or null</returns>
    /// <exception cref="ArgumentNullException">column must not be null</exception>
    /// <exception cref="ArgumentNullException">existingKey must not be null</exception>
    /// <exception cref="ArgumentNullException">expectedValue must not be null</exception>
    public XElement SelectTupleByKeyValueString(DbColumn column, string existingKey, string expectedValue, out Dictionary<string, string> dico)
    {
      return SelectTupleByKeyValueString(column, existingKey, expectedValue, false, out dico);
    }

    /// <summary>
    /// Like the key-only overload, but a row also needs the key's value to equal expectedValue
    /// exactly; the first such row and its parsed pairs are returned.
    /// </summary>
    public XElement SelectTupleByKeyValueString(DbColumn column, string existingKey, string expectedValue, bool useOdbcRules, out Dictionary<string, string> dico)
    {
      if (column == null)
        throw new ArgumentNullException("column");
      if (string.IsNullOrEmpty(existingKey))
        throw new ArgumentNullException("existingKey");
      if (expectedValue == null)
        throw new ArgumentNullException("expectedValue");
      foreach (XElement xTuple in column.ParentDbTable.Select().Where(xTuple => !string.IsNullOrEmpty((string)xTuple.Attribute(column.Name))))
      {
        Dictionary<string, string> localDico = KeyValueStringConverter.ConvertStringToKeyValue((string)xTuple.Attribute(column.Name), useOdbcRules);
        string sValue;
        if (!localDico.TryGetValue(existingKey, out sValue))
          continue;
        if (sValue != expectedValue)
          continue;
        dico = localDico;
        return xTuple;
      }
      dico = null;
      return null;
    }

    /// <summary>
    /// Define the dico content in tuple
    /// </summary>
    /// <param name="tuple">the tuple to modify</param>
    /// <param name="column">the column in the tuple to modify</param>
    /// <param name="dico">the dico value to set</param>
    /// <returns>the modified tuple</returns>
    /// <exception cref="ArgumentNullException">tuple must not be null</exception>
    /// <exception cref="ArgumentNullException">column must not be null</exception>
    /// <exception cref="ArgumentNullException">convert dico must not be null</exception>
    public XElement UpdateTupleKeyValueString(XElement tuple, DbColumn column, Dictionary<string, string> dico)
    {
      return UpdateTupleKeyValueString(tuple, column, dico, false);
    }

    /// <summary>
    /// Serialises the whole dictionary and overwrites the column, replacing whatever pairs it held.
    /// The update goes through the column's own table, so the tuple must belong to that table.
    /// </summary>
    public XElement UpdateTupleKeyValueString(XElement tuple, DbColumn column, Dictionary<string, string> dico, bool useOdbcRules)
    {
      column.ParentDbTable.Update(new[] { tuple }, column, KeyValueStringConverter.ConvertKeyValuesToString(dico, useOdbcRules));
      return tuple;
    }

    /// <summary>
    /// Define the key-value in the dico tuple
    /// </summary>
    /// <param name="tuple">the tuple to modify</param>
    /// <param name="column">the column in the tuple to modify</param>
    /// <param name="key">the key to add or modify in the column tuple. Cannot be null</param>
    /// <param name="value">the value to set. Cannot be null</param>
    /// <returns>the modified tuple</returns>
    /// <exception cref="ArgumentNullException">key must not be null</exception>
    /// <exception cref="ArgumentNullException">value must not be null</exception>
    public XElement SetTupleKeyValueString(XElement tuple, DbColumn column, string key, string value)
    {
      return SetTupleKeyValueString(tuple, column, key, value, false);
    }

    /// <summary>
    /// Unlike UpdateTupleKeyValueString, this replaces the column with a string holding only this
    /// one pair. A column that held pairs a and b, set with key b, ends up holding only b.
    /// </summary>
    public XElement SetTupleKeyValueString(XElement tuple, DbColumn column, string key, string value, bool useOdbcRules)
    {
      if (key == null || value == null)
        throw new ArgumentNullException();
      column.ParentDbTable.Update(new[] { tuple }, column, KeyValueStringConverter.ConvertKeyValuesToString(key, value, useOdbcRules));
      return tuple;
    }

    /// <summary>
    /// Define the new value if not exists or modify the key-value in the dico tuple
    /// </summary>
    /// <param name="tuple">the tuple to modify</param>
    /// <param name="column">the column in the tuple to modify</param>
    /// <param name="key">the key to add or modify in the column tuple. Cannot be null</param>
    /// <param name="value">the value to set or null to remove it</param>
    /// <returns>the modified tuple</returns>
    /// <exception cref="ArgumentNullException">key must not be null</exception>
    public XElement UpdateTupleKeyValueString(XElement tuple, DbColumn column, string key, string value)
    {
      return UpdateTupleKeyValueString(tuple, column, key, value, false);
    }

    /// <summary>
    /// Merges one pair into the existing ones: a non-null value adds or replaces the key, and a
    /// null value removes it. When nothing would change, because the same value is already present
    /// or an absent key is being removed, it returns without writing. Example: pairs {root: x} with
    /// key 'root' and value 'y' become {root: y}, while value null leaves {} written back.
    /// </summary>
    public XElement UpdateTupleKeyValueString(XElement tuple, DbColumn column, string key, string value, bool useOdbcRules)
    {
      if (key == null)
        throw new ArgumentNullException();
      // Current pairs are read with the same useOdbcRules setting that will later serialise them,
      // so a round trip keeps one format.
      Dictionary<string, string> dico = GetDictionaryKeyValueString(tuple, column, useOdbcRules);
      if (value != null)
      {
        if (dico.ContainsKey(key))
        {
          if (dico[key] == value)
            return tuple;
          dico[key] = value;
        }
        else
        {
          dico.Add(key, value);
        }
      }
      else
      {
        if (dico.ContainsKey(key))
          dico.Remove(key);
        else
          return tuple;
      }
      // Writes the full modified dictionary through the overload that serialises it and updates
      // the column.
      return UpdateTupleKeyValueString(tuple, column, dico, useOdbcRules);
    }
    #endregion
  }
}
