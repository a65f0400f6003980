/*
 * Keeps an embedded database as one XML document whose root "dbmanaged" holds a "repository"
 * element and a "data" element. The repository describes roles, tablespaces, databases, schemas,
 * sequences, tables, columns and constraints; the data element holds rows as
 * data/<database>/<schema>/<table>/tuple. Each constructor builds or loads that document, makes
 * sure both children exist, tags the root with the manager as an annotation and hands the
 * repository element to DbRepository. CreateXsd normalises OIDs, column positions and rows and
 * returns a matching XSD, writing the "position" attributes that CreateMySqlScript,
 * CreateCSharpCode and ReorderAttribute sort by. CreateMySqlScript writes the "sequence" column
 * attributes that CreateCSharpCode reads, and OrderTupleBy and ResetIdTuple edit rows in place by
 * climbing from a repository element to the root and then down into "data".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using SharedLibrary.IO;
using SharedLibrary.Tool;
using SharedLibrary.XmlDataType;

namespace DbEmbedded
{
	/// <summary>
	/// Each instance is tied to its XML root through an annotation, so code holding only the root
	/// XElement can reach the manager with the standard annotation lookup until Dispose removes it.
	/// </summary>
	public class DbManager : SharedLibrary.Tool.IDisposable, System.IDisposable
	{
		/// <summary>
		/// Encoding name put in the XML declaration of each new document the constructors create.
		/// </summary>
		public const string UtfEncoding = "utf-8";

		/// <summary>
		/// Root "dbmanaged" element of the managed document; Dispose sets it to null, after which
		/// SetUriLocation refuses to run.
		/// </summary>
		public XElement XRootDbRepositories { get; private set; }



		/// <summary>
		/// Wrapper over the "repository" child, created last in each constructor once that child is
		/// known to exist and the annotation is in place.
		/// </summary>
		public DbRepository Repository { get; private set; }

		/// <summary>
		/// The "data" child that holds the rows, laid out as
		/// data/&lt;database&gt;/&lt;schema&gt;/&lt;table&gt;/tuple by CreateXsd.
		/// </summary>
		public XElement XData { get; private set; }



		/// <summary>
		/// Location the document was loaded from and that Save writes to; it stays null when the
		/// manager is built empty or from an element, and then Save throws until SetUriLocation
		/// supplies one.
		/// </summary>
		public UriInfo UriLocation { get; private set; }



		/// <summary>
		/// Starts an empty database: a new document with a UTF-8 declaration and a "dbmanaged" root
		/// carrying the xs and xsi namespace declarations taken from XmlTool.
		/// </summary>
		public DbManager()
		{
			XDocument dbXmlRoot = new XDocument { Declaration = new XDeclaration("1.0", UtfEncoding, null) };
			dbXmlRoot.Add(
				new XElement( "dbmanaged",
							 new XAttribute( XmlTool.XmlnsXsXAttribute.Name, XmlTool.XmlnsXsXAttribute.Value ),
							 new XAttribute( XmlTool.XmlnsXsiXAttribute.Name, XmlTool.XmlnsXsiXAttribute.Value )
							)
				);
			XRootDbRepositories = dbXmlRoot.Root;
			// The annotation lets code that only holds the root element get back to this manager;
			// Dispose removes it again.
			XRootDbRepositories.AddAnnotation( this );

			// On a brand-new root these lookups always miss, so both children are created here;
			// the same steps in the other constructors also keep existing children of a copied or
			// loaded root.
			XElement xRepository = XRootDbRepositories.Element( "repository" );
			if ( xRepository == null )
				XRootDbRepositories.Add( xRepository = new XElement( "repository" ) );


			XData = XRootDbRepositories.Element( "data" );
			if ( XData == null )
				XRootDbRepositories.Add( XData = new XElement( "data" ) );

			// Built last so the repository element exists and the root already carries the
			// annotation when DbRepository receives this manager.
			Repository = new DbRepository( xRepository, this );
		}

		/// <summary>
		/// Works on a copy of the given element placed in a new document, so edits made through
		/// this manager do not reach the caller's tree. A null element throws ArgumentNullException
		/// and a root not named "dbmanaged" throws ConstraintException.
		/// </summary>
		public DbManager( XElement dbRootDbRepositories )
		{
			if ( dbRootDbRepositories == null )
				throw new ArgumentNullException();
			if ( dbRootDbRepositories.Name != "dbmanaged" )
				throw new ConstraintException();

			XDocument dbXmlRoot = new XDocument { Declaration = new XDeclaration("1.0", UtfEncoding, null) };
			// The XElement copy constructor duplicates the whole subtree, attributes and children
			// included; the copy becomes the root of this manager's own document.
			dbXmlRoot.Add( new XElement( dbRootDbRepositories ) );

			XRootDbRepositories = dbXmlRoot.Root;
			// SetAttributeValue adds or overwrites the two namespace declarations, so a copied
			// root that lacked them ends up with the same ones a new root gets.
			XRootDbRepositories.SetAttributeValue( XmlTool.XmlnsXsXAttribute.Name, XmlTool.XmlnsXsXAttribute.Value );
			XRootDbRepositories.SetAttributeValue( XmlTool.XmlnsXsiXAttribute.Name, XmlTool.XmlnsXsiXAttribute.Value );
			XRootDbRepositories.AddAnnotation( this );

			XElement xRepository = XRootDbRepositories.Element( "repository" );
			if ( xRepository == null )
				XRootDbRepositories.Add( xRepository = new XElement( "repository" ) );


			XData = XRootDbRepositories.Element( "data" );
			if ( XData == null )
				XRootDbRepositories.Add( XData = new XElement( "data" ) );

			Repository = new DbRepository( xRepository, this );
		}

		/// <summary>
		/// Loads the document when the location exists; otherwise it starts an empty document that
		/// a later Save creates at that location. A null location gives an in-memory database that
		/// cannot be saved until a location is set.
		/// </summary>
		public DbManager( UriInfo uriLocation )
		{
			UriLocation = uriLocation;
			XDocument xDoc;
			if ( UriLocation != null && UriLocation.Exists )
			{
				// The file is read through UriInfo.OpenRead and the stream is closed as soon as
				// the document is parsed.
				Stream streamIn = UriLocation.OpenRead();
				xDoc = XDocument.Load( streamIn );
				streamIn.Close();

				XRootDbRepositories = xDoc.Root;
				// A loaded file must have a root named "dbmanaged"; any other root name throws
				// ConstraintException before anything is annotated.
				if ( XRootDbRepositories != null && XRootDbRepositories.Name != "dbmanaged" )
					throw new ConstraintException();
			}
			else
				xDoc = new XDocument { Declaration = new XDeclaration("1.0", UtfEncoding, null) };

			// Reached with a null root whenever the file does not exist or no location was given;
			// the fresh root gets both namespace attributes directly.
			if ( XRootDbRepositories == null )
				xDoc.Add( XRootDbRepositories = new XElement( "dbmanaged", XmlTool.XmlnsXsXAttribute, XmlTool.XmlnsXsiXAttribute ) );
			XRootDbRepositories.AddAnnotation( this );
			// The location is also attached to the document as an annotation, which SetUriLocation
			// swaps and Dispose removes, so the document itself records where it belongs.
			if ( UriLocation != null )
				xDoc.AddAnnotation( UriLocation );

			// Loaded files may lack either child; both are created on demand so Repository and
			// XData are never null after construction.
			XElement xRepository = XRootDbRepositories.Element( "repository" );
			if ( xRepository == null )
				XRootDbRepositories.Add( xRepository = new XElement( "repository" ) );


			XData = XRootDbRepositories.Element( "data" );
			if ( XData == null )
				XRootDbRepositories.Add( XData = new XElement( "data" ) );

			Repository = new DbRepository( xRepository, this );
		}

		/// <summary>
		/// The finalizer only calls Dispose; a handler that cancels OnDisposing also stops this
		/// cleanup.
		/// </summary>
		~DbManager()
		{
			Dispose();
		}


		#region Implementation of IDisposable

		/// <summary>
		/// OnDisposing is raised before any state changes, with a cancelable argument; setting
		/// Cancel makes Dispose return and leaves the manager usable. OnDisposed is raised once,
		/// after IsDisposed is set.
		/// </summary>
		public event PropertyChangingCancelEventHandler OnDisposing;
		public event PropertyChangedEventHandler OnDisposed;

		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Does its work at most once: after an uncancelled run sets IsDisposed, later calls,
		/// including the finalizer's, do nothing.
		/// </summary>
		public void Dispose()
		{
			if ( !IsDisposed )
			{
				if ( OnDisposing != null )
				{
					var e = new PropertyChangingCancelEventArgs( true );
					OnDisposing( this, e );

					if ( e.Cancel )
						return;
				}

				if ( XRootDbRepositories != null )
				{
					// Only the DbManager annotation on the root and the UriInfo annotation on the
					// document are removed; the document content itself is left as it is.
					XRootDbRepositories.RemoveAnnotations( typeof( DbManager ) );
					// Every constructor places the root inside an XDocument, so Document is not
					// null at this point.
					XRootDbRepositories.Document.RemoveAnnotations( typeof( UriInfo ) );
					XRootDbRepositories = null;
				}

				// IsDisposed is set before OnDisposed fires, so handlers already see the manager
				// as disposed.
				IsDisposed = true;

				if ( OnDisposed != null )
					OnDisposed( this, new PropertyChangedEventArgs( false ) );
			}
		}

		#endregion

		public event PropertyChangingCancelEventHandler UriLocationChanging;
		public event PropertyChangedEventHandler UriLocationChanged;

		/// <summary>
		/// Returns false only when a UriLocationChanging handler cancels; when the new value equals
		/// the current one under !=, it returns true without raising any event.
		/// </summary>
		public bool SetUriLocation( UriInfo uriLocation )
		{
			// Throws ApplicationException once disposed, because the document root that holds the
			// annotation is null by then.
			if ( IsDisposed )
				throw new ApplicationException( "Object Disposed" );
			if ( uriLocation != UriLocation )
			{
				if ( UriLocationChanging != null )
				{
					// Handlers receive the proposed new location and may veto the change through
					// Cancel.
					var e = new PropertyChangingCancelEventArgs( uriLocation );
					UriLocationChanging( this, e );

					if ( e.Cancel )
						return false;
				}

				// The changed event carries the previous location, captured here before it is
				// replaced.
				var ea = new PropertyChangedEventArgs( UriLocation );
				if ( UriLocation != null )
					XRootDbRepositories.Document.RemoveAnnotations( typeof( UriInfo ) );

				UriLocation = uriLocation;

				if ( UriLocation != null )
					XRootDbRepositories.Document.AddAnnotation( uriLocation );

				if ( UriLocationChanged != null )
					UriLocationChanged( this, ea );
			}

			return true;
		}

		/// <summary>
		/// Writes the main document to UriLocation and then asks every tablespace from
		/// Repository.Tablespaces() to save itself; with no location set it throws
		/// ConstraintException before touching anything.
		/// </summary>
		public void Save()
		{
			if ( UriLocation == null )
				throw new ConstraintException();

			UriLocation.Delete();
			// The document is saved through the stream returned by UriInfo.OpenWrite, which is
			// closed right after writing.
			Stream streamOut = UriLocation.OpenWrite();
			XRootDbRepositories.Document.Save( streamOut );
			streamOut.Close();

			// Tablespaces are saved after the main document, each by its own DbTablespace.Save.
			foreach ( DbTablespace xTablespace in Repository.Tablespaces() )
				xTablespace.Save();
		}



		/// <summary>
		/// Builds the XML Schema for a database document and normalises the document along the way.
		/// It may renumber OIDs, resets roles, tablespaces and the database entry to fixed values,
		/// assigns column positions and rewrites data rows as tuples. The returned document is the
		/// XSD named by the root's xsi:noNamespaceSchemaLocation, loaded and then edited: its own
		/// types are replaced by the repository's datatypes and its "data" sequence is rebuilt from
		/// the schemas. Both documents are changed in place.
		/// </summary>
		public static XDocument CreateXsd( XDocument xDocument, Uri uriDocument, bool bResetOid )
		{
			// Both arguments are required and uriDocument must be absolute, because relative
			// schema locations below are resolved against it.
			if ( xDocument == null || uriDocument == null )
				throw new ArgumentNullException();
			if ( !uriDocument.IsAbsoluteUri )
				throw new Exception( "Uri is relative, need absolute uri: " + uriDocument );

			UriInfo uri = new UriInfo( uriDocument );

			// When the root has no such attribute an empty, unattached attribute is used; it holds
			// no words, so the zero-count error below is thrown.
			XAttribute xsiNoNamespaceSchemaLocation = xDocument.Root.Attribute( XmlTool.XsiNoNamespaceSchemaLocation );
			if ( xsiNoNamespaceSchemaLocation == null )
				xsiNoNamespaceSchemaLocation = new XAttribute( XmlTool.XsiNoNamespaceSchemaLocation, "" );

			// Splits the attribute on spaces, tabs and line breaks and accepts exactly one word: "
			// base.xsd " becomes "base.xsd", while "a.xsd b.xsd" throws and an empty value throws
			// as missing.
			var wordReg = new Regex( @"([^ \t\r\n]+)" );
			MatchCollection wordMatchs = wordReg.Matches( (string)xsiNoNamespaceSchemaLocation );

			if ( wordMatchs.Count > 1 )
				throw new Exception( "Root contain more than one 'xsi:noNamespaceSchemaLocation' specification. Don't know which is the good one." );
			if ( wordMatchs.Count == 0 )
				throw new Exception( "Root 'xsi:noNamespaceSchemaLocation' missing." );

			// Writes the trimmed word back, which also changes the document's own attribute when
			// it exists there.
			if ( wordMatchs.Count == 1 )
				xsiNoNamespaceSchemaLocation.SetValue( wordMatchs[0].Value );

			// A relative location is resolved against the document URI, so a bare file name refers
			// to a file beside the document.
			Uri uriXsd = new Uri( (string)xsiNoNamespaceSchemaLocation, UriKind.RelativeOrAbsolute );
			if ( !uriXsd.IsAbsoluteUri )
				uriXsd = new Uri( uri.Uri, uriXsd );

			// The XSD must exist at the resolved location, otherwise an exception names its
			// absolute URI.
			UriInfo uriInXsd = new UriInfo( uriXsd );
			if ( !uriInXsd.Exists )
				throw new Exception( String.Format( "File '{0}' missing.", uriInXsd.Uri.AbsoluteUri ) );

			Stream streamInXsd = uriInXsd.OpenRead();
			XDocument inXsdDocument = XDocument.Load( streamInXsd );
			streamInXsd.Close();

			// The XSD must contain exactly one top-level xs:include; the included file supplies
			// the default values used below for sequence attributes and NOT_NULL.
			IEnumerable<XElement> xmlSchemaInclude = inXsdDocument.Root.Elements( XmlTool.XsInclude );
			int nbSchemaInclude = xmlSchemaInclude.Count();
			if ( nbSchemaInclude > 1 )
				throw new Exception( String.Format( "Schema '{0}' contain more than one '<xs:include ..>'. Don't know which is the good one.", (string)xsiNoNamespaceSchemaLocation ) );
			if ( nbSchemaInclude == 0 )
				throw new Exception( String.Format( "Schema '{0}' element '<xs:include ..>' missing.", (string)xsiNoNamespaceSchemaLocation ) );


			// The include's schemaLocation is resolved against the XSD's URI, not the document's,
			// so it is relative to the XSD's own folder.
			Uri uriIn = new Uri( (string)xmlSchemaInclude.First().Attribute( "schemaLocation" ), UriKind.RelativeOrAbsolute );
			if ( !uriIn.IsAbsoluteUri )
				uriIn = new Uri( uriXsd, uriIn );




			UriInfo uriIde = new UriInfo( uriIn );
			if ( !uriIde.Exists )
				throw new Exception( String.Format( "File '{0}' missing.", uriIde.Uri.AbsoluteUri ) );

			Stream streamIn = uriIde.OpenRead();
			XDocument xDocumentIn = XDocument.Load( streamIn );
			streamIn.Close();



			// The XSD's own top-level simple and complex types are dropped and the children of
			// repository/datatypes are appended in their place, so the schema's types come from
			// the repository.
			inXsdDocument.Root.Elements( XmlTool.XsSimpleType ).Remove();
			inXsdDocument.Root.Elements( XmlTool.XsComplexType ).Remove();

			// The repository element of the input document; its datatypes, systemOID, roles,
			// tablespaces and databases are all read or edited below.
			XElement dataBase = xDocument.Root.Element( "repository" );

			XElement dataTypes = dataBase.Element( "datatypes" );
			if ( dataTypes != null && dataTypes.HasElements )
				inXsdDocument.Root.Add( dataTypes.Nodes() );

			// The same datatypes feed a DbDataTypeSet, which later resolves each column's
			// data_type and checks its default value.
			DbDataTypeSet dataTypeSet = new DbDataTypeSet();
			if ( dataTypes != null )
				dataTypeSet.AddSubSimpleTypeRange( dataTypes );

			XElement xData;
            // all data are in the 'data' element
            try
            {
                // Walks top-level xs:element, xs:complexType, xs:sequence, xs:element down to the
                // element named "data" and takes its inner xs:sequence. First throws
                // InvalidOperationException when there is none, which is rethrown naming the XSD's
                // location.
                xData = inXsdDocument.Root.Elements(XmlTool.XsElement).Elements(XmlTool.XsComplexType).Elements(XmlTool.XsSequence).Elements(XmlTool.XsElement)
				                     .SelectMany(elements => elements.Attributes("name"), (elements, attributeName) => new { elements, attributeName })
				                     .Where(c => (string)c.attributeName == "data").Select(c => c.elements.Element(XmlTool.XsComplexType).Element(XmlTool.XsSequence)).First();
            }
            catch (InvalidOperationException)
            {
                throw new Exception(String.Format("Schema XSD missing a data sequence in file '{0}'.", uriInXsd.Uri.AbsoluteUri));
            }
            // RemoveAll drops both the old children and the attributes, so minOccurs is set afresh
            // on the emptied sequence; the element for the database is appended to it further
            // down.
            xData.RemoveAll();
            xData.SetAttributeValue("minOccurs", "0");



            // systemOID on the repository records the highest OID in use; it is created as "0"
            // when absent and overwritten once the OIDs are settled.
            XAttribute systemOid = dataBase.Attribute("systemOID");
			if ( systemOid == null )
				dataBase.Add( systemOid = new XAttribute( "systemOID", "0" ) );

			Dictionary<long, long> resetOid = new Dictionary<long, long>();
			long maxOid = 0;

			// Every OID attribute anywhere under the repository, in document order. The query is
			// lazy and runs again in each loop below, so the second loop sees OIDs already
			// renumbered by the first.
			IEnumerable<XAttribute> xDocSchemasOid = dataBase.DescendantNodes().Where( entity => entity is XElement && ( (XElement)entity ).Attribute( "OID" ) != null )
																.Select( entity => ( (XElement)entity ).Attribute( "OID" ) );



			// With reset, each OID in document order gets 1, 2, 3 and so on, and each old-to-new
			// pair is kept; e.g. OIDs 10, 7, 42 become 1, 2, 3. Two elements sharing one old OID
			// make Dictionary.Add throw ArgumentException.
			if ( bResetOid )
			{
				foreach ( XAttribute xOid in xDocSchemasOid )
				{
					resetOid.Add( (long)xOid, ++maxOid );
					xOid.SetValue( maxOid );
				}

				// Each REFERENCES attribute on an element that also has an OID is rewritten
				// through the map, so references follow the renumbering; a reference to an OID not
				// present under the repository throws KeyNotFoundException.
				foreach ( XAttribute xReferences in xDocSchemasOid.Where( entity => entity.Parent.Attribute( "REFERENCES" ) != null )
																  .Select( entity => entity.Parent.Attribute( "REFERENCES" ) ) )
					xReferences.SetValue( resetOid[(long)xReferences] );

			}
			else
				maxOid = xDocSchemasOid.Aggregate( maxOid, ( current, xDocSchemasOid1 ) => Math.Max( current, (long)xDocSchemasOid1 ) );

			// Without reset the value is the largest existing OID, or 0 when there are none; with
			// reset it equals the number of OIDs renumbered.
			systemOid.SetValue( maxOid );

			// The roles element must exist; whatever roles it held are replaced by a single role
			// "root" with OID 1 and every privilege flag set to true.
			XElement xmlSchemaroles = dataBase.Element( "roles" );
			xmlSchemaroles.Elements().Remove();
			xmlSchemaroles.Add( new XElement( "role",
												 new XAttribute( "OID", 1L ),
												 new XAttribute( "name", "root" ),
												 new XAttribute( "SUPERUSER", true ),
												 new XAttribute( "CREATEDB", true ),
												 new XAttribute( "CREATEROLE", true ),
												 new XAttribute( "CREATEUSER", true ),
												 new XAttribute( "REPLICATION", true ),
												 new XAttribute( "LOGIN", true ) ) );

			// Likewise the tablespaces are reduced to one tablespace "self" with OID 2, owned by
			// role 1, with an empty LOCATION.
			XElement xmlSchematablespaces = dataBase.Element( "tablespaces" );
			xmlSchematablespaces.Elements().Remove();
			xmlSchematablespaces.Add( new XElement( "tablespace",
													   new XAttribute( "OID", 2L ),
													   new XAttribute( "name", "self" ),
													   new XAttribute( "OWNER", 1L ),
													   new XAttribute( "LOCATION", "" ) ) );


			// The first database entry is created if needed and forced to OID 3, owner 1 and
			// tablespace 2, the fixed OIDs of the role and tablespace above; its name defaults to
			// "maindb" when absent.
			XElement xmlSchemadatabases = dataBase.Element( "databases" );
			if ( xmlSchemadatabases == null )
				dataBase.Add( xmlSchemadatabases = new XElement( "databases" ) );

			XElement xmlSchemadatabase = xmlSchemadatabases.Element( "database" );
			if ( xmlSchemadatabase == null )
				xmlSchemadatabases.Add( xmlSchemadatabase = new XElement( "database" ) );

			xmlSchemadatabase.SetAttributeValue( "OID", 3L );
			string databaseName = (string)xmlSchemadatabase.Attribute( "name" );
			if ( databaseName == null )
				xmlSchemadatabase.SetAttributeValue( "name", databaseName = "maindb" );
			xmlSchemadatabase.SetAttributeValue( "OWNER", 1 ); // root
			xmlSchemadatabase.SetAttributeValue( "TABLESPACE", 2 ); // "self"


			// Only the first database is kept: every sibling element after it is removed, so the
			// rest of this method handles exactly one database.
			xmlSchemadatabase.ElementsAfterSelf().Remove();



			// The data side mirrors the repository: data/<database name> is created if needed and
			// given the same OID 3.
			XElement data = xDocument.Root.Element( "data" );
			XElement xmlData = data.Element( databaseName );
			if ( xmlData == null )
				data.Add( xmlData = new XElement( databaseName ) );

			xmlData.SetAttributeValue( "OID", 3L );

			// The rebuilt "data" sequence gets one xs:element for the database, whose complex type
			// holds a sequence of schema elements and a required xs:long OID attribute.
			XElement dataComplexTypeData = new XElement( XmlTool.XsElement );
			xData.Add( dataComplexTypeData );
			dataComplexTypeData.SetAttributeValue( "name", databaseName );

			XElement dataComplexType = new XElement( XmlTool.XsComplexType );
			dataComplexTypeData.Add( dataComplexType );

			// Introduce tag in the sequence to accept many tag under data
			XElement dataSequenceMany = new XElement( XmlTool.XsSequence );
			dataComplexType.Add( dataSequenceMany );


			// Element is an attribute in XML document
			XElement elementAttributeOidData = new XElement( XmlTool.XsAttribute );
			dataComplexType.Add( elementAttributeOidData );
			elementAttributeOidData.SetAttributeValue( "name", "OID" );
			elementAttributeOidData.SetAttributeValue( "type", "xs:long" );
			elementAttributeOidData.SetAttributeValue( "use", "required" );

			// One pass per schema creates its data element and its XSD element; the sequences,
			// tables, columns and constraints of that schema are handled inside the same pass.
			foreach ( XElement xmlSchema in xmlSchemadatabase.Element( "schemas" ).Elements() )
			{
				long oidSchema = (long)xmlSchema.Attribute( "OID" );
				string schemaName = (string)xmlSchema.Attribute( "name" );
				string schemaComment = (string)xmlSchema.Attribute( "COMMENT" );


				// Data element names are taken straight from schema and table names, so these must
				// be valid XML names or the XElement constructor throws.
				XElement dataSchema = xmlData.Element( schemaName );
				if ( dataSchema == null )
					xmlData.Add( dataSchema = new XElement( schemaName ) );

				// The schema's OID is copied onto its data element so both sides carry the same
				// number, overwriting any value already there.
				dataSchema.SetAttributeValue( "OID", oidSchema );


				// element into data
				XElement dataComplexTypeXsdSchema = new XElement( XmlTool.XsElement );
				// Each schema becomes a child element of the database element in the XSD, in
				// repository order.
				dataSequenceMany.Add( dataComplexTypeXsdSchema );
				dataComplexTypeXsdSchema.SetAttributeValue( "name", schemaName );



				// define only the element "table" in schema and a attribute OID
				// will collect this new element
				if ( schemaComment != null )
				{
					// A schema COMMENT becomes xs:annotation/xs:documentation on the schema's XSD
					// element.
					XElement dataComplexTypeDocumentation = new XElement( XmlTool.XsAnnotation );
					dataComplexTypeXsdSchema.Add( dataComplexTypeDocumentation );

					dataComplexTypeDocumentation.Add( new XElement( XmlTool.XsDocumentation, new XText( schemaComment ) ) );
				}

				// The schema element's content is a sequence that will receive one element per
				// table, plus a required OID attribute.
				XElement complexTypeMany = new XElement( XmlTool.XsComplexType );
				dataComplexTypeXsdSchema.Add( complexTypeMany );

				// tag for collect element
				XElement sequenceSame = new XElement( XmlTool.XsSequence );
				complexTypeMany.Add( sequenceSame );

				XElement attributeOid = new XElement( XmlTool.XsAttribute );
				complexTypeMany.Add( attributeOid );
				attributeOid.SetAttributeValue( "name", "OID" );
				attributeOid.SetAttributeValue( "type", "xs:long" );
				attributeOid.SetAttributeValue( "use", "required" );

				XAttribute xAttribute;


				// SEQUENCES
				// create a xml schema grammar with sequence value
				var xmlSchemaSequences = xmlSchema.Element( "sequences" );

				// Sequences are only validated here; nothing is added to the XSD for them. A
				// missing attribute takes the default declared on the "sequence" element of the
				// included file.
				foreach ( XElement xmlSchemaSequence in xmlSchemaSequences.Elements() )
				{
					long oidSequence = (long)xmlSchemaSequence.Attribute( "OID" );
					string nameSequence = (string)xmlSchemaSequence.Attribute( "name" );

					// Locates the complex type of the included file's top-level xs:element named
					// "sequence"; First throws InvalidOperationException when that element is
					// absent.
					XElement xsdParam = xDocumentIn.Root.Elements( XmlTool.XsElement ).Where( seq => (string)seq.Attribute( "name" ) == "sequence" ).Select( seq => seq.Element( XmlTool.XsComplexType ) ).First();

                    // control attribute value

                    long current;
                    // Each value falls back to the default attribute of the same-named
                    // xs:attribute; if that default is missing too, the explicit long conversion
                    // of a null attribute throws ArgumentNullException.
                    if ( ( xAttribute = xmlSchemaSequence.Attribute( "current" ) ) != null ) 
                        current = (long)xAttribute;
                    else
                        current = (long)xsdParam.Elements( XmlTool.XsAttribute ).Where( att => (string)att.Attribute( "name" ) == "current" ).Select( att => att.Attribute( "default" ) ).First();

                    long start;
                    if ( ( xAttribute = xmlSchemaSequence.Attribute( "START" ) ) != null ) 
                        start = (long)xAttribute;
                    else
                        start = (long)xsdParam.Elements( XmlTool.XsAttribute ).Where( att => (string)att.Attribute( "name" ) == "START" ).Select( att => att.Attribute( "default" ) ).First();

                    long minValue;
                    if ( ( xAttribute = xmlSchemaSequence.Attribute( "MINVALUE" ) ) != null ) 
                        minValue = (long)xAttribute;
                    else
                        minValue = (long)xsdParam.Elements( XmlTool.XsAttribute ).Where( att => (string)att.Attribute( "name" ) == "MINVALUE" ).Select( att => att.Attribute( "default" ) ).First();

                    long maxValue;
                    if ( ( xAttribute = xmlSchemaSequence.Attribute( "MAXVALUE" ) ) != null )
                        maxValue = (long)xAttribute;
                    else
                        maxValue = (long)xsdParam.Elements( XmlTool.XsAttribute ).Where( att => (string)att.Attribute( "name" ) == "MAXVALUE" ).Select( att => att.Attribute( "default" ) ).First();

                    long increment;
                    if ( ( xAttribute = xmlSchemaSequence.Attribute( "INCREMENT" ) ) != null )
                        increment = (long)xAttribute;
                    else
                        increment = (long)xsdParam.Elements( XmlTool.XsAttribute ).Where( att => (string)att.Attribute( "name" ) == "INCREMENT" ).Select( att => att.Attribute( "default" ) ).First();

                    string comment = (string)xmlSchemaSequence.Attribute( "COMMENT" );

                    // current may sit one below MINVALUE, meaning nothing issued yet, and at most
                    // at MAXVALUE: with MINVALUE 1 and MAXVALUE 100, current 0 to 100 pass while
                    // -1 or 101 throw. START, INCREMENT and COMMENT only appear in the message.
                    if ( current < minValue - 1 || maxValue < current )
                        throw new Exception( String.Format( "Sequence (OID={0} name='{1}') current value {2} is out of bound [{3};{4}]. Start={5} Increment={6} Comment={7}", oidSequence, nameSequence, current, minValue, maxValue, start, increment,comment ) );


				}

				// Each table gets a data element under its schema and an XSD element under the
				// schema's sequence; the sequences element above and this tables element must both
				// exist.
				var dataSchemaXmlTables = xmlSchema.Element( "tables" );
				foreach ( XElement dataSchemaXmlTable in dataSchemaXmlTables.Elements() )
				{
					long oidTable = (long)dataSchemaXmlTable.Attribute( "OID" );
					string tableName = (string)dataSchemaXmlTable.Attribute( "name" );
					string tableComment = (string)dataSchemaXmlTable.Attribute( "COMMENT" );


					XElement dataTable = dataSchema.Element( tableName );
					if ( dataTable == null )
						dataSchema.Add( dataTable = new XElement( tableName ) );

					// An existing OID attribute on the data table is overwritten with the
					// repository table's OID so both sides agree.
					XAttribute tableOid = dataTable.Attribute( "OID" );
					if ( tableOid == null )
						dataTable.Add( tableOid = new XAttribute( "OID", oidTable ) );

					tableOid.SetValue( oidTable );



					// Tables appear as child elements of the schema element in repository order,
					// optionally with the table COMMENT as documentation.
					XElement dataComplexTypeXsdTable = new XElement( XmlTool.XsElement );
					sequenceSame.Add( dataComplexTypeXsdTable );

					dataComplexTypeXsdTable.SetAttributeValue( "name", tableName );

					// element <xs:documentation>
					if ( tableComment != null )
					{
						XElement dataComplexTypeDocumentation = new XElement( XmlTool.XsAnnotation );
						dataComplexTypeXsdTable.Add( dataComplexTypeDocumentation );

						dataComplexTypeDocumentation.Add( new XElement( XmlTool.XsDocumentation, new XText( tableComment ) ) ); // value
					}

					// The table element's content is a sequence of rows plus a required OID
					// attribute; the columns become attributes of the row type below.
					XElement xtableComplexType = new XElement( XmlTool.XsComplexType );
					dataComplexTypeXsdTable.Add( xtableComplexType );

					XElement xtableSequence = new XElement( XmlTool.XsSequence );
					xtableComplexType.Add( xtableSequence );

					XElement xtableUidAttribute = new XElement( XmlTool.XsAttribute );
					xtableComplexType.Add( xtableUidAttribute );
					xtableUidAttribute.SetAttributeValue( "name", "OID" );
					xtableUidAttribute.SetAttributeValue( "type", "xs:long" );
					xtableUidAttribute.SetAttributeValue( "use", "required" );

					// Rows are "tuple" elements, zero or more per table, in any number.
					XElement xtableTuple = new XElement( XmlTool.XsElement );
					xtableSequence.Add( xtableTuple );
					xtableTuple.SetAttributeValue( "name", "tuple" );
					xtableTuple.SetAttributeValue( "minOccurs", "0" );
					xtableTuple.SetAttributeValue( "maxOccurs", "unbounded" );

					// Each column adds one xs:attribute to this complex type, so a tuple carries
					// its values as attributes, never as child elements.
					XElement xtableTupleComplexType = new XElement( XmlTool.XsComplexType );
					xtableTuple.Add( xtableTupleComplexType );


					XElement dataSchemaXmlColumns = dataSchemaXmlTable.Element( "columns" );
					// Positions restart at 0 for every table and follow document order;
					// CreateMySqlScript, CreateCSharpCode and ReorderAttribute all order columns
					// by this attribute.
					int position = 0;
					foreach ( var xColumn in dataSchemaXmlColumns.Elements() )
					{
						xColumn.SetAttributeValue( "position", position );
						position++;

						string columnName = (string)xColumn.Attribute( "name" );
						string dataType = (string)xColumn.Attribute( "data_type" );

						// An unknown data_type name throws; the resolved type is used further down
						// to check default values.
						DbDataType dbDataType = dataTypeSet.DataType( dataType );
						if ( dbDataType == null )
							throw new Exception( String.Format( "SingleType '{0}' not find", dataType ) );



						// The literal text NULL as a default means the column has no default.
						string defaultValue = (string)xColumn.Attribute( "default" );
						if ( defaultValue != null && defaultValue == "NULL" )
							defaultValue = null;


						bool bNotNull;
						// NOT_NULL falls back to the default of the NOT_NULL attribute declared
						// under the included file's "columns" element, along
						// columns/complexType/sequence/element/complexType; the first match is
						// used.
						if ( ( xAttribute = xColumn.Attribute( "NOT_NULL" ) ) != null ) 
                            bNotNull = (bool)xAttribute;
						else
							bNotNull = xDocumentIn.Root.Elements( XmlTool.XsElement )
                                               .Where( cols => (string)cols.Attribute( "name" ) == "columns" )
                                               .Select( cols => cols.Element( XmlTool.XsComplexType )
                                                                    .Element( XmlTool.XsSequence )
                                                                    .Element( XmlTool.XsElement )
                                                                    .Element( XmlTool.XsComplexType )
                                                                    .Elements( XmlTool.XsAttribute )
                                                                    .Where( att => (string)att.Attribute( "name" ) == "NOT_NULL" )
                                                                    .Select( att => (bool)att.Attribute( "default" ) ) ).First().First();

						// PRIMARY_KEY, FOREIGN_KEY and sequence markers are stripped from the
						// column; keys are described by the constraints element, and
						// CreateMySqlScript writes "sequence" again from the default expression.
						if ( xColumn.Attribute( "PRIMARY_KEY" ) != null )
							xColumn.Attribute( "PRIMARY_KEY" ).Remove();

						if ( xColumn.Attribute( "FOREIGN_KEY" ) != null )
							xColumn.Attribute( "FOREIGN_KEY" ).Remove();

						if ( xColumn.Attribute( "sequence" ) != null )
							xColumn.Attributes( "sequence" ).Remove();

						// COMMENT is optional; when present it goes into xs:documentation inside
						// the attribute's annotation.
						string comment = null;
						if ( ( xAttribute = xColumn.Attribute( "COMMENT" ) ) != null ) 
                            comment = (string)xAttribute;


						// define attribute tuple in xsd schema file
						// will collect an individual element with element complexType and 
						// attribute tag
						XElement xtableColumn = new XElement( XmlTool.XsAttribute );
						// Each column becomes an xs:attribute named after the column, typed with
						// the column's data_type as written.
						xtableTupleComplexType.Add( xtableColumn );


						// auto_increment: <xs:attribute name="UID" type="xs:long"  default="VALUE"/>
						xtableColumn.SetAttributeValue( "name", columnName );
						xtableColumn.SetAttributeValue( "type", dataType );


						// Marked required only when the column is NOT NULL and has no default; a
						// column with a default may be left out of a tuple.
						if ( bNotNull && defaultValue == null )
							xtableColumn.SetAttributeValue( "use", "required" );

						XElement xAnnotation = null;
						// An annotation is created only when there is something to put in it: the
						// default goes into xs:appinfo and the comment into xs:documentation.
						if ( defaultValue != null || comment != null )
							xtableColumn.Add( xAnnotation = new XElement( XmlTool.XsAnnotation ) );

						if ( defaultValue != null )
						{
							// The default text as stored in the column, before any normalisation
							// below, is kept in appinfo.
							var xAppinfo = new XElement( XmlTool.XsAppinfo, new XText( defaultValue ) );
							xAnnotation.Add( xAppinfo );


							// Three default forms are accepted, tried in this order:
							// nexval('name'), a single-quoted string and a number; anything else
							// throws a syntax error.
							var regExpMSql = new Regex( @"^nexval\(\s*'(\S+)'\s*\)\s*$" );
							Match nexValMatch = regExpMSql.Match( defaultValue );
							if ( nexValMatch.Success )
							{
								// nexval( 'seq_x' ) with spaces is normalised to nexval('seq_x'),
								// and the named sequence must exist under this schema's sequences;
								// no XSD default is written for such columns.
								xColumn.SetAttributeValue( "default", String.Format( "nexval('{0}')", nexValMatch.Groups[1].Value ) );

								string sequenceName = nexValMatch.Groups[1].Value;
								if ( !xmlSchema.Elements( "sequences" ).Elements( "sequence" ).Any( x => (string)x.Attribute( "name" ) == sequenceName ) )
									throw new Exception( string.Format( "Sequence name not found '{0}' used in {1}.{2}", defaultValue,tableName,columnName ) );
							}
							else
							{
								// A quoted default like 'abc' is matched greedily between the
								// outer quotes; the inner text is checked by the column's data
								// type.
								var regExp = new Regex( @"^\s*'(.*)'\s*$" );
								nexValMatch = regExp.Match( defaultValue );
								// Groups[1] is empty when the match fails, so reading it before
								// the Success test does no harm.
								string sDefaultvalue = nexValMatch.Groups[1].Value;
								if ( nexValMatch.Success )
								{
									if ( !dbDataType.Check( sDefaultvalue ) )
										throw new Exception( String.Format( "Default value not validated by data type '{0}' used in {1}.{2} to type {3}", defaultValue,tableName,columnName, dbDataType.Name ) );

									// The column keeps the quoted form with its escapes, while the
									// XSD default holds the text with \' turned into ': 'it\'s'
									// gives the XSD default it's.
									xColumn.SetAttributeValue( "default", String.Format( "'{0}'", sDefaultvalue ) );

									xtableColumn.SetAttributeValue( "default", sDefaultvalue.Replace( @"\'", "'" ) );
								}
								else
								{
									// Otherwise digits with an optional fractional part: " 12.5 "
									// is written as 12.5 to both the column and the XSD default,
									// while the untrimmed text is what the data type checks.
									var regExpDouble = new Regex( @"^\s*(\d+(.\d+)?)\s*$" );
									nexValMatch = regExpDouble.Match( defaultValue );
									string sDouble = nexValMatch.Groups[1].Value;

									if ( nexValMatch.Success )
									{
										if ( !dbDataType.Check( defaultValue ) )
											throw new Exception( String.Format( "Default value not validated by data type '{0}' used in {1}.{2} to type {3}", defaultValue,tableName,columnName, dbDataType.Name ) );

										xColumn.SetAttributeValue( "default", sDouble );
										xtableColumn.SetAttributeValue( "default", sDouble );

									}
									else
									{
										throw new Exception( String.Format( "Default value syntaxe error '{0}' used in {1}.{2}", defaultValue,tableName,columnName ) );
									}
								}
							}
						}

						// The comment goes into the same annotation created above, after any
						// appinfo element.
						if ( comment != null )
							xAnnotation.Add( new XElement( XmlTool.XsDocumentation, new XText( comment ) ) );
					}


					// add key and ref (key ref)
					// element complexType
					foreach ( XElement dataSchemaXmlConstraint in dataSchemaXmlTable.Elements( "constraints" ).Elements() )
					{
						long oidConstraint = (long)dataSchemaXmlConstraint.Attribute( "OID" );
						string constraintName = (string)dataSchemaXmlConstraint.Attribute( "name" );
						string constraintComment = (string)dataSchemaXmlConstraint.Attribute( "COMMENT" );

						// Keys are declared on the schema element, not on the table, with
						// selectors reaching into ./table/tuple; their names therefore share one
						// scope per schema, which lets an xs:keyref refer to a key of another
						// table.
						switch ( dataSchemaXmlConstraint.Name.LocalName )
						{
							case "PRIMARY":
								{
									// PRIMARY becomes xs:key with one xs:field @column per KEYS
									// entry; e.g. KEYS id on table users gives selector
									// ./users/tuple and field @id.
									XElement xconstraintUniqueKey = new XElement( XmlTool.XsKey );
									dataComplexTypeXsdSchema.Add( xconstraintUniqueKey );

									xconstraintUniqueKey.SetAttributeValue( "name", constraintName );

									if ( constraintComment != null )
									{
										XElement xconstraintUniqueKeyAnnotation = new XElement( XmlTool.XsAnnotation );
										xconstraintUniqueKey.Add( xconstraintUniqueKeyAnnotation );

										xconstraintUniqueKeyAnnotation.Add( new XElement( XmlTool.XsDocumentation, new XText( constraintComment ) ) );
									}

									// conditionel path
									XElement xmlConditionelUniqueKeyPath = new XElement( XmlTool.XsSelector );
									xconstraintUniqueKey.Add( xmlConditionelUniqueKeyPath );

									// Selector and field paths are relative to the schema element,
									// so ./orders/tuple picks every row of table orders.
									xmlConditionelUniqueKeyPath.SetAttributeValue( "xpath", String.Format( "./{0}/tuple", tableName ) );

									foreach ( XElement xmlConstraintIndex in dataSchemaXmlConstraint.Elements( "KEYS" ) )
									{
										string name = (string)xmlConstraintIndex.Attribute( "name" );
										// The lookup makes a KEYS entry naming a column absent
										// from the table throw InvalidOperationException; the
										// element found is not used otherwise.
										XElement xmlColumn = dataSchemaXmlColumns.Elements( "column" ).Where( col => (string)col.Attribute( "name" ) == name ).First();

										XElement xmlRestrictKeyPath = new XElement( XmlTool.XsField );
										xconstraintUniqueKey.Add( xmlRestrictKeyPath );
										xmlRestrictKeyPath.SetAttributeValue( "xpath", String.Format( "@{0}", name ) );
									}

									break;
								}
							case "UNIQUE":
								{
									// UNIQUE becomes xs:unique with the same selector and field
									// layout as PRIMARY, but its KEYS names are not checked
									// against the columns.
									XElement xconstraintUnique = new XElement( XmlTool.XsUnique );
									dataComplexTypeXsdSchema.Add( xconstraintUnique );

									xconstraintUnique.SetAttributeValue( "name", constraintName );

									if ( constraintComment != null )
									{
										XElement xconstraintUniqueAnnotation = new XElement( XmlTool.XsAnnotation );
										xconstraintUnique.Add( xconstraintUniqueAnnotation );

										xconstraintUniqueAnnotation.Add( new XElement( XmlTool.XsDocumentation, new XText( constraintComment ) ) );
									}

									// conditionel path
									XElement xmlConditionelUniquePath = new XElement( XmlTool.XsSelector );
									xconstraintUnique.Add( xmlConditionelUniquePath );

									xmlConditionelUniquePath.SetAttributeValue( "xpath", String.Format( "./{0}/tuple", tableName ) );

									foreach ( XElement xmlConstraintIndex in dataSchemaXmlConstraint.Elements( "KEYS" ) )
									{
										string name = (string)xmlConstraintIndex.Attribute( "name" );

										XElement xmlRestrictKeyPath = new XElement( XmlTool.XsField );
										xconstraintUnique.Add( xmlRestrictKeyPath );
										xmlRestrictKeyPath.SetAttributeValue( "xpath", String.Format( "@{0}", name ) );
									}

									break;
								}
							case "FOREIGN":
								{
									// FOREIGN refers by OID: REFERENCES is matched against the
									// PRIMARY or UNIQUE constraints of every table in this schema,
									// and the first match's name becomes the refer of the
									// xs:keyref. No match throws InvalidOperationException; after
									// a reset this still matches because OIDs and REFERENCES were
									// renumbered together.
									long lReferences = (long)dataSchemaXmlConstraint.Attribute( "REFERENCES" );
									String nameReferenceTable = dataSchemaXmlTables.Elements( "table" ).Elements( "constraints" ).Elements().Where(
										constraint => ( constraint.Name.LocalName == "PRIMARY" || constraint.Name.LocalName == "UNIQUE" ) && (long)constraint.Attribute( "OID" ) == lReferences
										).Select( constraint => (string)constraint.Attribute( "name" ) ).First();



									XElement xconstraintUniqueKey = new XElement( XmlTool.XsKeyref );
									dataComplexTypeXsdSchema.Add( xconstraintUniqueKey );

									xconstraintUniqueKey.SetAttributeValue( "name", constraintName );
									xconstraintUniqueKey.SetAttributeValue( "refer", nameReferenceTable );

									if ( constraintComment != null )
									{
										XElement xconstraintUniqueKeyAnnotation = new XElement( XmlTool.XsAnnotation );
										xconstraintUniqueKey.Add( xconstraintUniqueKeyAnnotation );

										xconstraintUniqueKeyAnnotation.Add( new XElement( XmlTool.XsDocumentation, new XText( constraintComment ) ) );
									}

									// conditionel path
									XElement xmlConditionelUniqueKeyPath = new XElement( XmlTool.XsSelector );
									xconstraintUniqueKey.Add( xmlConditionelUniqueKeyPath );

									xmlConditionelUniqueKeyPath.SetAttributeValue( "xpath", String.Format( "./{0}/tuple", tableName ) );

									foreach ( XElement xmlConstraintIndex in dataSchemaXmlConstraint.Elements( "KEYS" ) )
									{
										string name = (string)xmlConstraintIndex.Attribute( "name" );
										// As for PRIMARY, a KEYS name that is not a column of this
										// table throws here.
										XElement xmlColumn = dataSchemaXmlColumns.Elements( "column" ).Where( col => (string)col.Attribute( "name" ) == name ).First();

										XElement xmlRestrictKeyPath = new XElement( XmlTool.XsField );
										xconstraintUniqueKey.Add( xmlRestrictKeyPath );
										xmlRestrictKeyPath.SetAttributeValue( "xpath", String.Format( "@{0}", name ) );
									}
								}
								break;
						}
					}


					// Rewrites each child element of the data table into a fresh "tuple" that
					// keeps only attributes named by columns, in column position order; other
					// attributes, such as an OID on a row, and any child nodes of a row are
					// dropped.
					var existingNodes = new List<XNode>();
					while ( dataTable.HasElements )
					{
						// Always takes the current first node, because every pass removes it;
						// comments or text met before an element are moved into the list so their
						// order relative to the rows is kept.
						XNode currentNode = dataTable.Nodes().First();

						if ( currentNode.NodeType != XmlNodeType.Element )
						{
							currentNode.Remove();
							existingNodes.Add( currentNode );
							continue;
						}

						var currentElement = (XElement)currentNode;
						var newElement = new XElement( "tuple" );
						// Column order comes from the positions just assigned; e.g. with columns
						// id at 0 and name at 1, <row name="a" id="1" x="2"/> becomes <tuple
						// id="1" name="a"/>.
						foreach ( string sColumnName in dataSchemaXmlTable.Element( "columns" ).Elements().OrderBy( xColumn => (int)xColumn.Attribute( "position" ) ).Select( xColumn => (string)xColumn.Attribute( "name" ) ) )
						{
							if ( currentElement.Attribute( sColumnName ) != null )
								newElement.SetAttributeValue( sColumnName, (string)currentElement.Attribute( sColumnName ) );
						}

						currentElement.Remove();

						existingNodes.Add( newElement );
					}

					// The nodes are put back only after the loop; adding them inside it would keep
					// HasElements true and the loop would never end.
					foreach ( XNode xNode in existingNodes )
						dataTable.Add( xNode );
				}
			}


			// The XSD is returned without being saved; xDocument has also been changed in place
			// and needs saving by the caller if the changes are to be kept.
			return inXsdDocument;
		}

        /// <summary>
        /// Produces a MySQL script for the first database and its first schema: drops of foreign
        /// keys, tables and the database, CREATE DATABASE and CREATE TABLE statements, foreign keys
        /// added by ALTER TABLE after all tables, then INSERT statements for the rows. Columns are
        /// ordered by the "position" attributes that CreateXsd writes. The column default and
        /// "sequence" attributes of the input document are updated along the way.
        /// </summary>
        public static string CreateMySqlScript(XDocument xDocument, Uri uriDocument, int offsetDataType, int offsetSpec, int offsetConstraint, int offsetConstraintKey, EscapeString escapeString)
		{
			// Only xDocument is checked here; uriDocument serves to resolve a relative schema
			// location, as in CreateXsd.
			if ( xDocument == null )
				throw new ArgumentNullException();

			UriInfo uri = new UriInfo( uriDocument );

			// Schema location checks match CreateXsd: exactly one word in
			// xsi:noNamespaceSchemaLocation, which is written back trimmed, an existing XSD with
			// exactly one xs:include, and an existing included file.
			XAttribute xsiNoNamespaceSchemaLocation = xDocument.Root.Attribute( XmlTool.XsiNoNamespaceSchemaLocation );
			if ( xsiNoNamespaceSchemaLocation == null )
				xsiNoNamespaceSchemaLocation = new XAttribute( XmlTool.XsiNoNamespaceSchemaLocation, "" );

			var wordReg = new Regex( @"([^ \t\r\n]+)" );
			MatchCollection wordMatchs = wordReg.Matches( (string)xsiNoNamespaceSchemaLocation );

			if ( wordMatchs.Count > 1 )
				throw new Exception( "Root contain more than one 'xsi:noNamespaceSchemaLocation' specification. Don't know which is the good one." );
			if ( wordMatchs.Count == 0 )
				throw new Exception( "Root 'xsi:noNamespaceSchemaLocation' missing." );

			if ( wordMatchs.Count == 1 )
				xsiNoNamespaceSchemaLocation.SetValue( wordMatchs[0].Value );

			Uri uriXsd = new Uri( (string)xsiNoNamespaceSchemaLocation, UriKind.RelativeOrAbsolute );
			if ( !uriXsd.IsAbsoluteUri )
				uriXsd = new Uri( uri.Uri, uriXsd );

			UriInfo uriInXsd = new UriInfo( uriXsd );
			if ( !uriInXsd.Exists )
				throw new Exception( String.Format( "File '{0}' missing.", uriInXsd.Uri.AbsoluteUri ) );

			Stream streamInXsd = uriInXsd.OpenRead();
			XDocument inXsdDocument = XDocument.Load( streamInXsd );
			streamInXsd.Close();

			IEnumerable<XElement> xmlSchemaInclude = inXsdDocument.Root.Elements( XmlTool.XsInclude );
			int nbSchemaInclude = xmlSchemaInclude.Count();
			if ( nbSchemaInclude > 1 )
				throw new Exception( String.Format( "Schema '{0}' contain more than one '<xs:include ..>'. Don't know which is the good one.", (string)xsiNoNamespaceSchemaLocation ) );
			if ( nbSchemaInclude == 0 )
				throw new Exception( String.Format( "Schema '{0}' element '<xs:include ..>' missing.", (string)xsiNoNamespaceSchemaLocation ) );


			Uri uriIn = new Uri( (string)xmlSchemaInclude.First().Attribute( "schemaLocation" ), UriKind.RelativeOrAbsolute );
			if ( !uriIn.IsAbsoluteUri )
				uriIn = new Uri( uriXsd, uriIn );


			UriInfo uriIde = new UriInfo( uriIn );
			if ( !uriIde.Exists )
				throw new Exception( String.Format( "File '{0}' missing.", uriIde.Uri.AbsoluteUri ) );

			// The included file is loaded here only for the NOT_NULL default used when a column
			// does not state it.
			Stream streamIn = uriIde.OpenRead();
			XDocument xDocumentIn = XDocument.Load( streamIn );
			streamIn.Close();



			// Any missing level, from repository down to the database name, yields an empty script
			// instead of an exception.
			XElement xDataBase = xDocument.Root.Element( "repository" );
            if (xDataBase == null)
                return String.Empty;

			XElement xDatabases = xDataBase.Element( "databases" );
            if (xDatabases == null)
                return String.Empty;

			XElement xDb = xDatabases.Element( "database" );
            if (xDb == null)
                return String.Empty;

            string dbName = (string)xDb.Attribute("name");
            if ( dbName == null )
                return String.Empty;


            var sbDropConstraint = new StringBuilder();
            var sbAlterConstraint = new StringBuilder();
			var sbDdl = new StringBuilder();

            // The script body starts with DROP DATABASE followed by CREATE DATABASE; the blank
            // lines only space the output.
            sbDdl.AppendFormat("\r\nDROP DATABASE {0};" +
                               "\r\n\r\n\r\n\r\n\r\n\r\n" +
                               "CREATE DATABASE {0}", dbName);
			sbDdl.Append( ";\r\n\r\n" );



			// Only the first schema element of the database is turned into tables.
			XElement xSchema = xDb.Element( "schemas" ).Element( "schema" );
			XElement xTables = xSchema.Element( "tables" );


			foreach ( XElement xTable in xTables.Elements() )
			{
				string sTableName = (string)xTable.Attribute( "name" );
				string sTableComment = (string)xTable.Attribute( "COMMENT" );
                if (sTableName != null)
                {

                    // Each DROP TABLE is inserted at the very front, so drops end up in reverse
                    // table order ahead of DROP DATABASE: tables a then b give DROP TABLE b, DROP
                    // TABLE a.
                    sbDdl.Insert( 0, String.Format( "DROP TABLE {0}.{1};\r\n", dbName, sTableName ) );

                    sbDdl.AppendFormat( "CREATE TABLE {0}.{1} (", dbName, sTableName );



                    XElement xColumns = xTable.Element("columns");
                    // bNeedRet records whether an item has been written to this table, so the next
                    // column or inline constraint is preceded by a comma.
                    bool bNeedRet = false;
                    foreach ( XElement xColumn in xColumns.Elements().OrderBy( column => (int)column.Attribute( "position" ) ) )
                    {
                        if ( bNeedRet )
                            sbDdl.Append( "," );

                        // The line break is written even for a column skipped for lacking a name
                        // or type, but the comma only follows a column that was written.
                        sbDdl.Append( "\r\n" );


                        string sColumnName = (string)xColumn.Attribute( "name" );
                        if ( sColumnName != null )
                        {
                            // msql_data_type, when present, is used as the SQL type instead of
                            // data_type.
                            string sColumnType = (string)xColumn.Attribute("msql_data_type");
                            if (sColumnType == null)
                                sColumnType = (string)xColumn.Attribute("data_type");
                            if (sColumnType != null)
                            {
                                string sDefaultValue = (string)xColumn.Attribute("default");



                                bool bNotNull; XAttribute xAttribute;
                                // NOT_NULL falls back to the included file's default exactly as in
                                // CreateXsd.
                                if ((xAttribute = xColumn.Attribute("NOT_NULL")) != null) bNotNull = (bool)xAttribute;
                                else
                                    bNotNull =
                                        xDocumentIn.Root.Elements(XmlTool.XsElement).Where(cols => (string)cols.Attribute("name") == "columns")
                                               .Select(cols2 => cols2.Element(XmlTool.XsComplexType).Element(XmlTool.XsSequence).Element(XmlTool.XsElement).Element(XmlTool.XsComplexType).Elements(
                                                   XmlTool.XsAttribute).
                                                                      Where(att => (string)att.Attribute("name") == "NOT_NULL").Select(att => (bool)att.Attribute("default"))).First().
                                               First();


                                string comment = null;
                                if ((xAttribute = xColumn.Attribute("COMMENT")) != null) comment = (string)xAttribute;



                                string sequence = null;
                                if (sDefaultValue != null)
                                {
                                    // Only word characters are allowed in the sequence name here:
                                    // nexval('seq-a') does not match and gets no AUTO_INCREMENT,
                                    // while CreateXsd accepts any non-space name.
                                    var regExpMySql = new Regex(@"^nexval\(\s*'(\w+)'\s*\)\s*$");
                                    Match nexValMatch = regExpMySql.Match(sDefaultValue);
                                    if (nexValMatch.Success)
                                    {
                                        // Writes back the normalised default and a "sequence"
                                        // attribute holding the sequence's OID; CreateCSharpCode
                                        // uses that attribute to leave the column out of generated
                                        // Insert methods.
                                        xColumn.SetAttributeValue("default", String.Format("nexval('{0}')", nexValMatch.Groups[1].Value));
                                        // When the schema has no sequence of that name, First
                                        // throws and the empty catch leaves sequence null, so the
                                        // column is written without AUTO_INCREMENT and without a
                                        // "sequence" attribute.
                                        try
                                        {
                                            string name = nexValMatch.Groups[1].Value;

                                            xColumn.SetAttributeValue("sequence",
                                                                      xSchema.Element("sequences").Elements("sequence")
                                                                             .Where(seq => (string)seq.Attribute("name") == name)
                                                                             .Select(seq => (string)seq.Attribute("OID")).First());



                                            sequence = name;

                                        }
                                        catch
                                        {
                                        }


                                    }
                                }



                                // bNeedRet is set only once a column with both a name and a type
                                // is written.
                                bNeedRet = true;

                                string sIncomingComment = "  " + sColumnName;
                                // Offsets are absolute columns because ToLen counts from the
                                // leading space: with offsetDataType 20 and offsetSpec 40, "  id"
                                // is padded to 20 characters, INT appended, and the result padded
                                // to 40, so the type starts at column 20 and the options at column
                                // 40.
                                sbDdl.Append(ToLen(ToLen(sIncomingComment, offsetDataType) + sColumnType, offsetSpec));



                                // Options follow in a fixed order, NOT NULL, AUTO_INCREMENT and
                                // COMMENT, separated by three spaces; a column with none ends
                                // right after its padded type.
                                bool bNeedSpace = false;
                                if (bNotNull)
                                {
                                    sbDdl.Append("NOT NULL");
                                    bNeedSpace = true;
                                }
                                if (sequence != null)
                                {
                                    if (bNeedSpace)
                                        sbDdl.Append("   ");

                                    sbDdl.Append("AUTO_INCREMENT");

                                    bNeedSpace = true;
                                }

                                if (comment != null)
                                {
                                    if (bNeedSpace)
                                        sbDdl.Append("   ");

                                    // Single quotes in the comment are backslash-escaped, e.g.
                                    // it's is written as COMMENT 'it\'s'.
                                    sbDdl.AppendFormat("COMMENT '{0}'", comment.Replace("'", "\\'"));
                                }
                            }
                        }
                    }




                    #region Constraint
                    // bIsAdd puts one blank line before the first inline constraint of the table.
                    bool bIsAdd = true;
                    // bNeedSemiColonAlterTable is set only by a FOREIGN constraint and keeps the
                    // closing parenthesis after the switch out of the CREATE TABLE text, since
                    // foreign keys go to separate ALTER statements.
                    bool bNeedSemiColonAlterTable = false;
                    foreach (XElement xConstraint in xTable.Elements("constraints").Elements())
                    {
                        // Reset at the start of every constraint, so the tests on it at the top of
                        // the PRIMARY and UNIQUE branches always pass; only the test after the
                        // switch depends on the FOREIGN branch setting it.
                        bNeedSemiColonAlterTable = false;
                        string sConstraintName = (string)xConstraint.Attribute("name");
                        string sConstraintComment = (string)xConstraint.Attribute("COMMENT");



                        switch (xConstraint.Name.LocalName)
                        {
                            case "PRIMARY":
                                if (!bNeedSemiColonAlterTable)
                                {
                                    if (bNeedRet)
                                        sbDdl.Append(",\r\n");
                                    bNeedRet = true;
                                    if (bIsAdd)
                                    {
                                        sbDdl.Append("\r\n");
                                        bIsAdd = false;
                                    }
                                }
                                bNeedSemiColonAlterTable = false;

                                // An inline key line is CONSTRAINT name padded to
                                // offsetConstraint, then PRIMARY KEY padded to
                                // offsetConstraintKey, then the key columns joined by commas; the
                                // closing parenthesis is added after the switch.
                                sbDdl.Append(ToLen(ToLen("  CONSTRAINT " + sConstraintName, offsetConstraint) + "PRIMARY KEY ", offsetConstraintKey) + "(");


                                bool bNeedCommaIndex = false;
                                foreach (XElement xIndexMySql in xConstraint.Elements("KEYS"))
                                {
                                    string sIndexMysql = (string)xIndexMySql.Attribute("name");
                                    if (bNeedCommaIndex)
                                        sbDdl.Append(',');
                                    bNeedCommaIndex = true;
                                    sbDdl.Append(sIndexMysql);
                                }
                                break;

                            case "UNIQUE":
                                if (!bNeedSemiColonAlterTable)
                                {
                                    if (bNeedRet)
                                        sbDdl.Append(",\r\n");
                                    bNeedRet = true;
                                    if (bIsAdd)
                                    {
                                        sbDdl.Append("\r\n");
                                        bIsAdd = false;
                                    }
                                }
                                bNeedSemiColonAlterTable = false;

                                // UNIQUE constraints use the same layout with the word UNIQUE and
                                // are also written inside CREATE TABLE.
                                sbDdl.Append(ToLen(ToLen("  CONSTRAINT " + sConstraintName, offsetConstraint) + "UNIQUE ", offsetConstraintKey) + "(");


                                bNeedCommaIndex = false;
                                foreach (XElement xIndexMySql in xConstraint.Elements("KEYS"))
                                {
                                    string sIndexMysql = (string)xIndexMySql.Attribute("name");
                                    if (bNeedCommaIndex)
                                        sbDdl.Append(',');
                                    bNeedCommaIndex = true;
                                    sbDdl.Append(sIndexMysql);
                                }

                                break;

                            case "FOREIGN":
                                {
                                    // Foreign keys stay out of CREATE TABLE: a DROP FOREIGN KEY
                                    // goes to the head of the script and an ADD CONSTRAINT to the
                                    // part after all tables, so every referenced table already
                                    // exists when a key is added.
                                    bNeedSemiColonAlterTable = true;


                                    long sRefOid = (long)xConstraint.Attribute("REFERENCES");
                                    // The target key is found by OID among PRIMARY and UNIQUE
                                    // constraints of tables in the same schema; First throws
                                    // InvalidOperationException when none matches.
                                    XElement xIndexRef = xTable.Parent.Elements( "table" ).Elements( "constraints" ).Elements().Where(
                                        constraint => ( constraint.Name.LocalName == "PRIMARY" || constraint.Name.LocalName == "UNIQUE" )
                                                      && (long)constraint.Attribute( "OID" ) == sRefOid
                                        ).First();





                                    // DROP FOREIGN KEY statements collect in their own builder,
                                    // which is placed at the very start of the finished script.
                                    sbDropConstraint.AppendFormat( "\r\nALTER TABLE {0}.{1} DROP FOREIGN KEY {2};", dbName, sTableName, sConstraintName );


                                    // Each foreign key becomes ALTER TABLE db.table ADD CONSTRAINT
                                    // name, then FOREIGN KEY (own columns) REFERENCES db.target
                                    // (target columns).
                                    sbAlterConstraint.AppendFormat("\r\nALTER TABLE {0}.{1} ADD CONSTRAINT {2}\r\n", dbName, sTableName, sConstraintName);
                                    sbAlterConstraint.Append(" FOREIGN KEY (");




                                    bNeedCommaIndex = false;
                                    foreach ( XElement xIndexMySql in xConstraint.Elements( "KEYS" ) )
                                    {
                                        string sIndexMysql = (string)xIndexMySql.Attribute( "name" );
                                        if ( bNeedCommaIndex )
                                            sbAlterConstraint.Append( ',' );
                                        bNeedCommaIndex = true;
                                        sbAlterConstraint.Append( sIndexMysql );
                                    }
                                    sbAlterConstraint.Append(") REFERENCES ");





                                    // Two parents up from the target constraint is its table
                                    // element, so this holds the referenced table's name.
                                    string sSchemaTargetName = (string)xIndexRef.Parent.Parent.Attribute( "name" );
                                    sbAlterConstraint.AppendFormat("{0}.{1} (", dbName, sSchemaTargetName);




                                    bNeedCommaIndex = false;
                                    // Referenced columns are listed from the target key's KEYS, in
                                    // that key's own order.
                                    foreach (XElement xIndexMySql in xIndexRef.Elements("KEYS"))
                                    {
                                        string sIndexMysql = (string)xIndexMySql.Attribute("name");
                                        if (bNeedCommaIndex)
                                            sbAlterConstraint.Append(',');
                                        bNeedCommaIndex = true;
                                        sbAlterConstraint.Append(sIndexMysql);
                                    }

                                }

                                // Closes the referenced column list; only the FOREIGN branch
                                // reaches this line.
                                sbAlterConstraint.AppendLine(");");

                                break;
                        }

                        // PRIMARY and UNIQUE column lists are closed here inside the CREATE TABLE
                        // text.
                        if (!bNeedSemiColonAlterTable)
                            sbDdl.Append(")");

                        // Added to the CREATE TABLE text for every constraint kind, so a foreign
                        // key's comment is placed after the previous item of the table body rather
                        // than in its ALTER statement.
                        if (sConstraintComment != null)
                        {
                            // A constraint comment is written as an SQL block comment.
                            sbDdl.AppendFormat(" /* COMMENT '{0}' */", sConstraintComment.Replace("'", "\\'"));
                        }
                    }
                    #endregion Constraint



                    // Closes the CREATE TABLE body after the last column or constraint.
                    sbDdl.Append("\r\n)"); // ligne alone to write in the schema

                    // The table comment becomes a COMMENT table option, with quotes escaped as for
                    // column comments.
                    if (sTableComment != null)
                        sbDdl.AppendFormat(" COMMENT '{0}'", sTableComment.Replace("'", "\\'"));

                    sbDdl.Append(";\r\n\r\n");
                }
			}



			// The final layout is built by inserting at the front: spacing, all DROP FOREIGN KEY
			// statements, spacing, the reversed DROP TABLE lines, DROP and CREATE DATABASE, the
			// CREATE TABLE statements, then below the ADD CONSTRAINT statements and the data.
			sbDdl.Insert( 0, "\r\n\r\n" +
							 "\r\n\r\n" +
							 "\r\n\r\n" );
			sbDdl.Insert( 0, sbDropConstraint.ToString() );
			sbDdl.Insert( 0, "\r\n\r\n" +
							 "\r\n\r\n" );
			sbDdl.Append( "\r\n\r\n" +
						   "\r\n\r\n" );
			sbDdl.Append( sbAlterConstraint.ToString() );
			sbDdl.Append( "\r\n\r\n" +
						  "\r\n\r\n" + "\r\n" );



			// data
            XElement xdata = xDocument.Root.Element("data");
            // Rows are read from data/<database>/<schema>/<table>/tuple for the same first schema;
            // a missing data element skips the whole data part.
            if (xdata != null)
            {
                // The data database element is looked up by the repository database's name and the
                // schema element by the first schema's name.
                XElement xdataDatabase = xdata.Element((string)xDb.Attribute("name"));
                if (xdataDatabase != null)
                {

                    XElement xdataSchema = xdataDatabase.Element((string)xSchema.Attribute("name"));

                    if (xdataSchema != null)
                    {
                        IEnumerable<XElement> xTablesSame = xSchema.Element("tables").Elements();

                        // Tables are visited in repository order; since the INSERTs come after the
                        // ADD CONSTRAINT statements, rows of a referenced table are inserted
                        // before those of later tables only if it comes earlier in that order.
                        foreach (XElement xTableSame in xTablesSame)
                        {
                            XElement xdataTable = xdataSchema.Element((string)xTableSame.Attribute("name"));
                            // A table with no data element or no tuple rows contributes only a
                            // blank line.
                            if (xdataTable == null || !xdataTable.Elements("tuple").Any())
                            {
                                sbDdl.Append("\r\n");
                                continue;
                            }



                            string sTableName = (string)xTableSame.Attribute("name");

                            bool bFirst = true;



                            // Rows go into multi-row INSERT statements listing values by position
                            // without column names, so every column gets a value in each row.
                            string sInsert = String.Format("INSERT INTO {0}.{1} VALUES \r\n", dbName, sTableName);
                            var sbInsert = new StringBuilder();
                            sbInsert.Append(sInsert);
                            // nbByte counts rows. A new INSERT starts before the next row once the
                            // statement exceeds 0x200000 (2,097,152) characters or already holds
                            // 0x4001 (16,385) rows.
                            int nbByte = 0;
                            foreach (XElement xTupleSame in xdataTable.Elements("tuple"))
                            {
                                // bFirst keeps the separator off the first row; each later row is
                                // preceded by a comma or, past the limits, by a new statement.
                                if (bFirst)
                                    bFirst = false;
                                else
                                    if (sbInsert.Length > 0x200000 || nbByte >= 0x4001)
                                    {
                                        // The finished statement is closed with a semicolon and
                                        // moved into the script, and the builder restarts with the
                                        // INSERT header.
                                        nbByte = 0;
                                        sbInsert.Append(";\r\n");
                                        sbDdl.Append(sbInsert);
                                        sbInsert.Clear();
                                        sbInsert.Append(sInsert);
                                    }
                                    else
                                        sbInsert.Append(",\r\n");


                                nbByte++;

                                // Each row is written as ( v1, v2, ... ) with values separated by
                                // a comma and a space.
                                sbInsert.Append("        ( ");


                                bool bAsComa = false;
                                // Values follow column position order so they line up with the
                                // columns of CREATE TABLE.
                                foreach (XElement xColumn in xTableSame.Element("columns").Elements().OrderBy(column => (int)column.Attribute("position")))
                                {
                                    XAttribute xValue = xTupleSame.Attribute((string)xColumn.Attribute("name"));
                                    if (xValue == null)
                                    {
                                        // A missing attribute becomes NULL in its column's slot,
                                        // which keeps later values aligned.
                                        if (bAsComa)
                                            sbInsert.Append(", ");
                                        bAsComa = true;

                                        sbInsert.Append("NULL"); // or list of column for insert without message, but not compatible with postgre Pl/Sql
                                        continue;
                                    }


                                    {
                                        if (bAsComa)
                                            sbInsert.Append(", ");
                                        bAsComa = true;


                                        // Values are quoted unless msql_data_type names a numeric
                                        // or bit type; a column without msql_data_type is always
                                        // quoted, whatever its data_type.
                                        bool bNeedStringProtection = true;
                                        XAttribute attType = xColumn.Attribute("msql_data_type");
                                        if (attType != null)
                                        {
                                            // Compares the first three letters in upper case, so
                                            // msql_data_type needs at least three characters. TIN
                                            // and MED only count for exactly TINYINT and
                                            // MEDIUMINT, so TINYTEXT stays quoted, while SMALLINT,
                                            // INT, INTEGER, BIGINT, FLOAT, DOUBLE, REAL, DECIMAL,
                                            // NUMERIC and BIT are written bare.
                                            switch (((string)attType).Substring(0, 3).ToUpperInvariant())
                                            {
                                                case "TIN":
                                                    if (((string)attType).ToUpperInvariant() == "TINYINT")
                                                        bNeedStringProtection = false;
                                                    break;
                                                case "MED":
                                                    if (((string)attType).ToUpperInvariant() == "MEDIUMINT")
                                                        bNeedStringProtection = false;
                                                    break;
                                                case "SMA":
                                                case "INT":
                                                case "BIG":
                                                case "FLO":
                                                case "DOU":
                                                case "REA":
                                                case "DEC":
                                                case "NUM":
                                                case "BIT":
                                                    bNeedStringProtection = false;
                                                    break;
                                            }
                                        }

                                        string value = (string)xValue;
                                        if (bNeedStringProtection)
                                        {
                                            // A supplied EscapeString delegate replaces the
                                            // built-in escaping, which doubles backslashes first
                                            // and then backslash-escapes quotes, so O'a\b becomes
                                            // 'O\'a\\b'; escaping quotes first would double the
                                            // backslashes it had just added.
                                            if (escapeString != null)
                                                value = escapeString(value);
                                            else
                                                value = value.Replace("\\", "\\\\").Replace("'", "\\'");

                                            sbInsert.Append('\'');
                                        }
                                        // Unquoted values are written exactly as stored; nothing
                                        // here checks that they are numbers.
                                        sbInsert.Append(value);
                                        if (bNeedStringProtection)
                                            sbInsert.Append('\'');
                                    }
                                }
                                sbInsert.Append(" )");
                            }

                            // The last statement, possibly the only one, is moved into the script
                            // and closed after the loop.
                            sbDdl.Append(sbInsert);
                            sbDdl.Append(";\r\n");
                            sbDdl.Append("\r\n");
                        }
					}
				}

				sbDdl.Append( "\r\n\r\n" +
							    "\r\n\r\n" );
			}


			return sbDdl.ToString();
		}

		/// <summary>
		/// Generates the source of a C# class in namespace UpdateManagerCtrl that opens or creates
		/// the database file through LocationCtrl and DbManager and offers Insert, Select and
		/// Update methods for each table of the first schema. The text is written into four
		/// builders, for fields, the constructor, the CreateDb method and the accessor methods,
		/// which are filled side by side per table and joined at the end. Each builder begins with
		/// the closing lines of the section before it.
		/// </summary>
		public static string CreateCSharpCode( XDocument xDocument, Uri uriDocument, string className, string directory, string fileName, string nameSpace, string localName )
		{
			if ( xDocument == null )
				throw new ArgumentNullException();

			// The schema location and include count are checked as in the other generators, but
			// the included file is never read here.
			UriInfo uri = new UriInfo( uriDocument );

			XAttribute xsiNoNamespaceSchemaLocation = xDocument.Root.Attribute( XmlTool.XsiNoNamespaceSchemaLocation );
			if ( xsiNoNamespaceSchemaLocation == null )
				xsiNoNamespaceSchemaLocation = new XAttribute( XmlTool.XsiNoNamespaceSchemaLocation, "" );

			var wordReg = new Regex( @"([^ \t\r\n]+)" );
			MatchCollection wordMatchs = wordReg.Matches( (string)xsiNoNamespaceSchemaLocation );

			if ( wordMatchs.Count > 1 )
				throw new Exception( "Root contain more than one 'xsi:noNamespaceSchemaLocation' specification. Don't know which is the good one." );
			if ( wordMatchs.Count == 0 )
				throw new Exception( "Root 'xsi:noNamespaceSchemaLocation' missing." );

			if ( wordMatchs.Count == 1 )
				xsiNoNamespaceSchemaLocation.SetValue( wordMatchs[0].Value );

			Uri uriXsd = new Uri( (string)xsiNoNamespaceSchemaLocation, UriKind.RelativeOrAbsolute );
			if ( !uriXsd.IsAbsoluteUri )
				uriXsd = new Uri( uri.Uri, uriXsd );

			UriInfo uriInXsd = new UriInfo( uriXsd );
			if ( !uriInXsd.Exists )
				throw new Exception( String.Format( "File '{0}' missing.", uriInXsd.Uri.AbsoluteUri ) );

			Stream streamInXsd = uriInXsd.OpenRead();
			XDocument inXsdDocument = XDocument.Load( streamInXsd );
			streamInXsd.Close();

			int nbSchemaInclude = inXsdDocument.Root.Elements( XmlTool.XsInclude ).Count();
			if ( nbSchemaInclude > 1 )
				throw new Exception( String.Format( "Schema '{0}' contain more than one '<xs:include ..>'. Don't know which is the good one.", (string)xsiNoNamespaceSchemaLocation ) );
			if ( nbSchemaInclude == 0 )
				throw new Exception( String.Format( "Schema '{0}' element '<xs:include ..>' missing.", (string)xsiNoNamespaceSchemaLocation ) );


			// First section: usings, the class header, the four constants and the fields; table
			// fields and column properties are appended to it per table further down.
			var sbField = new StringBuilder();
			sbField.AppendLine( "using System;" );
			sbField.AppendLine( "using System.IO;" );
			sbField.AppendLine( "using System.Xml.Linq;" );
			sbField.AppendLine( "using DbEmbedded;" );
			sbField.AppendLine( "using SharedLibrary.Tool;" );
			sbField.AppendLine();
			sbField.AppendLine( "namespace UpdateManagerCtrl" );
			sbField.AppendLine( "{" );
			sbField.AppendLine();
			sbField.AppendLine( "\tpublic class " + className );
			sbField.AppendLine( "\t{" );
			sbField.AppendLine();
			sbField.AppendLine( "\t\t#region Property / Field" );
			sbField.AppendLine();
			sbField.AppendLine( "\t\tprivate const string Directory = @\"" + directory + "\";" );
			sbField.AppendLine( "\t\tprivate const string FileName = @\"" + fileName + "\";" );
			sbField.AppendLine( "\t\tprivate const string NameSpace = @\"" + nameSpace + "\";" );
			sbField.AppendLine( "\t\tprivate const string LocalName = @\"" + localName + "\";" );
			sbField.AppendLine();
			sbField.AppendLine( "\t\tprivate readonly LocationCtrl _locationCtrl;" );
			sbField.AppendLine();
			sbField.AppendLine( "\t\tprivate DbManager _dbManager;" );

			// Second section: the constructor, left open inside its else branch, so the per-table
			// lines that fetch existing tables and columns run only when the file already exists;
			// the third section begins by closing it.
			var sbConstructor = new StringBuilder();
			sbConstructor.AppendLine();
			sbConstructor.AppendLine( "\t\t#endregion" );
			sbConstructor.AppendLine();
			sbConstructor.AppendLine( "\t\t#region Constructors" );
			sbConstructor.AppendLine();
			// The generated constructor looks up the file location by NameSpace and LocalName,
			// registers Directory and FileName as a relative URI when no location exists, and then
			// either creates the database or opens the existing file.
			sbConstructor.AppendLine( "\t\tpublic " + className + "( LocationCtrl.Location baseLocation, LocationCtrl locationCtrl )" );
			sbConstructor.AppendLine( "\t\t{" );
			sbConstructor.AppendLine( "\t\t\tif ( locationCtrl == null )" );
			sbConstructor.AppendLine( "\t\t\t\tthrow new ArgumentNullException();" );
			sbConstructor.AppendLine( "\t\t\t_locationCtrl = locationCtrl;" );
			sbConstructor.AppendLine();
			sbConstructor.AppendLine( "\t\t\tXElement xFileLocation = _locationCtrl.SelectLocationFromNamespaceLocalname( NameSpace, LocalName );" );
			sbConstructor.AppendLine( "\t\t\tif ( xFileLocation == null )" );
			sbConstructor.AppendLine( "\t\t\t{" );
			sbConstructor.AppendLine( "\t\t\t\tUri uri = new Uri( String.Format( \"{0}{1}{2}\", Directory, Path.DirectorySeparatorChar, FileName ), UriKind.Relative );" );
			sbConstructor.AppendLine( "\t\t\t\txFileLocation = _locationCtrl.InsertLocation( NameSpace, LocalName, baseLocation, uri );" );
			sbConstructor.AppendLine( "\t\t\t}" );
			sbConstructor.AppendLine();
			sbConstructor.AppendLine( "\t\t\tUriInfo uiDbXml = new UriInfo( _locationCtrl.GetAbsoluteUri( xFileLocation ) );" );
			sbConstructor.AppendLine();
			sbConstructor.AppendLine( "\t\t\t// Read XML" );
			sbConstructor.AppendLine( "\t\t\tif ( !uiDbXml.Exists )" );
			sbConstructor.AppendLine( "\t\t\t{" );
			sbConstructor.AppendLine( "\t\t\t\tCreateDb( uiDbXml );" );
			sbConstructor.AppendLine( "\t\t\t}" );
			sbConstructor.AppendLine( "\t\t\telse" );
			sbConstructor.AppendLine( "\t\t\t{" );
			sbConstructor.AppendLine( "\t\t\t\t_dbManager = new DbManager( uiDbXml );" );

			// Third section: CreateDb, which builds the structure from scratch in the order role,
			// tablespace, database, schema, sequences, data types, tables with columns and keys,
			// and finally foreign keys.
			var sbCreateDb = new StringBuilder();
			sbCreateDb.AppendLine( "\t\t\t}" );
			sbCreateDb.AppendLine();
			sbCreateDb.AppendLine( "\t\t}" );
			sbCreateDb.AppendLine();
			sbCreateDb.AppendLine( "\t\tprivate void CreateDb( UriInfo uiDbXml )" );
			sbCreateDb.AppendLine( "\t\t{" );
			// The generated CreateDb creates the file's parent directory, a DbManager for it, a
			// role "root" and a tablespace "self", the same names CreateXsd puts into the
			// repository.
			sbCreateDb.AppendLine( "\t\t\tUriInfo directory = uiDbXml.Parent;" );
			sbCreateDb.AppendLine( "\t\t\tdirectory.Create();" );
			sbCreateDb.AppendLine();
			sbCreateDb.AppendLine( "\t\t\t_dbManager = new DbManager( uiDbXml );" );
			sbCreateDb.AppendLine( "\t\t\tDbRole owner = _dbManager.Repository.AddRole( \"root\", true, true, true, true, true, true, true, null, true, -1, null, null, null );" );
			sbCreateDb.AppendLine( "\t\t\tDbTablespace tablespace = _dbManager.Repository.AddTablespace( \"self\", owner, null, null );" );

			// Fourth section: closes CreateDb and the constructors region, then collects one
			// accessor region per table.
			var sbMethods = new StringBuilder();
			sbMethods.AppendLine( "\t\t}" );
			sbMethods.AppendLine();
			sbMethods.AppendLine( "\t\t#endregion" );
			sbMethods.AppendLine();
			sbMethods.AppendLine( "\t\t#region Insert / Select / Update / Delete / GetFrom(tuple)" );
			sbMethods.AppendLine();


			// A missing level of repository, databases, database or name returns an empty string
			// and discards what the builders already hold.
			XElement xDataBase = xDocument.Root.Element( "repository" );
			if ( xDataBase == null )
				return String.Empty;

			XElement xDatabases = xDataBase.Element( "databases" );
			if ( xDatabases == null )
				return String.Empty;

			XElement xDb = xDatabases.Element( "database" );
			if ( xDb == null )
				return String.Empty;

			string dbName = (string)xDb.Attribute( "name" );
			if ( dbName == null )
				return String.Empty;

			// The AddDatabase line is appended only now because the database name is known only
			// after these checks.
			sbCreateDb.AppendLine( "\t\t\tDbDatabase database = _dbManager.Repository.AddDatabase( \"" + dbName + "\", owner, tablespace, -1, null, null );" );


			// Only the first schema of the first database is generated.
			XElement xSchema = xDb.Element( "schemas" ).Element( "schema" );
			string schemaName = (string)xSchema.Attribute( "name" );
			string schemaComment = (string)xSchema.Attribute( "COMMENT" );
			// Comments are emitted as C# string literals in double quotes, or as the literal null
			// when absent.
			if ( schemaComment == null )
				schemaComment = "null";
			else
				schemaComment = String.Format( "\"{0}\"", schemaComment );

			sbCreateDb.AppendLine( "\t\t\tDbSchema schema = database.AddSchema( \"" + schemaName + "\", owner, " + schemaComment + " );" );


			// Name-to-variable maps let later generated lines refer to earlier generated
			// variables: sequences by name, columns by table.column, keys by constraint name and
			// tables by name.
			var dicSequences = new Dictionary<string, string>();
			var dicColumns = new Dictionary<string, string>();
			var dicConstraints = new Dictionary<string, string>();
			var dicTables = new Dictionary<string, string>();

			// Each sequence becomes a local variable in CreateDb; dicSequences maps the sequence
			// name to it so column defaults can pass the variable.
			foreach ( XElement xSequence in xSchema.Element( "sequences" ).Elements() )
			{
				string sequenceName = (string)xSequence.Attribute( "name" );
				// The variable name drops the text up to the first underscore and from the last
				// underscore on, removes other underscores and lowercases the rest:
				// seq_order_line_id gives sequenceOrderline. The name needs at least two
				// underscores, otherwise a Substring call throws.
				string variableName = sequenceName.Substring( sequenceName.IndexOf( '_' ) + 1 );
				variableName = variableName.Substring( 0, variableName.LastIndexOf( '_' ) );
				variableName = "sequence" + Char.ToUpperInvariant( variableName[0] ).ToString() + variableName.Substring( 1 ).Replace( "_", "" ).ToLowerInvariant();
				dicSequences.Add( sequenceName, variableName );

				// Absent attributes get defaults in the generated call: START, MINVALUE and
				// INCREMENT 1, MAXVALUE Int64.MaxValue, and CYCLE false when missing or "0", true
				// otherwise.
				string start = (string)xSequence.Attribute( "START" );
				if ( start == null )
					start = "1";

				string minValue = (string)xSequence.Attribute( "MINVALUE" );
				if ( minValue == null )
					minValue = "1";

				string maxValue = (string)xSequence.Attribute( "MAXVALUE" );
				if ( maxValue == null )
					maxValue = "Int64.MaxValue";

				string increment = (string)xSequence.Attribute( "INCREMENT" );
				if ( increment == null )
					increment = "1";

				string cycle = (string)xSequence.Attribute( "CYCLE" );
				if ( cycle == null || cycle == "0" )
					cycle = "false";
				else
					cycle = "true";

				string comment = (string)xSequence.Attribute( "COMMENT" );
				if ( comment == null )
					comment = "null";
				else
					comment = String.Format( "\"{0}\"", comment );

				// The values are pasted into the call as raw source text, so they must already be
				// valid C# expressions.
				sbCreateDb.AppendLine( "\t\t\tDbSequence " + variableName + " = schema.AddSequence( \"" + sequenceName + "\", owner, 1, " + start + ", " + minValue + ", " + maxValue + ", " + increment + ", " + cycle + ", " + comment + " );" );
			}


			// The first data type declares the xSimpleType variable and later ones reuse it, so
			// the generated method contains a single declaration.
			string declaration = "XElement ";
			foreach ( XElement xSimpleType in xDataBase.Element( "datatypes" ).Elements() )
			{
				// Each repository data type is embedded as its compact XML in a verbatim string
				// with double quotes doubled; the generated code parses it, removes its last
				// attribute and registers it with AddXmlDataType.
				string simpleType = xSimpleType.ToString( SaveOptions.DisableFormatting );
				sbCreateDb.AppendLine( "\t\t\t" + declaration + "xSimpleType = XElement.Parse( @\"" + simpleType.Replace( "\"", "\"\"" ) + "\" );" );
				declaration = String.Empty;
				sbCreateDb.AppendLine( "\t\t\txSimpleType.LastAttribute.Remove();" );
				sbCreateDb.AppendLine( "\t\t\t_dbManager.Repository.AddXmlDataType( xSimpleType );" );
			}


			foreach ( XElement xTable in xSchema.Element( "tables" ).Elements() )
			{
				string tableName = (string)xTable.Attribute( "name" );
				// Table field names take the first letter in upper case, drop underscores and
				// lowercase the rest, prefixed with _dbTable: order_line gives _dbTableOrderline.
				// The underscore loop only changes anything when the table name starts with an
				// underscore.
				string fieldName = Char.ToUpperInvariant( tableName[0] ).ToString() + tableName.Substring( 1 ).Replace( "_", "" ).ToLowerInvariant();
				int index = fieldName.IndexOf( '_' );
				while ( index >= 0 )
				{
					fieldName = fieldName.Substring( 0, index ) + Char.ToUpperInvariant( fieldName[index + 1] ).ToString() + fieldName.Substring( index + 2 );
					index = fieldName.IndexOf( '_' );
				}
				fieldName = "_dbTable" + fieldName;
				dicTables.Add( tableName, fieldName );

				sbField.AppendLine( "\t\tprivate DbTable " + fieldName + ";" );
				// This line lands in the constructor's else branch: an existing file gets each
				// table looked up by database, schema and table name.
				sbConstructor.AppendLine( "\t\t\t\t" + fieldName + " = _dbManager.Repository.Database( \"" + dbName + "\" ).Schema( \"" + schemaName + "\" ).Table( \"" + tableName + "\" );" );

				string comment = (string)xTable.Attribute( "COMMENT" );
				if ( comment == null )
					comment = "null";
				else
					comment = String.Format( "\"{0}\"", comment );

				sbCreateDb.AppendLine();
				// In CreateDb the same field is assigned from AddTable, so both paths leave the
				// field set.
				sbCreateDb.AppendLine( "\t\t\t" + fieldName + " = schema.AddTable( \"" + tableName + "\", owner, null, " + comment + " );" );

				// Columns are taken in position order; each gets a public DbColumn property,
				// assigned in both the constructor and CreateDb.
				foreach ( XElement xColumn in xTable.Elements( "columns" ).Elements( "column" ).OrderBy( col => (int)col.Attribute( "position" ) ) )
				{
					string columnName = (string)xColumn.Attribute( "name" );
					// Property names are Tab, the table part of the field name after the eight
					// characters of _dbTable, Col, then the column name with its first letter
					// raised and each underscore removed with the next letter raised:
					// order_line.unit_price gives TabOrderlineColUnitPrice.
					string propertyName = "Tab" + fieldName.Substring( 8 ) + "Col" + Char.ToUpperInvariant( columnName[0] ).ToString() + columnName.Substring( 1 );
					index = propertyName.IndexOf( '_' );
					while ( index >= 0 )
					{
						propertyName = propertyName.Substring( 0, index ) + Char.ToUpperInvariant( propertyName[index + 1] ).ToString() + propertyName.Substring( index + 2 );
						index = propertyName.IndexOf( '_' );
					}
					// dicColumns is keyed by table.column, e.g. order_line.unit_price; a duplicate
					// key makes Add throw.
					dicColumns.Add( tableName + "." + columnName, propertyName );

					sbField.AppendLine( "\t\tpublic DbColumn " + propertyName + " { get; private set; }" );
					sbConstructor.AppendLine( "\t\t\t\t" + propertyName + " = " + fieldName + ".Column( \"" + columnName + "\" );" );

					// The stored default picks the DefaultExpressionTypeOption: none gives Null, a
					// quoted value Text, nexval('name') NexVal with the sequence variable, a
					// leading digit or dot Numerique; anything else throws.
					string defaultExpression = (string)xColumn.Attribute( "default" );
					string sequenceVariable = "null";
					string defaultValue = "null";
					if ( defaultExpression == null )
						defaultExpression = "DbColumn.DefaultExpressionTypeOption.Null";
					else if ( defaultExpression[0] == '"' || defaultExpression[0] == '\'' )
					{
						// A single-quoted default is re-wrapped in C# double quotes without
						// unescaping, so 'abc' becomes "abc"; a default already in double quotes
						// is kept as is.
						defaultValue = defaultExpression[0] == '\'' ? "\"" + defaultExpression.Substring( 1, defaultExpression.Length - 2 ) + "\"" : defaultExpression;
						defaultExpression = "DbColumn.DefaultExpressionTypeOption.Text";
					}
					else if ( defaultExpression.StartsWith( "nexval" ) )
					{
						// Takes the text between the first and last single quote, e.g.
						// nexval('seq_a_id') gives seq_a_id, which must be a sequence of this
						// schema or the dictionary lookup throws.
						defaultExpression = defaultExpression.Substring( defaultExpression.IndexOf( '\'' ) + 1 );
						defaultExpression = defaultExpression.Substring( 0, defaultExpression.LastIndexOf( '\'' ) );
						sequenceVariable = dicSequences[defaultExpression];
						defaultExpression = "DbColumn.DefaultExpressionTypeOption.NexVal";
					}
					else if ( Char.IsDigit( defaultExpression[0] ) || defaultExpression[0] == '.' )
					{
						// A numeric default is emitted unchanged as a C# literal.
						defaultValue = defaultExpression;
						defaultExpression = "DbColumn.DefaultExpressionTypeOption.Numerique";
					}
					else
						throw new Exception();

					// NOT_NULL counts as false only when missing or "0"; any other text gives
					// true.
					string notNull = (string)xColumn.Attribute( "NOT_NULL" );
					if ( notNull == null || notNull == "0" )
						notNull = "false";
					else
						notNull = "true";

					comment = (string)xColumn.Attribute( "COMMENT" );
					if ( comment == null )
						comment = "null";
					else
						comment = String.Format( "\"{0}\"", comment );

					sbCreateDb.AppendLine( "\t\t\t" + propertyName + " = " + fieldName + ".AddColumn( byte.MaxValue, \"" + columnName + "\", _dbManager.Repository.DataTypeSet.DataType( \"" + (string)xColumn.Attribute( "data_type" ) + "\" ), " + defaultExpression + ", " + defaultValue + ", " + sequenceVariable + ", " + notNull + ", " + comment + " );" );
				}

				// Foreign keys are skipped in this pass and emitted after all tables, because they
				// pass the variable of the referenced key, which may belong to a later table.
				foreach ( XElement xConstraint in xTable.Elements( "constraints" ).Elements() )
				{
					if ( xConstraint.Name.LocalName == "FOREIGN" )
						continue;

					string constraintName = (string)xConstraint.Attribute( "name" );
					// Constraint variable names drop the text up to the first underscore and
					// camel-case the rest: pk_order_line gives primaryKeyOrderLine, uq_user_mail
					// gives uniqueKeyUserMail.
					string variableName = constraintName.Substring( constraintName.IndexOf( '_' ) + 1 );
					variableName = Char.ToUpperInvariant( variableName[0] ).ToString() + variableName.Substring( 1 );
					index = variableName.IndexOf( '_' );
					while ( index >= 0 )
					{
						variableName = variableName.Substring( 0, index ) + Char.ToUpperInvariant( variableName[index + 1] ).ToString() + variableName.Substring( index + 2 );
						index = variableName.IndexOf( '_' );
					}

					comment = (string)xConstraint.Attribute( "COMMENT" );
					if ( comment == null )
						comment = "null";
					else
						comment = String.Format( "\"{0}\"", comment );

					switch ( xConstraint.Name.LocalName )
					{
						case "PRIMARY":
							variableName = "primaryKey" + variableName;
							// dicConstraints maps each key's name to its variable for the
							// foreign-key pass; the same constraint name in two tables makes Add
							// throw.
							dicConstraints.Add( constraintName, variableName );
							sbCreateDb.Append( "\t\t\tDbConstraint " + variableName + " = " + fieldName + ".AddConstraintPrimary( \"" + constraintName + "\", null, " + comment );
							// Key columns are passed as their DbColumn properties looked up by
							// table.column; a KEYS name that is not a column of the table throws
							// KeyNotFoundException.
							foreach ( XElement xKey in xConstraint.Elements( "KEYS" ) )
								sbCreateDb.Append( ", " + dicColumns[tableName + "." + (string)xKey.Attribute( "name" )] );
							sbCreateDb.AppendLine( " );" );
							break;

						case "UNIQUE":
							variableName = "uniqueKey" + variableName;
							dicConstraints.Add( constraintName, variableName );
							sbCreateDb.Append( "\t\t\tDbConstraint " + variableName + " = " + fieldName + ".AddConstraintUnique( \"" + constraintName + "\", null, " + comment );
							foreach ( XElement xKey in xConstraint.Elements( "KEYS" ) )
								sbCreateDb.Append( ", " + dicColumns[tableName + "." + (string)xKey.Attribute( "name" )] );
							sbCreateDb.AppendLine( " );" );
							break;
					}
				}
			}

			sbCreateDb.AppendLine();


			// Second pass over the tables: first the foreign keys of each table, then its accessor
			// methods.
			foreach ( XElement xTable in xSchema.Element( "tables" ).Elements() )
			{
				string tableName = (string)xTable.Attribute( "name" );
				string fieldName = dicTables[tableName];
				// The entity name is the field name without _dbTable, e.g. Orderline, and is used
				// in every generated method name.
				string entityName = fieldName.Substring( 8 );

				foreach ( XElement xForeign in xTable.Elements( "constraints" ).Elements( "FOREIGN" ) )
				{
					string constraintName = (string)xForeign.Attribute( "name" );
					// Foreign-key variable names follow the same rule as keys with the prefix
					// foreign, e.g. fk_line_order gives foreignLineOrder.
					string variableName = constraintName.Substring( constraintName.IndexOf( '_' ) + 1 );
					variableName = "foreign" + Char.ToUpperInvariant( variableName[0] ).ToString() + variableName.Substring( 1 );
					int index = variableName.IndexOf( '_' );
					while ( index >= 0 )
					{
						variableName = variableName.Substring( 0, index ) + Char.ToUpperInvariant( variableName[index + 1] ).ToString() + variableName.Substring( index + 2 );
						index = variableName.IndexOf( '_' );
					}

					string references = (string)xForeign.Attribute( "REFERENCES" );
					// REFERENCES is compared as text with every constraint OID in the schema; the
					// first match's name is turned into its variable through dicConstraints, so
					// the target must be a PRIMARY or UNIQUE constraint or the lookup throws.
					string referenceName = xSchema.Element( "tables" ).Elements( "table" ).Elements( "constraints" ).Elements()
					                              .Where( x => (string)x.Attribute( "OID" ) == references )
					                              .Select( x => (string)x.Attribute( "name" ) ).First();
					referenceName = dicConstraints[referenceName];

					string comment = (string)xForeign.Attribute( "COMMENT" );
					if ( comment == null )
						comment = "null";
					else
						comment = String.Format( "\"{0}\"", comment );

					// Every generated foreign key passes MatchOption.Full followed by two null
					// arguments, then the local key columns.
					sbCreateDb.Append( "\t\t\tDbConstraint " + variableName + " = " + fieldName + ".AddConstraintForeign( \"" + constraintName + "\", " + comment + ", " + referenceName + ", DbConstraint.MatchOption.Full, null, null" );
					foreach ( XElement xKey in xForeign.Elements( "KEYS" ) )
						sbCreateDb.Append( ", " + dicColumns[tableName + "." + (string)xKey.Attribute( "name" )] );
					sbCreateDb.AppendLine( " );" );
				}


				sbMethods.AppendLine( "\t\t#region " + entityName );
				sbMethods.AppendLine();
				// Insert<Entity> takes one parameter per column without a "sequence" attribute,
				// typed XElement when the column carries FOREIGN_KEY and string otherwise.
				// CreateXsd removes both attributes and CreateMySqlScript writes "sequence" back,
				// so the signatures depend on which of them last ran on the document.
				sbMethods.Append( "\t\tpublic XElement Insert" + entityName + "(" );

				bool bFirst = true;
				var columnNames = new List<string>();
				var parameterNames = new List<string>();
				var propertyNames = new List<string>();
				var isSequences = new List<bool>();
				foreach ( XElement xColumn in xTable.Elements( "columns" ).Elements( "column" ).OrderBy( col => (int)col.Attribute( "position" ) ) )
				{
					string columnName = (string)xColumn.Attribute( "name" );
					columnNames.Add( columnName );
					propertyNames.Add( dicColumns[tableName + "." + columnName] );

					// Parameter names are fully lowercased, with each underscore removed and the
					// next letter raised: UNIT_PRICE gives unitPrice.
					string parameterName = Char.ToLowerInvariant( columnName[0] ).ToString() + columnName.Substring( 1 ).ToLowerInvariant();
					int index = parameterName.IndexOf( '_' );
					while ( index >= 0 )
					{
						parameterName = parameterName.Substring( 0, index ) + Char.ToUpperInvariant( parameterName[index + 1] ).ToString() + parameterName.Substring( index + 2 );
						index = parameterName.IndexOf( '_' );
					}
					parameterNames.Add( parameterName );

					// The flags keep the signature and the call in step, since both skip the same
					// sequence columns.
					if ( xColumn.Attribute( "sequence" ) != null )
						isSequences.Add( true );
					else
					{
						isSequences.Add( false );
						if ( bFirst )
						{
							sbMethods.Append( " " );
							bFirst = false;
						}
						else
							sbMethods.Append( ", " );

						if ( xColumn.Attribute( "FOREIGN_KEY" ) != null )
							sbMethods.Append( "XElement " + parameterName );
						else
							sbMethods.Append( "string " + parameterName );
					}
				}
				sbMethods.AppendLine( " )" );
				sbMethods.AppendLine( "\t\t{" );
				// The body passes property and value pairs to DbTable.Insert in column order and
				// returns its result.
				sbMethods.Append( "\t\t\treturn " + fieldName + ".Insert(" );
				bFirst = true;
				for ( int i = 0; i < propertyNames.Count; i++ )
				{
					if ( isSequences[i] )
						continue;

					if ( bFirst )
					{
						sbMethods.Append( " " );
						bFirst = false;
					}
					else
						sbMethods.Append( ", " );

					sbMethods.Append( propertyNames[i] + ", " + parameterNames[i] );
				}
				sbMethods.AppendLine( " );" );
				sbMethods.AppendLine( "\t\t}" );
				sbMethods.AppendLine();

				// One Select<Entity>From<Keys> per PRIMARY or UNIQUE constraint: keys user_id and
				// code give SelectOrderFromUserIdCode(string userid, string code), returning the
				// first match or null.
				foreach ( XElement xConstraint in xTable.Elements( "constraints" ).Elements().Where( x => x.Name.LocalName != "FOREIGN" ) )
				{
					sbMethods.Append( "\t\tpublic XElement Select" + entityName + "From" );
					foreach ( string keyName in xConstraint.Elements( "KEYS" ).Select( x => (string)x.Attribute( "name" ) ) )
					{
						// columnNames.IndexOf returns -1 for a key that is not a column, and the
						// list indexer then throws ArgumentOutOfRangeException.
						string parameterName = parameterNames[columnNames.IndexOf( keyName )];
						sbMethods.Append( Char.ToUpperInvariant( parameterName[0] ).ToString() + parameterName.Substring( 1 ) );
					}
					sbMethods.Append( "(" );

					bFirst = true;
					foreach ( string keyName in xConstraint.Elements( "KEYS" ).Select( x => (string)x.Attribute( "name" ) ) )
					{
						int position = columnNames.IndexOf( keyName );
						if ( bFirst )
						{
							sbMethods.Append( " " );
							bFirst = false;
						}
						else
							sbMethods.Append( ", " );

						// Parameter names here are lowercased once more, so userId appears as
						// userid; the call below uses the same lowered names.
						sbMethods.Append( "string " + parameterNames[position].ToLowerInvariant() );
					}
					sbMethods.AppendLine( " )" );
					sbMethods.AppendLine( "\t\t{" );
					sbMethods.Append( "\t\t\treturn " + fieldName + ".Select(" );

					bFirst = true;
					foreach ( string keyName in xConstraint.Elements( "KEYS" ).Select( x => (string)x.Attribute( "name" ) ) )
					{
						int position = columnNames.IndexOf( keyName );
						if ( bFirst )
						{
							sbMethods.Append( " " );
							bFirst = false;
						}
						else
							sbMethods.Append( ", " );

						sbMethods.Append( propertyNames[position] + ", " + parameterNames[position].ToLowerInvariant() );
					}
					sbMethods.AppendLine( " ).FirstOrDefault();" );
					sbMethods.AppendLine( "\t\t}" );
					sbMethods.AppendLine();
				}

				// A general Select<Entity> passes any column/value arguments straight through to
				// DbTable.Select.
				sbMethods.AppendLine( "\t\tpublic IEnumerable<XElement> Select" + entityName + "( params object[] aColumnsValues )" );
				sbMethods.AppendLine( "\t\t{" );
				sbMethods.AppendLine( "\t\t\treturn " + fieldName + ".Select( aColumnsValues );" );
				sbMethods.AppendLine( "\t\t}" );
				sbMethods.AppendLine();

				// Update<Entity> takes the row element and one string per column that is not part
				// of the PRIMARY key, named with the raw column name; key columns are not passed.
				sbMethods.Append( "\t\tpublic XElement Update" + entityName + "( XElement xEntity" );
				foreach ( string columnName in columnNames )
				{
					string name = columnName;
					if ( !xTable.Elements( "constraints" ).Elements( "PRIMARY" ).Elements( "KEYS" ).Any( x => (string)x.Attribute( "name" ) == name ) )
						sbMethods.Append( ", string " + columnName );
				}
				sbMethods.AppendLine( " )" );
				sbMethods.AppendLine( "\t\t{" );
				// The generated Update hands a one-element array with xEntity and name/value pairs
				// for the non-key columns to DbTable.Update, then returns xEntity.
				sbMethods.Append( "\t\t" + fieldName + ".Update( new XElement[] { xEntity }" );
				for ( int i = 0; i < columnNames.Count; i++ )
				{
					string columnName = columnNames[i];
					if ( !xTable.Elements( "constraints" ).Elements( "PRIMARY" ).Elements( "KEYS" ).Any( x => (string)x.Attribute( "name" ) == columnName ) )
						sbMethods.Append( ", " + propertyNames[i] + ", " + columnName );
				}
				sbMethods.AppendLine( " );" );
				sbMethods.AppendLine( "\t\treturn xEntity;" );
				sbMethods.AppendLine( "\t\t}" );
				sbMethods.AppendLine();
				sbMethods.AppendLine();
				sbMethods.AppendLine( "\t\t#endregion" );
				sbMethods.AppendLine();
			}

			// The four sections are joined in the order fields, constructor, CreateDb, methods.
			return sbField.ToString() + sbConstructor + sbCreateDb + sbMethods;
		}

		/// <summary>
		/// Pads line so that it ends offset characters after its first space or tab, or adds one
		/// space when it is already that long. ToLen("ab cd", 6) finds the space at 2 and pads to 8
		/// characters; a line without spaces gets offset spaces appended. Every caller here passes
		/// text starting with a space, which pads to exactly offset characters.
		/// </summary>
		private static string ToLen( string line, int offset )
		{
			int i = 0;
			for ( ; i < line.Length; i++ )
			{
				if ( line[i] == ' ' || line[i] == '\t' )
					break;
			}

			if ( line.Length >= i + offset )
				return line + " ";
			return line + new string( ' ', i + offset - line.Length );
		}



        public enum Keyword { Default }

        /// <summary>
        /// Callback used by CreateMySqlScript instead of its own backslash escaping; it receives a
        /// raw value and returns the text written between single quotes.
        /// </summary>
        public delegate string EscapeString(string text);

        /// <summary>
        /// Reorder all tuple attribute (xsd order)
        /// </summary>
        /// <param name="xDocumentRoot"></param>
        public static void ReorderAttribute( XElement xDocumentRoot )
        {
            if ( xDocumentRoot == null )
                throw new ArgumentNullException();


            // resort column order
            IEnumerable<XElement> xDatabases = xDocumentRoot.Element( "repository" ).Element( "databases" ).Elements( "database" );
            // Databases, schemas and tables without a matching element under "data" are skipped.
            foreach ( var xDb in xDatabases )
            {
                string name = (string)xDb.Attribute( "name" );
                XElement xdataDatabase = xDocumentRoot.Element( "data" ).Element( name );
                if ( xdataDatabase == null )
                    continue;


                IEnumerable<XElement> xSchemas = xDb.Element( "schemas" ).Elements( "schema" );

                foreach ( XElement xSchema in xSchemas )
                {
                    XElement xdataSchema = xdataDatabase.Element( (string)xSchema.Attribute( "name" ) );
                    if ( xdataSchema == null )
                        continue;


                    foreach ( XElement xTable in xSchema.Element( "tables" ).Elements( "table" ) )
                    {
                        XElement xdataTable = xdataSchema.Element( (string)xTable.Attribute( "name" ) );

                        if ( xdataTable == null )
                            continue;




                        // Column order comes from the position attribute, read as long; a column
                        // without position makes the conversion throw.
                        IOrderedEnumerable<XElement> xllWhereTupleTableColumns = xTable.Element( "columns" )
                                                                                   .Elements( "column" )
                                                                                   .OrderBy( x => (long)x.Attribute( "position" ) );

                        string[] sColumnsName = xllWhereTupleTableColumns.Select( c => (string)c.Attribute( "name" ) ).ToArray();




                        foreach ( XElement xTuple in xdataTable.Elements( "tuple" ) )
                        {
                            // Attributes are gathered in column order before removal, so each
                            // tuple keeps its column attributes, now ordered, and loses any
                            // attribute that names no column: with columns id at 0 and name at 1,
                            // <tuple name="a" id="1" x="2"/> becomes <tuple id="1" name="a"/>.
                            XAttribute[] xAttributes = sColumnsName.Select( n => xTuple.Attribute( n ) ).Where( xAttribute => xAttribute != null ).ToArray();
                            xTuple.Attributes().Remove();

                            xTuple.Add( xAttributes );
                        }
                        
                    }
                }
            }
        }





        /// <summary>
        /// Sorts the rows of one table in place by the given columns, comparing each column by its
        /// data_type, and keeps the comments directly before a row attached to it. ascendants is
        /// applied cyclically over the columns and stringComparer orders the text types. When the
        /// table has no data element the method returns without changes.
        /// </summary>
        public static void OrderTupleBy( XElement xTableSpec, IEnumerable<string> ieColumnsName, bool[] ascendants, IComparer<string> stringComparer )
        {
            // ascendants needs at least one entry and stringComparer is required; a null column
            // list means every column in specification order.
            if ( xTableSpec == null || ascendants == null || ascendants.LongLength == 0 || stringComparer == null )
                throw new ArgumentNullException();

            XElement xColumnsSpec = xTableSpec.Element( "columns" );
            XElement[] xcColumnOrders;

            // Named columns are deduplicated, keeping the first occurrence, and mapped to their
            // column elements in the given order; an unknown name makes First throw
            // InvalidOperationException.
            if ( ieColumnsName == null )
                xcColumnOrders = xColumnsSpec.Elements( "column" ).ToArray();
            else
            {
                // order by (toxsd order) (and control if all column name in container are real column)
                xcColumnOrders = ieColumnsName.Distinct()
                                              .Select( n => xColumnsSpec.Elements( "column" ).Where( x => ( (string)x.Attribute( "name" ) ).Equals( n, StringComparison.Ordinal ) ).First() )
                                              .ToArray();
            }

            // An empty list is rejected, which also guarantees the ordered query below is built
            // before it is enumerated.
            if ( xcColumnOrders.LongLength == 0 )
                throw new ArgumentException();

            if ( xTableSpec.Parent == null )
                throw new XmlSchemaException();
            // The chain goes table → tables → schema, so xSchema holds the schema, xDatabase
            // holds the database, and xRoot, the root that owns "data", lies three levels above
            // the database.
            XElement xSchema = xTableSpec.Parent.Parent;
            if ( xSchema == null || xSchema.Parent == null )
                throw new XmlSchemaException();
            XElement xDatabase = xSchema.Parent.Parent;
            if ( xDatabase == null || xDatabase.Parent == null || xDatabase.Parent.Parent == null )
                throw new XmlSchemaException();
            XElement xRoot = xDatabase.Parent.Parent.Parent;
            if ( xRoot == null )
                throw new XmlSchemaException();


            // A missing level of data/<database>/<schema>/<table> ends the method without changes.
            XElement xData = xRoot.Element( "data" );
            if ( xData == null )
                return;

            xData = xData.Element( (string)xDatabase.Attribute( "name" ) );
            if ( xData == null )
                return;
            xData = xData.Element( (string)xSchema.Attribute( "name" ) );
            if ( xData == null ) // table
                return;

            xData = xData.Element( (string)xTableSpec.Attribute( "name" ) );
            if ( xData == null ) // tuples
                return;



            // Only "tuple" elements survive the rebuild; any other child element of the table is
            // removed below and not put back.
            IEnumerable<XElement> ieTuples = xData.Elements( "tuple" );
            IOrderedEnumerable<XElement> ieorderTuple = null;

            // ascendants is reused cyclically: three columns with {true, false} sort ascending,
            // descending, ascending.
            int index = 0;
            int count = ascendants.Length;
            // The first column adds an OrderBy and the rest ThenBy, so earlier columns take
            // precedence and later ones only break ties.
            foreach ( XElement xColumn in xcColumnOrders )
                TableOrderBy( ieTuples, ref ieorderTuple, (string)xColumn.Attribute( "data_type" ), (string)xColumn.Attribute( "name" ), stringComparer, ascendants[index++ % count] );


            // The new child order is gathered completely before anything is removed, because the
            // lazy sort and the comment lookups both read the current tree.
            var lXNoTuple = new List<XNode>();
            foreach ( XElement xTuple in ieorderTuple )
            {
                var lXCommentForTuple = new List<XComment>();
                // Walks back from each tuple over the comments directly before it; the first other
                // node, a tuple or text, ends the run, which is reversed to restore its original
                // order.
                foreach ( XNode xNode in xTuple.NodesBeforeSelf().Reverse() )
                {
                    if ( xNode.NodeType != XmlNodeType.Comment )
                        break;

                    lXCommentForTuple.Add( (XComment)xNode );
                }
                lXCommentForTuple.Reverse();
                lXNoTuple.AddRange( lXCommentForTuple );

                lXNoTuple.Add( xTuple );
            }

            var lXCommentEndTuple = new List<XComment>();
            // Comments after the last non-comment node are kept together at the end.
            foreach ( XNode xNode in xData.Nodes().Reverse() )
            {
                if ( xNode.NodeType != XmlNodeType.Comment )
                    break;

                lXCommentEndTuple.Add( (XComment)xNode );
            }
            lXCommentEndTuple.Reverse();
            lXNoTuple.AddRange( lXCommentEndTuple );



            // All elements and comments are removed; other nodes such as text stay, and the
            // gathered nodes are appended after them.
            xData.Elements().Remove();
            xData.Nodes().Where( n => n.NodeType == XmlNodeType.Comment ).Remove();

            foreach ( XNode xTuple in lXNoTuple )
                xData.Add( xTuple );

            lXNoTuple.Clear();
            lXCommentEndTuple.Clear();
        }

        // control the sequences agains column sequence expression
        public static void ResetIdTuple( XElement xSequence )
        {
            // Renumbers, in row order, every value of each column whose default is nexval('<this
            // sequence>'), using the sequence's settings. It then updates foreign-key columns in
            // the schema that reference a key containing that column, and stores the last value in
            // the sequence's current attribute.
            if ( xSequence == null )
                throw new ArgumentNullException();


            if ( xSequence.Parent == null )
                throw new XmlSchemaException();

            // xSequence sits in schema/sequences, so xSchema is the schema element, xDatabase is
            // the database element, and xRoot, three levels above the database, is the document
            // root that holds "data".
            XElement xSchema = xSequence.Parent.Parent;
            if ( xSchema == null || xSchema.Parent == null )
                throw new XmlSchemaException();

            XElement xDatabase = xSchema.Parent.Parent;
            if ( xDatabase == null || xDatabase.Parent == null || xDatabase.Parent.Parent == null )
                throw new XmlSchemaException();

            XElement xRoot = xDatabase.Parent.Parent.Parent;
            if ( xRoot == null )
                throw new XmlSchemaException();



            // Defaults: increment 1, with 0 also treated as 1; MINVALUE 0, MAXVALUE long.MaxValue,
            // START equal to MINVALUE, CYCLE true. With a negative increment, missing bounds
            // become long.MinValue and -1, and START defaults to MAXVALUE.
            long increment = 1;
            long minValue = 0; // reset default state
            long maxValue = long.MaxValue;
            XAttribute xAttribute;

            if ( ( xAttribute = xSequence.Attribute( "INCREMENT" ) ) != null )
                increment = (long)xAttribute;
            if ( increment == 0 )
                increment = 1;


            if ( ( xAttribute = xSequence.Attribute( "MINVALUE" ) ) != null )
                minValue = (long)xAttribute;
            else if ( increment < 0 )
                minValue = long.MinValue;


            if ( ( xAttribute = xSequence.Attribute( "MAXVALUE" ) ) != null )
                maxValue = (long)xAttribute;
            else if ( increment < 0 )
                maxValue = -1L;


            long current = minValue;

            if ( ( xAttribute = xSequence.Attribute( "START" ) ) != null )
                current = (long)xAttribute;
            else if ( increment < 0 )
                current = maxValue;


            bool bCycle = true;
            if ( ( xAttribute = xSequence.Attribute( "CYCLE" ) ) != null )
                bCycle = (bool)xAttribute;


            // The bounds must be ordered and the start value must lie inside them, otherwise
            // XmlSchemaException.
            if ( maxValue < minValue || current < minValue || maxValue < current )
                throw new XmlSchemaException(); // control against value




            // A sequence without a name throws, since the name is needed to find the columns using
            // it.
            string sSequenceName = (string)xSequence.Attribute( "name" );
            if ( sSequenceName == null )
                throw new XmlSchemaException();

            // Matches defaults naming exactly this sequence, with optional spaces inside the
            // parentheses and trailing spaces, e.g. nexval( 'seq_a' ).
            var regExpMSql = new Regex( String.Format( @"^nexval\(\s*'{0}'\s*\)\s*$", sSequenceName ) );


            // for each column reset sequence
            foreach ( XElement xColumn in xSchema.Element( "tables" ).Elements( "table" ).Elements( "columns" ).Elements( "column" ).Where( c => c.Attribute( "default" ) != null && regExpMSql.IsMatch( (string)c.Attribute( "default" ) ) ) )
            {
                string sColumnName = (string)xColumn.Attribute( "name" );
                if ( sColumnName == null )
                    throw new XmlSchemaException();



                // locate the tuple struct table
                XElement xTableSpec = xColumn.Parent.Parent;

                // locate xml data
                XElement xData = xRoot.Element( "data" );

                // The column's rows are looked up under this sequence's database and schema; any
                // missing level skips the column.
                xData = xData.Element( (string)xDatabase.Attribute( "name" ) );
                if ( xData == null )
                    continue;

                xData = xData.Element( (string)xSchema.Attribute( "name" ) );
                if ( xData == null )
                    continue;



                //***********************************************************
                // Point out the value in increment order
                //  sorted the array accord of oid pass 1
                //***********************************************************
                XElement xDataTable = xData.Element( (string)xTableSpec.Attribute( "name" ) );
                if ( xDataTable == null )
                    continue;

                // Pass 1 maps each old value to its new one; the map is kept for rewriting foreign
                // keys below. current is advanced before use and not reset between columns, so
                // columns sharing this sequence get distinct values: with START 1 and increment 1,
                // three rows get 2, 3, 4, while without START (current 0) they get 1, 2, 3.
                var dicReplace = new Dictionary<long, long>();
                foreach ( XElement xTupleData in xDataTable.Elements( "tuple" ) )
                {
                    XAttribute xAttType = xTupleData.Attribute( sColumnName );
                    if ( xAttType == null )
                        continue;


                    // Decreasing: once the next step would pass below MINVALUE the value wraps to
                    // MAXVALUE, or IndexOutOfRangeException is thrown without CYCLE; with MINVALUE
                    // -10 and increment -3, current -7 steps to -10 but -8 wraps.
                    if ( increment < 0 )
                    {
                        if ( current < minValue - increment ) // reverse clamp
                        {
                            if ( !bCycle )
                                throw new IndexOutOfRangeException();

                            current = maxValue;
                        }
                        else
                            current += increment; // increment are negative value
                    }
                    else
                    {
                        // Increasing: if adding the increment would pass MAXVALUE the value wraps
                        // to MINVALUE, e.g. MINVALUE 1, MAXVALUE 3, START 1 gives 2, 3, 1, 2;
                        // without CYCLE it throws instead. The test subtracts from MAXVALUE so the
                        // addition itself cannot overflow.
                        if ( maxValue - increment < current )
                        {
                            if ( !bCycle )
                                throw new IndexOutOfRangeException();

                            current = minValue;
                        }
                        else
                            current += increment; // increment are positive value
                    }


                    // Two rows with the same old value make Add throw ArgumentException.
                    dicReplace.Add( (long)xAttType, current );
                } // end for each tuple



                //***********************************************************
                // Replace id's value by real id
                //  increment value pass 2
                // Don't alloc or  hadle physical value, only integer id, control by direct change
                //***********************************************************
                foreach ( XElement xTupleData in xDataTable.Elements( "tuple" ) )
                {
                    // Pass 2 writes the new values through the complete map.
                    XAttribute xAttType = xTupleData.Attribute( sColumnName );
                    if ( xAttType != null )
                        xAttType.SetValue( dicReplace[(long)xAttType] );
                }



                // current records the last value issued and carries over into the next column of
                // the same sequence.
                xSequence.SetAttributeValue( "current", current );


                // locate other table with reference relation (go table by table)
                //  find column ref and replace id
                //      locate foreign key for foreign and replace id
                //      
                IEnumerable<XElement> xConstraintsPrimaryOrUnique = xTableSpec.Element( "constraints" ).Elements().Where( f => f.Name.LocalName.Equals( "PRIMARY", StringComparison.Ordinal ) || f.Name.LocalName.Equals( "UNIQUE", StringComparison.Ordinal ) );
                // Only PRIMARY and UNIQUE constraints of this table whose KEYS include the column
                // matter; the column's position in KEYS picks the matching column of each
                // referencing foreign key.
                Func<XElement, bool> xTestColumn = ( k => ( (string)k.Attribute( "name" ) ).Equals( sColumnName, StringComparison.Ordinal ) );
                foreach ( XElement xConstraint in xConstraintsPrimaryOrUnique.Where( f => f.Elements( "KEYS" ).Any( xTestColumn ) ) )
                {
                    string sOidPrimaryOrUniqueUsingPrimary = (string)xConstraint.Attribute( "OID" );
                    // E.g. KEYS (tenant, id) with the sequence on id gives index 1, so a foreign
                    // key with KEYS (t, ref) has its ref values rewritten.
                    int index = xConstraint.Elements( "KEYS" ).Select( ( k, i ) => new { k, i } ).Where( p => xTestColumn( p.k ) ).Select( p => p.i ).First(); // find Position for this column
                    Func<XElement, int, bool> forWherePrimary = ( k, i ) => i == index;

                    // Foreign keys are searched in every table of the same schema and match when
                    // REFERENCES equals the key's OID as text.
                    foreach ( XElement xConstraintForeign in xSchema.Element( "tables" ).Elements( "table" ).Elements( "constraints" ).Elements( "FOREIGN" ).Where( f => ( (string)f.Attribute( "REFERENCES" ) ).Equals( sOidPrimaryOrUniqueUsingPrimary, StringComparison.Ordinal ) ) )
                    {
                        // Six parents up from a FOREIGN element is its database, four its schema
                        // and two its table; their names locate the referencing rows under "data".
                        XElement xforcolumn = xRoot.Element( "data" ).Element( (string)xConstraintForeign.Parent.Parent.Parent.Parent.Parent.Parent.Attribute( "name" ) );

                        if ( xforcolumn == null )
                            continue;

                        xforcolumn = xforcolumn.Element( (string)xConstraintForeign.Parent.Parent.Parent.Parent.Attribute( "name" ) );
                        if ( xforcolumn == null )
                            continue;

                        xforcolumn = xforcolumn.Element( (string)xConstraintForeign.Parent.Parent.Attribute( "name" ) );
                        if ( xforcolumn == null )
                            continue;

                        string sColumnNameForeign = (string)xConstraintForeign.Elements( "KEYS" ).Where( forWherePrimary ).First().Attribute( "name" );

                        foreach ( XAttribute xAtt in xforcolumn.Elements( "tuple" ).Select( t => t.Attribute( sColumnNameForeign ) ) )
                        {
                            long newId;
                            // Only values present and found in the map are rewritten; other values
                            // keep their current text.
                            if ( xAtt != null && dicReplace.TryGetValue( (long)xAtt, out newId ) ) // control sequence shared over really attribute
                                xAtt.SetValue( newId );
                        }
                    }
                }
            }
        }




        /// <summary>
        /// Adds one sort key to ixOrderTuple: OrderBy or OrderByDescending when it is still null,
        /// ThenBy or ThenByDescending afterwards. The key converts the column attribute by its XSD
        /// type name so values compare as values, not text; the sort itself runs only when the
        /// result is enumerated.
        /// </summary>
        private static void TableOrderBy( IEnumerable<XElement> ixListTuple, ref IOrderedEnumerable<XElement> ixOrderTuple, string dataType, string columnName, IComparer<string> stringComparer, bool ascendant )
        {
            // Type du xml schema
            if ( String.IsNullOrEmpty( dataType ) || String.IsNullOrEmpty( columnName ) )
                throw new XmlSchemaException();

            string name = columnName;

            // Types listed here compare as values; names not listed, custom data types included,
            // fall to the default text comparison.
            switch ( dataType ) // control data type xsd and mimic union operation
            {
                // duration
                case "xs:duration":
                    // xs:duration values are compared as BigTimeSpan.
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (BigTimeSpan)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (BigTimeSpan)x.Attribute( name ) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (BigTimeSpan)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (BigTimeSpan)x.Attribute( name ) );
                    }
                    break;

                // datetime , time , date on OffsetDateTime 
                case "xs:dateTime":
                // All date and time types share one key type, BigDateTimeOffset.
                case "xs:time":
                case "xs:date":
                case "xs:gYearMonth":
                case "xs:gYear":
                case "xs:gMonthDay":
                case "xs:gDay":
                case "xs:gMonth":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (BigDateTimeOffset)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (BigDateTimeOffset)x.Attribute( name ) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (BigDateTimeOffset)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (BigDateTimeOffset)x.Attribute( name ) );
                    }
                    break;


                // For numeric value types a row without the attribute makes the explicit
                // XAttribute conversion throw ArgumentNullException while sorting.
                case "xs:double":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (double)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (double)x.Attribute( name ) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (double)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (double)x.Attribute( name ) );
                    }
                    break;

                case "xs:float":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (float)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (float)x.Attribute( name ) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (float)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (float)x.Attribute( name ) );
                    }
                    break;

                // xs:decimal values are compared as BigDecimal.
                case "xs:decimal":  // big type
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (BigDecimal)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (BigDecimal)x.Attribute( name ) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (BigDecimal)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (BigDecimal)x.Attribute( name ) );
                    }
                    break;

                // integral
                case "xs:integer":
                // Unbounded integer types are parsed as BigInteger, so "100" sorts after "99",
                // where text comparison would put it first.
                case "xs:nonPositiveInteger":
                case "xs:negativeInteger":
                case "xs:nonNegativeInteger":
                case "xs:positiveInteger":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => BigInteger.Parse( (string)x.Attribute( name ) ) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => BigInteger.Parse( (string)x.Attribute( name ) ) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => BigInteger.Parse( (string)x.Attribute( name ) ) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => BigInteger.Parse( (string)x.Attribute( name ) ) );
                    }
                    break;


                case "xs:long":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (long)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (long)x.Attribute( name ) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (long)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (long)x.Attribute( name ) );
                    }
                    break;

                case "xs:int":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (int)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (int)x.Attribute( name ) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (int)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (int)x.Attribute( name ) );
                    }
                    break;

                // xs:short and xs:byte are read as int and narrowed to short and sbyte; the
                // unsigned types below are read as ulong or uint.
                case "xs:short":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (short)((int)x.Attribute( name )) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (short)((int)x.Attribute( name )) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (short)((int)x.Attribute( name )) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (short)((int)x.Attribute( name )) );
                    }
                    break;

                case "xs:byte":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (sbyte)((int)x.Attribute( name )) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (sbyte)((int)x.Attribute( name )) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (sbyte)((int)x.Attribute( name )) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (sbyte)((int)x.Attribute( name )) );
                    }
                    break;

                case "xs:unsignedLong":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (ulong)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (ulong)x.Attribute( name ) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (ulong)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (ulong)x.Attribute( name ) );
                    }
                    break;

                case "xs:unsignedInt":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (uint)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (uint)x.Attribute( name ) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (uint)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (uint)x.Attribute( name ) );
                    }
                    break;

                case "xs:unsignedShort":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (ushort)((uint)x.Attribute( name )) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (ushort)((uint)x.Attribute( name )) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (ushort)((uint)x.Attribute( name )) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (ushort)((uint)x.Attribute( name )) );
                    }
                    break;

                case "xs:unsignedByte":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (byte)((uint)x.Attribute( name )) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (byte)((uint)x.Attribute( name )) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (byte)((uint)x.Attribute( name )) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (byte)((uint)x.Attribute( name )) );
                    }
                    break;



                // real String
                case "xs:anySimpleType":
                // Boolean, binary, URI and name types are ordered as text with stringComparer,
                // e.g. "false" before "true"; a missing attribute passes null to the comparer.
                case "xs:boolean":
                case "xs:hexBinary":
                case "xs:base64Binary":
                case "xs:anyURI":
                case "xs:QName":
                case "xs:NOTATION":
                case "xs:string":
                case "xs:normalizedString":
                case "xs:token":
                case "xs:language":
                case "xs:NMTOKEN":
                case "xs:NMTOKENS":
                case "xs:Name":
                case "xs:NCName":
                case "xs:ID":
                case "xs:IDREF":
                case "xs:IDREFS":
                case "xs:ENTITY":
                case "xs:ENTITYS":
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (string)x.Attribute( name ), stringComparer );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (string)x.Attribute( name ), stringComparer );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (string)x.Attribute( name ), stringComparer );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (string)x.Attribute( name ), stringComparer );
                    }
                    break;

                // version value is a not native type
                case "version":
                    // Values of the custom "version" type are compared as VersionEx.
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (VersionEx)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (VersionEx)x.Attribute( name ) );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (VersionEx)x.Attribute( name ) );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (VersionEx)x.Attribute( name ) );
                    }
                    break;
                // Any other type name is ordered as text with stringComparer.
                default:
                    if ( ixOrderTuple == null )
                    {
                        if ( ascendant )
                            ixOrderTuple = ixListTuple.OrderBy( x => (string)x.Attribute( name ), stringComparer );
                        else
                            ixOrderTuple = ixListTuple.OrderByDescending( x => (string)x.Attribute( name ), stringComparer );
                    }
                    else
                    {
                        if ( ascendant )
                            ixOrderTuple = ixOrderTuple.ThenBy( x => (string)x.Attribute( name ), stringComparer );
                        else
                            ixOrderTuple = ixOrderTuple.ThenByDescending( x => (string)x.Attribute( name ), stringComparer );
                    }
                    break;
            }
        }
	}
}
