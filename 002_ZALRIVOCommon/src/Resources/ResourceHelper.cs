/*
 * Finds embedded manifest resources by a case-insensitive suffix match on their names, and returns
 * them as a stream, a byte array or a string. The byte and string readers both go through the
 * Type-based OpenStream. All three therefore follow the same rules: the first matching name in
 * manifest order wins, and no match gives null rather than an exception.
 */
namespace ZALRIVO.Common.Resources
{
  using System;
  using System.IO;
  using System.Reflection;

  public static class ResourceHelper
  {
    #region OpenStream

    public static Stream OpenStream( Assembly assembly, string resourceName )
    {
      string[] resources = assembly.GetManifestResourceNames();
      foreach ( string curResource in resources )
      {
        // This is a suffix match, so "Logo.png" finds "App.Images.Logo.png" but also
        // "App.Images.SmallLogo.png"; whichever the manifest lists first is opened.
        if ( curResource.EndsWith( resourceName, StringComparison.InvariantCultureIgnoreCase ) )
        {
          return assembly.GetManifestResourceStream( curResource );
        }
      }

      return null;
    }

    public static Stream OpenStream( Type type, string resourceName )
    {
      // The search covers the assembly that defines the given type; a null assembly is handled
      // like a missing resource.
      Assembly assembly = Assembly.GetAssembly( type );
      if ( assembly != null )
      {
        string[] resources = assembly.GetManifestResourceNames();
        foreach ( string curResource in resources )
        {
          if ( curResource.EndsWith( resourceName, StringComparison.InvariantCultureIgnoreCase ) )
          {
            return assembly.GetManifestResourceStream( curResource );
          }
        }
      }

      return null;
    }

    #endregion

    #region GetBytes

    public static byte[] GetBytes( Type type, string resourceName )
    {
      using ( Stream stream = OpenStream( type, resourceName ) )
      {
        if ( stream == null )
        {
          return null;
        }

        using ( var mem = new MemoryStream() )
        {
          const int bufferSize = 4096;
          var buffer = new byte[bufferSize];
          int count = 0;
          int readByteCount;
          // Reads in chunks of up to 4096 bytes until Read returns 0, always filling from offset 0
          // because count stays 0. For example, a 10000-byte resource may arrive as 4096, 4096 and
          // 1808 bytes.
          while ( ( readByteCount = stream.Read(buffer, count, bufferSize) ) > 0 )
          {
            mem.Write(buffer, 0, readByteCount);
          }

          return mem.ToArray();
        }
      }
    }

    #endregion

    #region GetString

    public static string GetString( Type type, string resourceName )
    {
      Stream stream = OpenStream( type, resourceName );
      if ( stream != null )
      {
        // Disposing the reader also closes the resource stream. The text is decoded with
        // StreamReader's default UTF-8 handling and byte-order-mark detection.
        using ( var reader = new StreamReader( stream ) )
        {
          return reader.ReadToEnd();
        }
      }

      return null;
    }

    #endregion
  }
}
