/*
 * Treats a view element exactly as a table, adding no members.
 */
using System.Xml.Linq;

namespace DbEmbedded
{
  public class DbView : DbTable
  {
    /// <summary>
    /// Hands both arguments unchanged to the table constructor.
    /// </summary>
    public DbView(XElement xDbView, DbSchema parentDbSchema)
      : base(xDbView, parentDbSchema)
    {
    }
  }
}
