using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SharedLibrary.Tool;

namespace SharedLibrary.IO
{
    /// <summary>
    /// Represents a comparison operation that uses specific rules to determine equality of files between two <see cref="UriInfo"/>s.
    /// <para>In addition, this class can evaluate the decisions of the IEqualityComparer.Equals method.</para>
    /// </summary>
    public abstract class FilesComparer : IEqualityComparer, IEqualityComparer<UriInfo>
    {
        /// <summary>
        /// Compare files in binary.
        /// </summary>
        public static FilesComparer Binary
        {
            // Each access returns a new instance, so callers never share comparer state.
            get { return new FilesComparerBinary(); }
        }

        /// <summary>
        /// Compare files only by their sizes and last write times (UTC).
        /// </summary>
        public static FilesComparer SizeAndLastWriteTime
        {
            get { return new FilesComparerSizeAndLastWriteTime(); }
        }

        /// <summary>
        /// Protected so that instances come only from Binary, SizeAndLastWriteTime or other
        /// subclasses.
        /// </summary>
        protected FilesComparer()
        {
        }

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        public abstract new bool Equals(object x, object y);

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> for which a hash code is to be returned.</param>
        public abstract int GetHashCode(object obj);

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        public abstract bool Equals(UriInfo x, UriInfo y);

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="UriInfo"/> for which a hash code is to be returned.</param>
        public abstract int GetHashCode(UriInfo obj);

        /// <summary>
        /// Compare files in binary.
        /// </summary>
        internal class FilesComparerBinary : FilesComparer
        {
            public override bool Equals(object x, object y)
            {
                // Reference equality first, which also makes two nulls equal.
                if (x == y)
                {
                    return true;
                }
                else if (x == null || y == null)
                {
                    return false;
                }
                else if (!(x is UriInfo))
                {
                    // A non-UriInfo on either side falls back to the object's own Equals, so mixed
                    // collections still compare.
                    return x.Equals(y);
                }
                else if (!(y is UriInfo))
                {
                    return y.Equals(x);
                }
                else
                {
                    return Equals((UriInfo)x, (UriInfo)y);
                }
            }

            public override int GetHashCode(object obj)
            {
                // The hash is the object's own, not derived from file content, so two equal files
                // at different locations can hash differently; hashed collections will not group
                // them by content.
                return obj.GetHashCode();
            }

            public override bool Equals(UriInfo x, UriInfo y)
            {
                // Refresh first so that Exists, IsDirectory, Length and times reflect the disk now
                // rather than cached values.
                x.Refresh();
                y.Refresh();

                // A missing item is never equal to anything, even another missing item.
                if (!x.Exists || !y.Exists)
                {
                    return false;
                }

                if (x.IsDirectory && y.IsDirectory)
                {
                    int count = 0;
                    // Only direct children are listed here; subfolders are reached through the
                    // recursive Equals call below.
                    foreach (UriInfo info in x.EnumerateUriInfos((Regex)null, false, false, false))
                    {
                        UriInfo found;

                        if (info.IsDirectory)
                        {
                            // The child name is marked as a directory in the scheme of x so the
                            // counterpart under y resolves as a folder, not as a file of the same
                            // name.
                            found = new UriInfo(y, UriInfo.SetAsDirectory(info.Name, x.SchemeType));
                        }
                        else
                        {
                            found = new UriInfo(y, info.Name);
                        }

                        // Recurses into this comparer, so subfolders use the same binary rule. A
                        // child missing under y fails the Exists check there.
                        if (!Equals(info, found))
                        {
                            return false;
                        }

                        count++;
                    }

                    // Every child of x has a match in y; equal counts then mean y has no extra
                    // entries. Example: x has 3 items all matched, y has 4, so the result is
                    // false.
                    if (count != y.EnumerateUriInfos((Regex)null, false, false, false).Count())
                    {
                        return false;
                    }

                    return true;
                }
                else
                {
                    if (x.IsDirectory || y.IsDirectory)
                    {
                        return false;
                    }

                    // Different sizes can never be equal, so the size check avoids opening either
                    // file.
                    if (x.Length != y.Length)
                    {
                        return false;
                    }

                    System.IO.Stream fs1 = null;
                    System.IO.Stream fs2 = null;

                    try
                    {
                        fs1 = x.OpenRead();
                        fs2 = y.OpenRead();

                        // Both buffers use the size of x so that chunks line up position by
                        // position.
                        byte[] buffer1 = new byte[x.BufferSize];
                        byte[] buffer2 = new byte[x.BufferSize];

                        long size = 0;
                        // The loop ends on a zero-length read. The bound of size <= Length also
                        // stops it if a file keeps growing while being read.
                        while (size <= x.Length)
                        {
                            int length1 = fs1.ReadFull(buffer1);
                            int length2 = fs2.ReadFull(buffer2);

                            // Reads may return fewer bytes than asked, so each buffer is filled
                            // until full or the end of its stream before the counts are compared.
                            if (length1 != length2)
                            {
                                return false;
                            }

                            size += length1;

                            if (length1 == 0)
                            {
                                break;
                            }
                            else
                            {
                                for (int i = 0; i < length1; i++)
                                {
                                    if (buffer1[i] != buffer2[i])
                                    {
                                        return false;
                                    }
                                }
                            }
                        }

                        // Catches a file that shrank or grew after Length was read: bytes read
                        // must match the size recorded at refresh.
                        if (size != x.Length)
                        {
                            return false;
                        }
                    }
                    finally
                    {
                        // Close both streams even when a difference returns early or opening y
                        // throws after x was opened.
                        if (fs1 != null)
                        {
                            fs1.Close();
                        }

                        if (fs2 != null)
                        {
                            fs2.Close();
                        }
                    }

                    return true;
                }
            }

            public override int GetHashCode(UriInfo obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Compare files only by their sizes and last write times (UTC).
        /// </summary>
        internal class FilesComparerSizeAndLastWriteTime : FilesComparer
        {
            public override bool Equals(object x, object y)
            {
                if (x == y)
                {
                    return true;
                }
                else if (x == null || y == null)
                {
                    return false;
                }
                else if (!(x is UriInfo))
                {
                    return x.Equals(y);
                }
                else if (!(y is UriInfo))
                {
                    return y.Equals(x);
                }
                else
                {
                    return Equals((UriInfo)x, (UriInfo)y);
                }
            }

            public override int GetHashCode(object obj)
            {
                return obj.GetHashCode();
            }

            public override bool Equals(UriInfo x, UriInfo y)
            {
                x.Refresh();
                y.Refresh();

                if (!x.Exists || !y.Exists)
                {
                    return false;
                }

                if (x.IsDirectory && y.IsDirectory)
                {
                    int count = 0;
                    // The same walk as the binary comparer, but children are compared only by size
                    // and time.
                    foreach (UriInfo info in x.EnumerateUriInfos((Regex)null, false, false, false))
                    {
                        UriInfo found;

                        if (info.IsDirectory)
                        {
                            found = new UriInfo(y, UriInfo.SetAsDirectory(info.Name, x.SchemeType));
                        }
                        else
                        {
                            found = new UriInfo(y, info.Name);
                        }

                        if (!Equals(info, found))
                        {
                            return false;
                        }

                        count++;
                    }

                    if (count != y.EnumerateUriInfos((Regex)null, false, false, false).Count())
                    {
                        return false;
                    }

                    return true;
                }
                else
                {
                    if (x.IsDirectory || y.IsDirectory)
                    {
                        return false;
                    }

                    if (x.Length != y.Length)
                    {
                        return false;
                    }

                    // The time is compared only when both sides support it; otherwise equal size
                    // alone counts as equal. Times are in UTC so time zones do not cause a
                    // mismatch.
                    if (x.IsLastWriteTimeSupported && y.IsLastWriteTimeSupported && x.LastWriteTimeUtc != y.LastWriteTimeUtc)
                    {
                        return false;
                    }

                    return true;
                }
            }

            public override int GetHashCode(UriInfo obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
