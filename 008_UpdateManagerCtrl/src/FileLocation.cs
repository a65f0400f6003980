using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using DbEmbedded;
using SharedLibrary.IO;
using System.Xml.Linq;
using JetBrains.Annotations;

namespace UpdateManagerCtrl
{
    public class FileLocation
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger( typeof( FileLocation ) );

        public const string Namespace = "FileLocation";

        public const string LocalName = "Main";
        public const string LocalNameDbDir = "DatabaseDir";

        private DbManager _dbManager;

        /// <summary>
        /// _dbManager.Repository.Database("dbconnect").Schema("public").Table("location")
        /// </summary>
        private readonly DbTable _dbTableLocation;

        /// <summary>
        /// Self managed location: Directory of the DB file
        /// </summary>
        public readonly XElement DatabaseDirectory;


        public UriInfo UriLocation { get { return _dbManager.UriLocation; } }

        public DbColumn TabLocationColNamespace { get; private set; }

        public DbColumn TabLocationColLocalname { get; private set; }

        public DbColumn TabLocationColUri { get; private set; }

        public DbColumn TabLocationColBase { get; private set; }

        public DbColumn TabLocationColBaseNamespace { get; private set; }

        public DbColumn TabLocationColBaseLocalname { get; private set; }


        /// <summary>
        /// Old locations of the file that contains the redirections between namespace.localname and the location of the file.
        /// </summary>
        private static readonly List<Tuple<Location, Uri>> oldLocationsToMove = new List<Tuple<Location, Uri>>
        {
            new Tuple<Location, Uri>( Location.CurrentUserProfile, new Uri( @"ExampleVendor\PG5 Update Manager\Database\FileLocation.xml", UriKind.Relative ) ), // V1.0
        };

        private class Folders
        {
            public string Source { get; private set; }

            public string Target { get; private set; }

            public Folders( string source, string target )
            {
                this.Source = source;
                this.Target = target;
            }
        }

        /// <summary>
        /// Copies a whole folder tree, using an explicit stack instead of recursion. File.Copy does
        /// not overwrite, so a file already in the target makes the copy throw.
        /// </summary>
        private static void CopyDirectory( string source, string target )
        {
            var stack = new Stack<Folders>();
            stack.Push( new Folders( source, target ) );

            while( stack.Count > 0 )
            {
                Folders folders = stack.Pop();
                // CreateDirectory does nothing if the folder already exists. Each target folder is
                // made before its files are copied into it.
                Directory.CreateDirectory( folders.Target );
                foreach( string file in Directory.GetFiles( folders.Source, "*.*" ) )
                {
                    File.Copy( file, Path.Combine( folders.Target, Path.GetFileName( file ) ) );
                }

                foreach( string folder in Directory.GetDirectories( folders.Source ) )
                {
                    if( folder != null )
                    {
                        stack.Push( new Folders( folder, Path.Combine( folders.Target, Path.GetFileName( folder ) ) ) );
                    }
                }
            }
        }

        public enum Location
        {
            /// <summary>
            /// Current user documents
            /// </summary>
            CurrentUserDocuments,

            /// <summary>
            /// Current user profile directory
            /// </summary>
            CurrentUserProfile,

            /// <summary>
            /// Directly use the absolute uri or local system, without any relative path.
            /// </summary>
            Absolute,

            /// <summary>
            /// Application startup directory
            /// </summary>
            StartupPath,

            /// <summary>
            /// Local Application Data ( H:\Local Settings\Application Data )
            /// </summary>
            LocalApplicationData,

            /// <summary>
            /// Common documents directory
            /// </summary>
            CommonDocuments,

            /// <summary>
            /// Temp directory ( without any userprofile protection )
            /// </summary>
            TempDirectory,

            /// <summary>
            /// Create a Temp subdirectory and return its pathname
            /// </summary>
            NewTempDirectory,

            /// <summary>
            /// Return the pathname of a unique file in a Temp subdirectory
            /// </summary>
            NewTempFile,
        };

        public enum RedirectMode
        {
            /// <summary>
            /// Doesn't redirect
            /// </summary>
            NoRedirect,

            /// <summary>
            /// Redirect to a specific data
            /// </summary>
            UseData,
        }

        #region Constructor / Initialyser

        /// <summary>
        /// Opens the location database at baseLocation + filePath, creating it when missing or
        /// unreadable, and records in it where the database itself lives. A null filePath becomes
        /// an empty relative Uri, so the database path is the base folder itself.
        /// </summary>
        public FileLocation( Location baseLocation, Uri filePath )
        {
            if( filePath == null )
            {
                filePath = new Uri( "", UriKind.Relative );
            }

            UriInfo uiDbXml;
            try
            {
                uiDbXml = GetAbsoluteUri( baseLocation, filePath );
            }
            catch( Exception ex )
            {
                Logger.Error( string.Format( "File path error '{0}' + '{1}'", baseLocation, filePath ), ex );
                throw;
            }

            bool openDb = true;
            if( !uiDbXml.Exists )
            {
                bool moveFailed = false;
                foreach( Tuple<Location, Uri> t in oldLocationsToMove )
                {
                    try
                    {
                        UriInfo uiDbXmlOld = GetAbsoluteUri( t.Item1, t.Item2 );
                        if( uiDbXmlOld.Exists )
                        {
                            // Two Parent steps give the folder above the one holding the XML file.
                            // That whole tree is moved, not just the file, so sibling data goes
                            // along with it.
                            string uiDbPathOld = uiDbXmlOld.Parent.Parent.FullName;
                            string uiDbPath = uiDbXml.Parent.Parent.FullName;

                            var diNew = new DirectoryInfo( uiDbPath );
                            // Only the parent of the target is created here. CopyDirectory creates
                            // the target itself and every subfolder as it walks.
                            if( diNew.Parent != null )
                            {
                                diNew.Parent.Create();
                            }

                            try
                            {
                                CopyDirectory( uiDbPathOld, uiDbPath );

                                // Resolved again after the copy, so the Exists check below sees
                                // the copied file rather than the earlier missing one.
                                uiDbXml = GetAbsoluteUri( baseLocation, filePath );

                                // The old tree is deleted only after the copy succeeded. A failed
                                // copy leaves the old data in place.
                                var diOld = new DirectoryInfo( uiDbPathOld );
                                diOld.Delete( true );
                            }
                            catch( Exception ex )
                            {
                                Logger.Error( "Update Manager user folder cannot be moved completely", ex );
                                // A partial move is tolerated when the database file reached its
                                // new place. Otherwise the error ends construction.
                                if( !uiDbXml.Exists )
                                {
                                    moveFailed = true;
                                    throw;
                                }
                            }
                            // Only the first old location that exists is migrated.
                            break;
                        }
                    }
                    catch( Exception ex )
                    {
                        if( moveFailed )
                        {
                            throw;
                        }
                        Logger.Error( string.Format( "File path error '{0}' + '{1}'", baseLocation, filePath ), ex );
                        // An error while resolving or checking an old location stops the search.
                        // openDb false makes the code below build a fresh database instead of
                        // opening the file.
                        openDb = false;
                        break;
                    }
                }
            }

            if( openDb && uiDbXml.Exists )
            {
                try
                {
                    _dbManager = new DbManager( uiDbXml );
                }
                catch( Exception ex )
                {
                    // A file that cannot be opened is not fatal. _dbManager stays null, and the
                    // loop below then creates a fresh database.
                    Logger.Error( string.Format( "Exception when DbManager open the file '{0}'", uiDbXml.FullName ), ex );
                }
            }

            bool createdb = false;

            // At most two passes. If an existing file lacks the expected structure, the manager is
            // dropped and the next pass creates a new database. A failure on a freshly created
            // database throws, so the loop cannot repeat forever.
            while( true )
            {
                try
                {
                    // A missing file or a manager dropped by the previous pass both lead to
                    // creating the database in code.
                    if( (!uiDbXml.Exists) || (_dbManager == null) )
                    {
                        createdb = true;
                        CreateDb( uiDbXml );
                    }

                    _dbTableLocation = _dbManager.Repository.Database( "dbconnect" ).Schema( "public" ).Table( "location" );
                    TabLocationColNamespace = _dbTableLocation.Column( "namespace" );
                    TabLocationColLocalname = _dbTableLocation.Column( "localname" );
                    TabLocationColUri = _dbTableLocation.Column( "uri" );
                    TabLocationColBase = _dbTableLocation.Column( "base" );
                    TabLocationColBaseNamespace = _dbTableLocation.Column( "basenamespace" );
                    TabLocationColBaseLocalname = _dbTableLocation.Column( "baselocalname" );
                }
                catch( Exception ex )
                {
                    if( createdb )
                    {
                        // failed when the DB has just been created by code
                        string message = "Default FileLocation DB error in code";
                        Logger.Fatal( message, ex );
                        throw new ApplicationException( message, ex );
                    }
                    Logger.Error( string.Format( "DbManager structure error in file '{0}'", uiDbXml.FullName ), ex );
                    _dbManager = null;
                    // Retries with _dbManager null, which forces CreateDb on the next pass.
                    continue;
                }
                break;
            }

            #region Add location

            // The Main row always ends up holding the current baseLocation and filePath, so other
            // code can resolve the database file itself.
            XElement xLocation = SelectLocationFromNamespaceLocalname( Namespace, LocalName );
            Location? location;
            if( xLocation == null )
            {
                Logger.WarnFormat( "namespace=\"{0}\" localname=\"{1}\" missing in DB. Add value uri=\"{2}\" base=\"{3}\"", Namespace, LocalName, filePath, baseLocation );
                InsertLocation( Namespace, LocalName, baseLocation, filePath );
            }
            else
            {
                location = GetBaseLocation( xLocation );
                // Rewritten only when the base or the path differs, which avoids a needless change
                // to the stored data.
                if( (location != baseLocation) || (GetUri( xLocation ) != filePath) )
                {
                    Logger.WarnFormat( "Value location namespace=\"{0}\" localname=\"{1}\" has change. Set new value in DB : uri=\"{2}\" base=\"{3}\"", Namespace, LocalName, filePath, baseLocation );
                    UpdateLocation( xLocation, baseLocation, filePath );
                }
            }

            // add the directory path of the db
            DatabaseDirectory = SelectLocationFromNamespaceLocalname( Namespace, LocalNameDbDir );
            // Drops the file name from the end of filePath to get the folder. For example,
            // "A\B\FileLocation.xml" minus the 16-character name "FileLocation.xml" gives "A\B\".
            // The result keeps the absolute or relative kind of filePath.
            var uriDbDir = new Uri( filePath.OriginalString.Substring( 0, Math.Max( 0, filePath.OriginalString.Length - uiDbXml.Name.Length ) ), (filePath.IsAbsoluteUri) ? UriKind.Absolute : UriKind.Relative );
            if( DatabaseDirectory == null )
            {
                Logger.WarnFormat( "namespace=\"{0}\" localname=\"{1}\" missing in DB. Add value uri=\"{2}\" base=\"{3}\"", Namespace, LocalNameDbDir, uriDbDir, baseLocation );
                DatabaseDirectory = InsertLocation( Namespace, LocalNameDbDir, baseLocation, uriDbDir );
            }
            else
            {
                location = GetBaseLocation( DatabaseDirectory );
                // Only a change of base triggers an update here. A changed folder under the same
                // base is left as stored.
                if( location != baseLocation )
                {
                    Logger.WarnFormat( "Value location namespace=\"{0}\" localname=\"{1}\" has change. Set new value in DB : uri=\"{2}\" base=\"{3}\"", Namespace, LocalName, filePath, baseLocation );
                    UpdateLocation( DatabaseDirectory, baseLocation, uriDbDir );
                }
            }

            #endregion

            // non canceled change : base location for the help
            XElement xHelpLocation = SelectLocationFromNamespaceLocalname( "HelpFiles", "en" );
            // Runs on every start whenever the row exists. It always forces the help row onto
            // StartupPath and keeps its stored relative uri.
            if( xHelpLocation != null )
            {
                Logger.WarnFormat( "Value location namespace=\"HelpFiles\" localname=\"en\" has change. Set new value in DB : base=\"{0}\"", Location.StartupPath );
                // A relative Uri is required because StartupPath refuses absolute paths in
                // GetAbsoluteUri.
                UpdateLocation( xHelpLocation, Location.StartupPath, new Uri( xHelpLocation.Attribute( "uri" ).Value, UriKind.Relative ) );
            }

            XElement xDocuLocation = SelectLocationFromNamespaceLocalname( "UpdateManager", "CommonDocuments" );
            if( xDocuLocation != null )
            {
                Logger.WarnFormat( "Value location namespace=\"{0}\" localname=\"{1}\" has change. Set new value in DB : base=\"{2}\"", "UpdateManager", "CommonDocuments", baseLocation );
                // Moves this row onto the database's own base location and keeps its uri, which
                // must be relative for that base.
                UpdateLocation( xDocuLocation, baseLocation, new Uri( xDocuLocation.Attribute( "uri" ).Value, UriKind.Relative ) );
            }
        }


        /// <summary>
        /// Builds the schema in memory: a role, a tablespace, database "dbconnect", schema "public"
        /// and table "location". When uiDbXml is given, the manager is bound to that file, so Save
        /// writes there.
        /// </summary>
        private void CreateDb( UriInfo uiDbXml )
        {
            if( uiDbXml != null )
            {
                // The folder must exist before the manager is bound to the file.
                uiDbXml.Parent.Create(); // Mandatory. Else throw FileNotFoundException
                _dbManager = new DbManager();
                _dbManager.SetUriLocation( uiDbXml );
            }
            else
            {
                _dbManager = new DbManager();
            }

            #region Init database parameters
            DbRole dbRoot = _dbManager.Repository.AddRole( "root", true, true, true, true, true, true, true, null, true );
            DbTablespace dbTablespace = _dbManager.Repository.AddTablespace( "self", dbRoot, null, null );

            DbSchema dbPublic =
                _dbManager.Repository.AddDatabase( "dbconnect", dbRoot, dbTablespace ).AddSchema( "public", dbRoot,
                    "Example Company Ltd; Jane Doe, John Roe; LocationCtrl.cs" );

            XElement xml = XElement.Parse( @"<xs:simpleType name=""location"" xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
              <xs:restriction base=""xs:string"">
                <xs:enumeration value=""Absolute""/>
                <xs:enumeration value=""StartupPath""/>
                <xs:enumeration value=""LocalApplicationData""/>
                <xs:enumeration value=""CurrentUserProfile""/>
                <xs:enumeration value=""CurrentUserDocuments""/>
                <xs:enumeration value=""CommonDocuments""/>
                <xs:enumeration value=""TempDirectory"" />   
                <xs:enumeration value=""NewTempDirectory"" />   
                <xs:enumeration value=""NewTempFile"" />   
              </xs:restriction>
            </xs:simpleType>" );
            // Removes the last attribute, the xs namespace declaration, leaving only the name
            // attribute on the type definition that is registered.
            xml.LastAttribute.Remove();

            _dbManager.Repository.AddXmlDataType( xml );
            DbTable tableLocation = dbPublic.AddTable( "location", dbRoot );

            // A row holds either a fixed base, or a basenamespace/baselocalname pair naming
            // another row whose resolved path it extends. Base defaults to "Absolute".
            DbColumn
                colNamespace = tableLocation.AddColumn( 255, "namespace", _dbManager.Repository.DataTypeSet.DataType( "xs:string" ) ),
                colLocalname = tableLocation.AddColumn( 255, "localname", colNamespace.DataType ),
                colBase = tableLocation.AddColumn( 255, "base", _dbManager.Repository.DataTypeSet.DataType( "location" ), DbColumn.DefaultExpressionTypeOption.Text, "Absolute", null, false ),
                colBaseNamespace = tableLocation.AddColumn( 255, "basenamespace", _dbManager.Repository.DataTypeSet.DataType( "xs:string" ), DbColumn.DefaultExpressionTypeOption.NoDefine, null, null, false ),
                colBaseLocalname = tableLocation.AddColumn( 255, "baselocalname", _dbManager.Repository.DataTypeSet.DataType( "xs:string" ), DbColumn.DefaultExpressionTypeOption.NoDefine, null, null, false ),
                colUri = tableLocation.AddColumn( 255, "uri", colNamespace.DataType );

            // The pair (namespace, localname) is the key. Duplicates are refused, and
            // SelectLocationFromNamespaceLocalname returns at most one row.
            DbConstraint keyNsLn =
                tableLocation.AddConstraintPrimary( "k_namespace_localname", null, null, colNamespace, colLocalname );
            // No two rows may resolve from the same base to the same uri.
            tableLocation.AddConstraintUnique( "u_uri", null, null, colUri, colBase, colBaseNamespace, colBaseLocalname );

            // Base references must point to an existing row's key, which keeps the chains followed
            // by GetAbsoluteUri intact.
            tableLocation.AddConstraintForeign( "r_location_ref_location", null, keyNsLn, default( DbConstraint.MatchOption ), null, null, colBaseNamespace,
                colBaseLocalname );
            #endregion

        }
        #endregion

        #region Select / Insert / Update / Delete

        /// <summary>
        /// Insert a location for a given file reference.
        /// </summary>
        /// <param name="nameSpace">The namespace of this file reference. This namespace is set by the application that request the pathname</param>
        /// <param name="localName">The localname of this file reference. This namespace is set by the application that request the pathname</param>
        /// <param name="location">The trust base location for the following relative path. This location could not be SelfManaged or Described</param>
        /// <param name="relativePath">The relative path from the base location. The concatenation of base location and touple (namespace,localname) can't create a loop. e.g. (A,a)->(B,b)->(C,c)->(A,a) is a loop.</param>
        /// <returns>The inserted element XElement.</returns>
        [NotNull]
        public XElement InsertLocation( [NotNull] string nameSpace, [NotNull] string localName, Location location, [NotNull] Uri relativePath )
        {
            // The row gets a fixed base and cleared base references, so it ends any chain that
            // reaches it.
            if( (nameSpace == null) || (localName == null) || (relativePath == null) )
            {
                throw new ArgumentNullException();
            }

            return _dbTableLocation.Insert(
                TabLocationColNamespace, nameSpace,
                TabLocationColLocalname, localName,
                TabLocationColUri, relativePath.OriginalString,
                TabLocationColBase, location,
                TabLocationColBaseNamespace, null,
                TabLocationColBaseLocalname, null );
        }

        /// <summary>
        /// Insert a location for a given file reference.
        /// </summary>
        /// <param name="nameSpace">The namespace of this file reference. This namespace is set by the application that request the pathname</param>
        /// <param name="localName">The localname of this file reference. This namespace is set by the application that request the pathname</param>
        /// <param name="xBaseLocation">The trust base location for the following relative path, given by an XElement (see xBaseLocation, second parameter of FileLocation.GetUri(xLocation,xBaseLocation)</param>
        /// <param name="relativePath">The relative path from the base location. The concatenation of base location and touple (namespace,localname) can't create a loop. e.g. (A,a)->(B,b)->(C,c)->(A,a) is a loop.</param>
        /// <returns>The inserted element XElement.</returns>
        [NotNull]
        public XElement InsertLocation( [NotNull] string nameSpace, [NotNull] string localName, [NotNull] XElement xBaseLocation, [NotNull] Uri relativePath )
        {
            if( (nameSpace == null) || (localName == null) || (xBaseLocation == null) || (relativePath == null) )
            {
                throw new ArgumentNullException();
            }
            // The base must be a row of this table. Elements from elsewhere are refused.
            if( xBaseLocation.Parent != _dbTableLocation.XDataTable )
            {
                throw new ArgumentException();
            }

            string baseNamespace = GetNamespace( xBaseLocation );
            string baseLocalname = GetLocalName( xBaseLocation );

            #region Check loop
            // Check loop
            var nstuple = new List<string>();
            var nltuple = new List<string>();

            nstuple.Add( nameSpace );
            nltuple.Add( localName );

            string curNs = baseNamespace;
            string curLn = baseLocalname;
            // Follows base references from the new base until a row with a fixed base is reached.
            // Meeting the new key or any visited key throws. For example, inserting (A,a) on base
            // (B,b) when (B,b) points to (A,a) is refused.
            while( true )
            {
                int i = nstuple.IndexOf( curNs );
                if( (i >= 0) && (nltuple[i] == curLn) )
                {
                    throw new ConstraintException( "baseNameSpace and baseLocalName create a loop path" );
                }

                xBaseLocation = SelectLocationFromNamespaceLocalname( curNs, curLn );
                if( xBaseLocation == null )
                {
                    // A base reference naming no row means the chain is broken. The insert stops
                    // with this error.
                    throw new Exception( string.Format( "Database corrupt. namespace='{0}' localname='{1}' must exist in the DB.", curNs, curLn ) );
                }

                Location? loc = GetBaseLocation( xBaseLocation );
                // A row with a fixed base ends the chain, so no loop is possible past it.
                if( loc != null )
                {
                    break;
                }

                nstuple.Add( curNs );
                nltuple.Add( curLn );

                curNs = GetBaseNamespace( xBaseLocation );
                curLn = GetBaseLocalName( xBaseLocation );
            }

            #endregion

            return _dbTableLocation.Insert(
                TabLocationColNamespace, nameSpace,
                TabLocationColLocalname, localName,
                TabLocationColUri, relativePath.OriginalString,
                TabLocationColBase, null,
                TabLocationColBaseNamespace, baseNamespace,
                TabLocationColBaseLocalname, baseLocalname );
        }



        /// <summary>
        /// Get the list of file reference for a given namespace and a given localname
        /// </summary>
        /// <param name="nameSpace"></param>
        /// <param name="localName"></param>
        /// <returns>The list of XElement for the corresponding query</returns>
        [CanBeNull]
        public XElement SelectLocationFromNamespaceLocalname( [NotNull] string nameSpace, [NotNull] string localName )
        {
            // Returns null when no row matches. The key constraint allows at most one.
            return _dbTableLocation.Select( TabLocationColLocalname, localName, TabLocationColNamespace, nameSpace ).FirstOrDefault();
        }

        /// <summary>
        /// Get the list of file reference for a given namespace and a given localname
        /// </summary>
        /// <param name="aColumnsValues">The select columns list</param>
        /// <returns>The list of XElement for the corresponding query</returns>
        [NotNull]
        public IEnumerable<XElement> SelectLocation( [NotNull] params object[] aColumnsValues )
        {
            return _dbTableLocation.Select( aColumnsValues );
        }

        /// <summary>
        /// Update (or redirect) a given file reference XElement
        /// </summary>
        /// <param name="xLocation">A file location reference XElement</param>
        /// <param name="location">The new location of the file</param>
        /// <param name="relativePath">The new relative path from the given location</param>
        /// <returns>The modified XElement</returns>
        [NotNull]
        public XElement UpdateLocation( [NotNull] XElement xLocation, Location location, Uri relativePath )
        {
            // Switching to a fixed base clears any base reference, so the row no longer depends on
            // another.
            _dbTableLocation.Update( new[] { xLocation },
                                     TabLocationColBase, location.ToString(),
                                     TabLocationColUri, relativePath.OriginalString,
                                     TabLocationColBaseNamespace, null,
                                     TabLocationColBaseLocalname, null );
            return xLocation;
        }

        /// <summary>
        /// Update (or redirect) a given file reference XElement
        /// </summary>
        /// <param name="xLocation">A file location reference XElement</param>
        /// <param name="xBaseLocation">The trust base location for the following relative path, given by an XElement (see xBaseLocation, second parameter of FileLocation.GetUri(xLocation,xBaseLocation)</param>
        /// <param name="relativePath">The relative path from the base location. The concatenation of base location and touple (namespace,localname) can't create a loop. e.g. (A,a)->(B,b)->(C,c)->(A,a) is a loop.</param>
        /// <returns>The modified XElement</returns>
        [NotNull]
        public XElement UpdateLocation( [NotNull] XElement xLocation, [CanBeNull] XElement xBaseLocation, [NotNull] Uri relativePath )
        {
            if( xLocation == null )
            {
                throw new ArgumentNullException();
            }
            if( xLocation.Parent != _dbTableLocation.XDataTable )
            {
                throw new ArgumentException();
            }

            // The Location overload is ambiguous for a null xBaseLocation, and GetNamespace throws
            // on null. Unlike InsertLocation, no loop check is made here.
            _dbTableLocation.Update( new[] { xLocation },
                                     TabLocationColBase, null,
                                     TabLocationColUri, relativePath.OriginalString,
                                     TabLocationColBaseNamespace, GetNamespace( xBaseLocation ),
                                     TabLocationColBaseLocalname, GetLocalName( xBaseLocation ) );
            return xLocation;
        }

        /// <summary>
        /// Delete a given location
        /// </summary>
        /// <param name="xLocations">A file location reference XElement</param>
        /// <returns>The deleted XElement</returns>
        [NotNull]
        public XElement DeleteLocation( [NotNull] XElement xLocations )
        {
            _dbTableLocation.Delete( new[] { xLocations } );
            return xLocations;
        }

        /// <summary>
        /// Get the namespace of a file reference
        /// </summary>
        /// <param name="xLocation">The file reference</param>
        /// <returns>The namespace reference</returns>
        [NotNull]
        public string GetNamespace( [NotNull] XElement xLocation )
        {
            if( xLocation == null )
            {
                throw new ArgumentNullException();
            }
            if( xLocation.Parent != _dbTableLocation.XDataTable )
            {
                throw new ArgumentException();
            }

            return (string)xLocation.Attribute( TabLocationColNamespace.Name );
        }

        /// <summary>
        /// Get the localname of a file reference
        /// </summary>
        /// <param name="xLocation">The file reference</param>
        /// <returns>The localname reference</returns>
        [NotNull]
        public string GetLocalName( [NotNull] XElement xLocation )
        {
            if( xLocation == null )
            {
                throw new ArgumentNullException();
            }
            if( xLocation.Parent != _dbTableLocation.XDataTable )
            {
                throw new ArgumentException();
            }

            return (string)xLocation.Attribute( TabLocationColLocalname.Name );
        }

        /// <summary>
        /// Get the Uri or the Redirect (namespace,localname) of a given file reference
        /// </summary>
        /// <param name="xLocation">A file reference</param>
        /// <returns>The Uri of the file reference, or the Redirect (namespace,localname)</returns>
        [NotNull]
        public Uri GetUri( [NotNull] XElement xLocation )
        {
            if( xLocation == null )
            {
                throw new ArgumentNullException();
            }
            if( xLocation.Parent != _dbTableLocation.XDataTable )
            {
                throw new ArgumentException();
            }

            // RelativeOrAbsolute, because Absolute rows store full paths and the others store
            // relative ones.
            return new Uri( (string)xLocation.Attribute( TabLocationColUri.Name ), UriKind.RelativeOrAbsolute );
        }

        /// <summary>
        /// Get the base location of a given location
        /// </summary>
        /// <param name="xLocation">A file reference</param>
        /// <returns>The base location</returns>
        [CanBeNull]
        public Location? GetBaseLocation( [NotNull] XElement xLocation )
        {
            if( xLocation == null )
            {
                throw new ArgumentNullException();
            }
            if( xLocation.Parent != _dbTableLocation.XDataTable )
            {
                throw new ArgumentException();
            }

            // A missing attribute or an unknown name both give null. Callers read null as "follow
            // basenamespace/baselocalname".
            string result = (string)xLocation.Attribute( TabLocationColBase.Name );
            if( result == null )
            {
                return null;
            }

            Location loc;
            if( !Enum.TryParse( result, out loc ) )
            {
                return null;
            }

            return loc;
        }

        /// <summary>
        /// Get the base namespace of a given location
        /// </summary>
        /// <param name="xLocation">A file reference</param>
        /// <returns>The base namespace</returns>
        [CanBeNull]
        public string GetBaseNamespace( [NotNull] XElement xLocation )
        {
            if( xLocation == null )
            {
                throw new ArgumentNullException();
            }
            if( xLocation.Parent != _dbTableLocation.XDataTable )
            {
                throw new ArgumentException();
            }

            return (string)xLocation.Attribute( TabLocationColBaseNamespace.Name );
        }

        /// <summary>
        /// Get the base localname of a given location
        /// </summary>
        /// <param name="xLocation">A file reference</param>
        /// <returns>The base localname</returns>
        [CanBeNull]
        public string GetBaseLocalName( [NotNull] XElement xLocation )
        {
            if( xLocation == null )
            {
                throw new ArgumentNullException();
            }
            if( xLocation.Parent != _dbTableLocation.XDataTable )
            {
                throw new ArgumentException();
            }

            return (string)xLocation.Attribute( TabLocationColBaseLocalname.Name );
        }

        #endregion


        /// <summary>
        /// Get the absolute path and the filename of a file reference
        /// </summary>
        /// <param name="xLocation">A file reference</param>
        /// <returns>The absolute path</returns>
        [NotNull]
        public UriInfo GetAbsoluteUri( [NotNull] XElement xLocation )
        {
            // Resolves a row by following base references recursively until a row with a fixed
            // base is reached.
            if( xLocation == null )
            {
                throw new ArgumentNullException();
            }

            Uri myUri = GetUri( xLocation );
            Location? myLocation = GetBaseLocation(xLocation);

            if( myLocation != null )
            {
                return GetAbsoluteUri( myLocation.Value, myUri );
            }

            string myNamespace = GetBaseNamespace( xLocation );
            string myLocalname = GetBaseLocalName( xLocation );

            XElement xBaseLocation = SelectLocationFromNamespaceLocalname( myNamespace, myLocalname );
            if( xBaseLocation == null )
            {
                throw new ConstraintException( string.Format( "Database corrupt. namespace='{0}' localname='{1}' must exist in the DB.", myNamespace, myLocalname ) );
            }

            // Each link appends its own relative uri to the resolved base, so a chain of n rows
            // combines n relative paths.
            return GetAbsoluteUri( xBaseLocation ) + myUri;
        }

        #region Visitor pattern design using "public enum Location"

        /// <summary>
        /// Get the absolute path and the filename of a file reference
        /// </summary>
        /// <param name="location"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static UriInfo GetAbsoluteUri( Location location, Uri path = null )
        {
            // Absolute accepts only absolute or null paths, and every other base only relative or
            // null ones. Anything else throws before any folder is resolved.
            if( (location == Location.Absolute) && (path != null) && (!path.IsAbsoluteUri) )
            {
                throw new Exception( "When location is 'Absolute', the path uri must be null or absolute." );
            }

            if( (location != Location.Absolute) && (path != null) && path.IsAbsoluteUri )
            {
                throw new Exception( "When location is not 'Absolute', the path uri must be null or relative." );
            }

            switch( location )
            {
                case Location.Absolute:
                {
                    if( path == null )
                    {
                        // A null path under Absolute resolves to the current working directory.
                        return new UriInfo( new DirectoryInfo( "." ) );
                    }

                    return new UriInfo( path );
                }

                case Location.StartupPath:
                {
                    var file = new FileInfo( Assembly.GetEntryAssembly().Location );
                    // The trailing separator makes the folder a directory Uri. Without it,
                    // combining with a relative path would replace the last folder segment instead
                    // of appending to it.
                    var uriStartupPath = new Uri( file.DirectoryName + Path.DirectorySeparatorChar );

                    if( path != null )
                    {
                        uriStartupPath = new Uri( uriStartupPath, path );
                    }

                    return new UriInfo( uriStartupPath );
                }

                case Location.LocalApplicationData:
                {
                    string dirPath = new DirectoryInfo( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ) ).FullName + Path.DirectorySeparatorChar;

                    var uriPath = new Uri( dirPath );
                    if( path != null )
                    {
                        uriPath = new Uri( uriPath, path );
                    }

                    return new UriInfo( uriPath );
                }

                case Location.CurrentUserDocuments:
                {
                    string dirPath = new DirectoryInfo( Environment.GetFolderPath( Environment.SpecialFolder.Personal ) ).FullName + Path.DirectorySeparatorChar;

                    var uriPath = new Uri( dirPath );
                    if( path != null )
                    {
                        uriPath = new Uri( uriPath, path );
                    }

                    return new UriInfo( uriPath );
                }

                case Location.CurrentUserProfile:
                {
                    string dirPath = new DirectoryInfo( Environment.GetFolderPath( Environment.SpecialFolder.UserProfile ) ).FullName + Path.DirectorySeparatorChar;

                    var uriPath = new Uri( dirPath );
                    if( path != null )
                    {
                        uriPath = new Uri( uriPath, path );
                    }

                    return new UriInfo( uriPath );
                }
                case Location.CommonDocuments:
                {
                    string dirPath = new DirectoryInfo( Environment.GetFolderPath( Environment.SpecialFolder.CommonDocuments ) ).FullName + Path.DirectorySeparatorChar;

                    var uriPath = new Uri( dirPath );
                    if( path != null )
                    {
                        uriPath = new Uri( uriPath, path );
                    }

                    return new UriInfo( uriPath );
                }

                case Location.TempDirectory:
                {
                    var uriPath = new Uri( new DirectoryInfo( Path.GetTempPath() ).FullName );

                    if( path != null )
                    {
                        uriPath = new Uri( uriPath, path );
                    }

                    return new UriInfo( uriPath );
                }

                case Location.NewTempDirectory:
                {
                    // GetTempFileName creates a new empty file with a unique name. The file is
                    // replaced by a folder of that name, whose path, with a separator added, is used.
                    string tempName = Path.GetTempFileName();
                    File.Delete( tempName );
                    Directory.CreateDirectory( tempName );
                    string dirPath = new DirectoryInfo( tempName ).FullName + Path.DirectorySeparatorChar;

                    var uriPath = new Uri( dirPath );
                    if( path != null )
                    {
                        uriPath = new Uri( uriPath, path );
                    }

                    return new UriInfo( uriPath );
                }

                case Location.NewTempFile:
                {
                    // Each call creates a new unique empty file in the temp folder and returns its
                    // path.
                    var uriPath = new Uri( new FileInfo( Path.GetTempFileName() ).FullName );

                    if( path != null )
                    {
                        uriPath = new Uri( uriPath, path );
                    }

                    return new UriInfo( uriPath );
                }

                default:
                {
                    // Any Location value without a case here lands in this branch.
                    throw new Exception( string.Format( "Unknown location type; FileLocation.Location.{0} not managed by the method GetBaseLocation( Location location )", location ) );
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes the current table, including the rows fixed in the constructor, to the file the
        /// manager is bound to.
        /// </summary>
        public void Save()
        {
            _dbManager.Save();
        }
    }
}
