namespace UpdateManager.FileFormats.Common
{
    /// <summary>
    /// Zero means no protection.
    /// </summary>
    public enum LibraryProtectionOption
    {
        NoLicense = 0,

        /// <summary>
        /// Encrypted content inside the Fupla Library.
        /// </summary>
        Encrypted = 1,

        /// <summary>
        /// A license is required in order to open content inside the Fupla library.
        /// </summary>
        LicenseRequiered = 2
    }
}
