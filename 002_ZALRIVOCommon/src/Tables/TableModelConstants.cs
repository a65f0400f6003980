namespace ZALRIVO.Common.Tables
{
    /// <summary>
    /// Shared path constants, so models that split or join element paths agree on one separator.
    /// </summary>
    public static class TableModelConstants
    {
        /// <summary>
        /// Defines the separator used to delimit elements of a path as used by some table models.
        /// </summary>
        public static readonly char ElementPathSeparator = '\\';

        /// <summary>
        /// Defines the same separator as <see cref="TableModelConstants.ElementPathSeparator"/>,
        /// but exposed as a string because it is often useful to do so, e.g. <code>aPath.Split(someString)</code>
        /// </summary>
        public static readonly string ElementPathSeparatorString = ElementPathSeparator.ToString();

    } // TableModelConstants
}
