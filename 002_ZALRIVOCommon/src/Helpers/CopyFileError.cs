namespace ZALRIVO.Common.Helpers
{
  /// <summary>
  ///   This enumeration describes the different error modes of <see cref="CopyFile"/>.
  /// </summary>
  public enum CopyFileError
  {
    /// <summary>
    ///   Successful execution: no error occurred.
    /// </summary>
    None,

    /// <summary>
    ///   An unknown exception was caught.
    /// </summary>
    Exception,

    /// <summary>
    ///   The destination file already exists.
    /// </summary>
    FileExists,

    /// <summary>
    ///   The source file does not exist.
    /// </summary>
    FileNotFound, 

    /// <summary>
    ///   The source file path was invalid.
    /// </summary>
    InvalidSourceFilePath
  };
}
