/*
 * Tests for the embedded XML-backed database. Each test builds a catalogue of role, tablespace,
 * database, schema and tables through a DbManager's Repository, writes rows, and checks them
 * either in memory or after Save and a reload. The reload uses a second DbManager opened on the
 * same file. That second manager shares nothing with the first but the file, so what it finds is
 * what Save wrote. Tests that use files work in a temporary directory that the constructor creates
 * and Dispose deletes with everything in it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DbEmbedded;
using SharedLibrary.IO;
using Xunit;

namespace DbEmbedded.Tests
{
  public class DbEmbeddedTests : IDisposable
  {
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own directory under a
    /// fresh GUID and tests do not share files.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "001-" + Guid.NewGuid().ToString("N"));

    public DbEmbeddedTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    // The catalogue every 008 database starts with: role root, tablespace self, one database with
    // its public schema.
    private static DbSchema CreateSchema(DbManager dbManager, string database, out DbRole role)
    {
      role = dbManager.Repository.AddRole("root", true, true, true, true, true, true, true, null, true, -1, null, null);
      var tablespace = dbManager.Repository.AddTablespace("self", role, null, null);
      return dbManager.Repository.AddDatabase(database, role, tablespace, -1, null, null).AddSchema("public", role, null);
    }

    // A table whose tablespace keeps its data in a file of its own, beside the manager's file.
    private DbTable CreateTableInFile(DbManager dbManager, out DbColumn value)
    {
      // The manager is bound to its own file first, because the tablespace added below keeps its
      // data in a separate file. RefusedTablespaceLeavesItsOwnerRemovable shows that such a
      // tablespace is refused while the manager has no file.
      dbManager.SetUriLocation(new UriInfo(Path.Combine(_dir, "UpdateManager.xml")));
      var role = dbManager.Repository.AddRole("root", true, true, true, true, true, true, true, null, true, -1, null, null);
      var tablespace = dbManager.Repository.AddTablespace("files", role, new UriInfo(Path.Combine(_dir, "Files.xml")));
      var table = dbManager.Repository.AddDatabase("files", role, tablespace, -1, null, null).AddSchema("public", role, null).AddTable("constant", role);
      value = table.AddColumn(255, "value", dbManager.Repository.DataTypeSet.DataType("xs:string"));
      return table;
    }

    [Fact]
    public void RowsSavedToFileAreReadBackAfterLoading()
    {
      var file = Path.Combine(_dir, "AppProperties.xml");
      var dbManager = new DbManager();
      dbManager.SetUriLocation(new UriInfo(file));
      DbRole role;
      var table = CreateSchema(dbManager, "appproperties", out role).AddTable("properties", role);
      var name = table.AddColumn(255, "name", dbManager.Repository.DataTypeSet.DataType("xs:NCName"),
                                 default(DbColumn.DefaultExpressionTypeOption), null, null, true, null);
      var value = table.AddColumn(255, "value", dbManager.Repository.DataTypeSet.DataType("xs:string"),
                                  default(DbColumn.DefaultExpressionTypeOption), null, null, false, null);
      table.AddConstraintPrimary("k_properties", null, null, name);
      table.Insert(name, "Language", value, "de-CH");
      // The Proxy row is given a null value; the last assertion below expects it to come back as a
      // row with no value attribute at all.
      table.Insert(name, "Proxy", value, null);
      dbManager.Save();

      // A second manager opened on the same file rebuilds the catalogue from it, so every lookup
      // below reads what Save wrote, not the objects created above.
      var loaded = new DbManager(new UriInfo(file)).Repository.Database("appproperties").Schema("public").Table("properties");

      // Both rows must be read back, including the one whose value was null.
      Assert.Equal(2, loaded.Select().Count());
      Assert.Equal("de-CH", (string)loaded.Select(loaded.Column("name"), "Language").Single().Attribute("value"));
      Assert.Null(loaded.Select(loaded.Column("name"), "Proxy").Single().Attribute("value"));
    }

    [Fact]
    public void SequenceDefaultNumbersRowsAndGoesOnAfterLoading()
    {
      var file = Path.Combine(_dir, "TextTranslate.xml");
      var dbManager = new DbManager();
      dbManager.SetUriLocation(new UriInfo(file));
      DbRole role;
      var schema = CreateSchema(dbManager, "translate", out role);
      var sequence = schema.AddSequence("seq_trans_entity_id", role, 1, 1, 1, long.MaxValue, 1, false);
      var table = schema.AddTable("trans_entity", role, null);
      table.AddColumn(255, "id", dbManager.Repository.DataTypeSet.DataType("xs:long"),
                      DbColumn.DefaultExpressionTypeOption.NextSequenceFirst, null, sequence, true);
      var idstring = table.AddColumn(255, "idstring", dbManager.Repository.DataTypeSet.DataType("xs:string"),
                                     DbColumn.DefaultExpressionTypeOption.XmlLibrary, null, null, false);
      // The id column takes its default from the sequence, so an insert that gives only idstring
      // gets the next number; the second insert must get exactly one more than the first.
      var first = (long)table.Insert(idstring, "first").Attribute("id");
      Assert.Equal(first + 1, (long)table.Insert(idstring, "second").Attribute("id"));
      dbManager.Save();

      var loaded = new DbManager(new UriInfo(file)).Repository.Database("translate").Schema("public").Table("trans_entity");

      // The reloaded table goes on at first + 2, so the sequence's position was saved with the
      // file rather than starting over. For example, if first is 1, the third row gets 3.
      Assert.Equal(first + 2, (long)loaded.Insert(loaded.Column("idstring"), "third").Attribute("id"));
    }

    [Fact]
    public void CyclingSequenceWrapsAtItsConfiguredBound()
    {
      DbRole role;
      var schema = CreateSchema(new DbManager(), "translate", out role);

      // The ascending sequence is set up at 10 with step 1 and range 1 to 10, so its next value
      // must wrap round to 1 instead of giving 11. The descending one mirrors this at -10 with
      // step -1 and range -10 to -1, and must wrap to -1.
      Assert.Equal(1, schema.AddSequence("up", role, 10, 1, 1, 10, 1, true).NextValue());
      Assert.Equal(-1, schema.AddSequence("down", role, -10, -1, -10, -1, -1, true).NextValue());
    }

    /// <summary>
    /// Each refused value sits just outside its type. 9223372036854775808 is long.MaxValue + 1 and
    /// 2147483648 is int.MaxValue + 1. A date without a time is not an xs:dateTime, 1abc is not an
    /// NCName because it starts with a digit, and CH is shorter than the three characters the
    /// country restriction demands.
    /// </summary>
    [Theory]
    [InlineData("xs:NCName", "Language", true)]
    [InlineData("xs:NCName", "1abc", false)]
    [InlineData("xs:long", "-42", true)]
    [InlineData("xs:long", "12.5", false)]
    [InlineData("xs:long", "9223372036854775808", false)]
    [InlineData("xs:int", "2147483648", false)]
    [InlineData("xs:dateTime", "2024-01-15T10:00:00Z", true)]
    [InlineData("xs:dateTime", "2024-01-15", false)]
    [InlineData("countrytreeletteriso", "CHE", true)]
    [InlineData("countrytreeletteriso", "CH", false)]
    public void InsertChecksValueAgainstXmlSchemaTypeOfColumn(string dataType, string value, bool accepted)
    {
      var dbManager = new DbManager();
      // The restriction UpdateCtrl declares for country codes.
      var countryCode = XElement.Parse("<xs:simpleType name=\"countrytreeletteriso\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:restriction base=\"xs:string\"><xs:length value=\"3\"/></xs:restriction></xs:simpleType>");
      // The last attribute is the xs namespace declaration; removing it leaves name as the only
      // attribute. The element names keep their XML Schema namespace, because LINQ to XML resolved
      // them while parsing.
      countryCode.LastAttribute.Remove();
      dbManager.Repository.AddXmlDataType(countryCode);
      DbRole role;
      var table = CreateSchema(dbManager, "updatemanager", out role).AddTable("constant", role, null, null);
      // The column's type is looked up by name in the repository's type set, which now also holds
      // the country restriction.
      var column = table.AddColumn(255, "value", dbManager.Repository.DataTypeSet.DataType(dataType));

      if (accepted)
        table.Insert(column, value);
      else
        Assert.Throws<ConstraintException>(() => table.Insert(column, value));

      // A refused insert must leave no row behind, so the table holds one row when the value was
      // accepted and none otherwise.
      Assert.Equal(accepted ? 1 : 0, table.Select().Count());
    }

    [Fact]
    public void PrimaryKeyMakesItsColumnRequiredAndIsDeclaredOnce()
    {
      var dbManager = new DbManager();
      DbRole role;
      var table = CreateSchema(dbManager, "mainview", out role).AddTable("constant", role);
      var name = table.AddColumn(255, "name", dbManager.Repository.DataTypeSet.DataType("xs:NCName"));
      var value = table.AddColumn(255, "value", dbManager.Repository.DataTypeSet.DataType("xs:string"));

      table.AddConstraintPrimary("k_constant", null, null, name);

      // Declaring the key makes name required. An insert that gives only value is refused, and a
      // second primary key on the same table is refused too.
      Assert.True(name.NotNull);
      Assert.Throws<ConstraintException>(() => table.Insert(value, "no name"));
      Assert.Throws<ConstraintException>(() => table.AddConstraintPrimary("k_value", null, null, value));
    }

    [Fact]
    public void ColumnPositionsFollowAColumnAddedInFrontAndOneRemoved()
    {
      var dbManager = new DbManager();
      DbRole role;
      var table = CreateSchema(dbManager, "mainview", out role).AddTable("constant", role);
      var name = table.AddColumn(255, "name", dbManager.Repository.DataTypeSet.DataType("xs:NCName"));
      table.AddColumn(255, "value", dbManager.Repository.DataTypeSet.DataType("xs:string"));
      // Position 0 puts id in front of name and value, which were added with 255. Removing name
      // then has to close the gap, so id and value end up at positions 0 and 1 rather than 0 and
      // 2.
      table.AddColumn(0, "id", dbManager.Repository.DataTypeSet.DataType("xs:long"));

      Assert.True(name.Remove());

      Assert.Equal(new[] { "id", "value" }, table.Columns().Select(c => c.Name));
      Assert.Equal(new[] { 0, 1 }, table.Columns().Select(c => (int)c.Position));
    }

    [Fact]
    public void ChangedColumnDefaultIsReadBackAfterLoading()
    {
      var file = Path.Combine(_dir, "MainView.xml");
      var dbManager = new DbManager();
      dbManager.SetUriLocation(new UriInfo(file));
      DbRole role;
      var table = CreateSchema(dbManager, "mainview", out role).AddTable("constant", role);
      var value = table.AddColumn(255, "value", dbManager.Repository.DataTypeSet.DataType("xs:string"));
      // The default is changed after the column was created; the reloaded column must report
      // "none", so Save writes the changed default and not only the one given at creation.
      Assert.True(value.SetDefaultExpressionType(DbColumn.DefaultExpressionTypeOption.Text, "none", null));
      dbManager.Save();

      var loaded = new DbManager(new UriInfo(file)).Repository.Database("mainview").Schema("public").Table("constant");

      Assert.Equal("none", loaded.Column("value").Default);
    }

    [Fact]
    public void RefusedTablespaceLeavesItsOwnerRemovable()
    {
      var dbManager = new DbManager();
      var role = dbManager.Repository.AddRole("root", true, true, true, true, true, true, true, null, true, -1, null, null);

      // A tablespace in its own file needs a manager bound to a file.
      Assert.Throws<ConstraintException>(() => dbManager.Repository.AddTablespace("files", role, new UriInfo(Path.Combine(_dir, "Files.xml"))));

      // The role can still be removed, which shows the refused AddTablespace left nothing behind
      // that depends on it.
      Assert.True(role.Remove());
    }

    [Fact]
    public void TablespaceMovedToFileLeavesOtherLocalDataInManager()
    {
      var file = Path.Combine(_dir, "UpdateManager.xml");
      var dbManager = new DbManager();
      dbManager.SetUriLocation(new UriInfo(file));
      DbRole role;
      var table = CreateSchema(dbManager, "kept", out role).AddTable("constant", role);
      table.Insert(table.AddColumn(255, "value", dbManager.Repository.DataTypeSet.DataType("xs:string")), "stays");
      // This tablespace is created without a location of its own, so at first its data sits in the
      // manager's file like the data of kept.
      var tablespace = dbManager.Repository.AddTablespace("moved", role);
      table = dbManager.Repository.AddDatabase("moved", role, tablespace, -1, null, null).AddSchema("public", role, null).AddTable("constant", role);
      table.Insert(table.AddColumn(255, "value", dbManager.Repository.DataTypeSet.DataType("xs:string")), "moves");

      // Moving this tablespace to its own file must not take the rows of kept with it: after the
      // reload, each of the two tables still holds exactly its one row.
      Assert.True(tablespace.SetLocation(new UriInfo(Path.Combine(_dir, "Moved.xml"))));
      dbManager.Save();

      var loaded = new DbManager(new UriInfo(file)).Repository;
      Assert.Single(loaded.Database("kept").Schema("public").Table("constant").Select());
      Assert.Single(loaded.Database("moved").Schema("public").Table("constant").Select());
    }

    [Fact]
    public void RowsInsertedAfterTablespaceFileMovesAreSaved()
    {
      var dbManager = new DbManager();
      DbColumn value;
      var table = CreateTableInFile(dbManager, out value);

      // The first insert is made after the tablespace file has moved.
      Assert.True(table.Tablespace.SetLocation(new UriInfo(Path.Combine(_dir, "Moved.xml"))));
      table.Insert(value, "in the other file");
      // The second insert is made while the manager is bound to no file. Both rows must still be
      // written by the Save after the manager is bound again, so the reload finds 2 rows.
      Assert.True(dbManager.SetUriLocation(null));
      table.Insert(value, "in the manager");
      dbManager.SetUriLocation(new UriInfo(Path.Combine(_dir, "UpdateManager.xml")));
      dbManager.Save();

      var loaded = new DbManager(new UriInfo(Path.Combine(_dir, "UpdateManager.xml"))).Repository.Database("files").Schema("public").Table("constant");
      Assert.Equal(2, loaded.Select().Count());
    }

    [Fact]
    public void TablespaceFileIsReadBackAfterItsDataShrank()
    {
      var dbManager = new DbManager();
      DbColumn value;
      var table = CreateTableInFile(dbManager, out value);
      // The first Save writes a row to Files.xml. Deleting the row and saving again makes that
      // file's content shorter, and the reload must read the shorter file as an empty table.
      table.Insert(value, "a value that the next save drops");
      dbManager.Save();

      table.Delete(table.Select());
      dbManager.Save();

      var loaded = new DbManager(new UriInfo(Path.Combine(_dir, "UpdateManager.xml"))).Repository.Database("files").Schema("public").Table("constant");
      Assert.Empty(loaded.Select());
    }

    [Fact]
    public void EqualPasswordsOfTwoRolesAreStoredDifferently()
    {
      var repository = new DbManager().Repository;
      var root = repository.AddRole("root", true, true, true, true, true, true, true, "secret", true);
      var admin = repository.AddRole("admin", false, false, false, false, true, false, true, null, true);

      // root was given "secret" when it was created, and admin gets the same password through
      // SetPassword.
      Assert.True(admin.SetPassword("secret"));

      // Even so, the two stored Password values must differ.
      Assert.NotEqual(root.Password, admin.Password);
    }
  }
}
