namespace DbEmbedded
{
  /// <summary>
  /// An object of the catalogue found by its OID: role, tablespace, database, schema, sequence,
  /// table or constraint.
  /// </summary>
  public interface IDbObject
  {
  }
}
