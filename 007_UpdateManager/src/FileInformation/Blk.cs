/*
 * Reads the header of a block firmware file and exposes its fields as read-only properties. The
 * constructor first checks a four-byte magic pattern and reads a big-endian block size. It then
 * walks the header as a run of little-endian tag, length and value fields, filling one property
 * per known tag and skipping the rest. Every bad length, missing terminator, unreadable value or
 * repeated field throws, so only a file whose whole header block parses yields a Blk.
 * ParseDirectory sends each file of a directory tree through the shared factory in FileInformation
 * and keeps the Blk results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharedLibrary.IO;
using SharedLibrary.Tool;
using UpdateManager.FileFormats.Common;

namespace FileInformation
{
    public class Blk : FileInformation
    {
        /// <summary>
        /// Each header field starts with one of these values as a little-endian uint32, cast
        /// straight into this enum. A tag with no named member therefore falls into the
        /// constructor's default branch, where it is skipped by its length.
        /// </summary>
        public enum BlockHeaderFieldType : int
        {
            /// <summary>
            /// \000\000\000\000 terminator
            /// </summary>
            None = 0,
            /// <summary>
            /// Name of the FW (!! including a \000 terminator)
            /// </summary>
            ModuleName = 1,
            /// <summary>
            /// Length follow uint32 and uint32 Crc of the FW code
            ///length = 4 or 8
            ///
            ///If length=8 block is an "extended block" and Size is uint64 wirten on two uint32 (with the uint32 crc)
            /// </summary>
            SizeCrc = 2,
            /// <summary>
            /// system type frame name (!! including a \000 terminator) ; this is the old T1/T3 MOBIL code sys type ("AMC2_OS","AMC2_BT","MOBIL","MOBIL_USB","RFID_T1","RFID_T1_USB","TCAM") or old CAS "CASUSB"
            ///Field length = [1; inifinite[
            /// </summary>
            SysType = 3,
            /// <summary>
            /// FW revision (including terminator) "V.3A.2" also used with CAS code
            ///Field length = [1; inifinite[
            /// </summary>
            FwVersion = 4,
            /// <summary>
            /// Including terminator
            ///length = 20 : Date including terminator = 20 bytes. Form +"01.11.2010/11:56:44" + 0
            /// </summary>
            Date = 5,
            /// <summary>
            /// FW configured by (Name and surname may be...)
            ///field length[1; inifinite[
            /// </summary>
            CreatorName = 6,
            /// <summary>
            /// Now used in the MOBIL1 and MOBIL2 T and R range : "T1;T3;R1;R3"
            ///WARNING  : ModuleType renamed MiddlewareType in AMC2 T3, "T3(int8 id) ; Da5Com(int8 id)" formatted.
            /// </summary>
            ModuleType = 7,
            /// <summary>
            /// Now used by CAS code (WARNING CAS2.1 "MiddleWareType" renamed  "FirmwareConnexion")
            /// </summary>
            FirmwareType = 8,
            /// <summary>
            /// CAS2.9
            ///
            ///List of PCD module Id. used for MiddleWare
            /// </summary>
            ModuleId = 9,

            Max = 0xFFFFFFF
        }

        /// <summary>
        /// The FirmwareType field's uint32 is cast into this enum without checking it against the
        /// named members. The constructor uses Na to mark that the field has not been read yet.
        /// </summary>
        public enum FwTypeOption : uint
        {
            Blk = 0,
            Elf = 1,
            Na = 0xFFFFFFFF
        }

        /// <summary>
        /// GetFileInformation in FileInformation looks this property up by name through reflection
        /// and reads it as a static value; renaming it makes that scan throw ApplicationException.
        /// Extensions are matched case-insensitively there, so ".BLK" also selects this type.
        /// </summary>
        public static string[] FileExtensionSupported
        {
            get
            {
                return new string[]{".blk"};
            }
        }

        /// <summary>
        /// Every file of the tree, subdirectories included, with a supported extension that reads
        /// as a Blk; a file that does not read is skipped.
        /// </summary>
        public static Blk[] ParseDirectory(UriInfo directory)
        {
            // For a .blk file that does not parse as Blk, GetFileInformation goes on to try the
            // other derived types. OfType<Blk> drops those other results, and the nulls for files
            // that no type could read.
            return directory.EnumerateFileUriInfos(true, false).Where(f => FileExtensionSupported.Contains(f.Extension, StringComparer.OrdinalIgnoreCase)).Select(GetFileInformation).OfType<Blk>().ToArray();
        }

        /// <summary>
        /// Holds the first four bytes exactly as read. The constructor throws unless they match the
        /// expected pattern, so every constructed instance holds that pattern.
        /// </summary>
        public byte[] MagicPattern { get; private set; }
        /// <summary>
        /// skip Magicpattern(4), Blocktype(4) and Blocksize(4)
        /// Starts at: 12 (0x0C)
        /// Length: BlockSize
        /// </summary>
        public uint BlockSize { get; private set; }
        public string ModuleName { get; private set; }
        /// <summary>
        /// Stays 0 when the header has no SizeCrc field, or only its 4-byte form, which carries a
        /// CRC and no size.
        /// </summary>
        public uint FwSize { get; private set; }
        public uint FwCrc { get; private set; }
        public string SystemType { get; private set; }
        public string FwVersionString { get; private set; }
        /// <summary>
        /// Null when the header has no FwVersion field; otherwise the constructor guarantees a
        /// value above VersionEx.Zero.
        /// </summary>
        public VersionEx FwVersion { get; private set; }
        /// <summary>
        /// Taken from the parity of FwVersion.Minor: even means Release, odd means Alpha.
        /// </summary>
        public DevelopmentStatus FwVersionDevelopmentStatus { get; private set; }
        /// <summary>
        /// Left at default(DateTime) when the header has no Date field; the constructor uses Ticks
        /// == 0 to tell a first Date field from a repeated one.
        /// </summary>
        public DateTime FwDate { get; private set; }
        public string CreatorName { get; private set; }
        public string ModuleType { get; private set; }
        /// <summary>
        /// Na when the header carries no FirmwareType field.
        /// </summary>
        public FwTypeOption FwType { get; private set; }
        /// <summary>
        /// Multiple use of the same ID are not yet supported.
        /// </summary>
        public ushort[] ModuleTargetId { get; private set; }

        /// <summary>
        /// Any format violation throws an Exception whose message starts with the file name; errors
        /// from the stream reader propagate unchanged.
        /// </summary>
        public Blk(UriInfo file)
            : base(file)
        {
            // The file length is read once and bounds both the header block and the firmware size
            // declared in SizeCrc.
            var lfileLength = file.Length;
            // Na must be set before the field loop, because the FirmwareType case compares against
            // it to detect the first occurrence.
            this.FwType = FwTypeOption.Na;
            // Encoding.Default is the system ANSI code page, not UTF-8; header strings are decoded
            // with it.
            var encodingDefault = System.Text.Encoding.Default;

            using (var stream = file.OpenRead())
            {
                try
                {
                    // The magic pattern and the block size are read big-endian; the reader
                    // switches to little-endian before the tagged fields.
                    using (var fileReaderL = new BinaryStream(stream, ByteEndianess.BigEndian))
                    {
                        // test Magic pattern
                        this.MagicPattern = fileReaderL.ReadBytes(4);
                        // Any mismatch in the four bytes rejects the file before anything else is
                        // read.
                        if (this.MagicPattern[0] != 0x88 || this.MagicPattern[1] != 0x88 ||
                            this.MagicPattern[2] != 0x88 || this.MagicPattern[3] != 0x00)
                            throw new Exception(file.Name + ": Magic Pattern not match");
                        // The tagged fields lie between offset 8 and offset BlockSize + 8, so the
                        // file must be at least that long. For example, BlockSize 100 needs a file
                        // of at least 108 bytes.
                        this.BlockSize = fileReaderL.ReadUInt32();
                        if (this.BlockSize + 8u > lfileLength)
                            throw new Exception(file.Name + ": Block size out of file size range");
                        fileReaderL.TypeByteEndianess = ByteEndianess.LittleEndian;
                        // Each pass reads a 4-byte tag and a 4-byte length before the value. A new
                        // field starts only while Position is below BlockSize + 4. The per-field
                        // checks keep every value ending at or before offset BlockSize + 8.
                        while (fileReaderL.Position < this.BlockSize + 4u)
                        {
                            var lField = (BlockHeaderFieldType)fileReaderL.ReadUInt32();
                            int lLength;
                            string lString;
                            switch (lField)
                            {
                                case BlockHeaderFieldType.ModuleName:
                                    lLength = fileReaderL.ReadInt32();
                                    // Position now sits just past the tag and the length, so
                                    // Position + lLength is where the value ends, and subtracting
                                    // 8 gives its end within the block. For example, with
                                    // BlockSize 100 and Position 16, lLength 20 gives 28 and fits,
                                    // while lLength 95 gives 103 and throws. Every case below
                                    // applies the same check.
                                    if (lLength <= 0 || lLength + fileReaderL.Position - 8 > this.BlockSize)
                                        throw new Exception(file.Name + ": ModuleName: Field size out of Block size range");
                                    lString = fileReaderL.ReadString(lLength, encodingDefault);
                                    // The stored length includes the trailing \0, so the last
                                    // decoded char must be \0. TrimEnd(new char[1]) then strips
                                    // every trailing \0, turning "ABC\0\0" into "ABC".
                                    if (lString[lString.Length - 1] != '\0')
                                        throw new Exception(file.Name + ": ModuleName: String need to ended with \\0");
                                    lString = lString.TrimEnd(new char[1]);
                                    // A repeated ModuleName throws whether or not its value
                                    // matches the first one; the two messages only tell those
                                    // cases apart. SysType, FwVersion, Date, CreatorName,
                                    // ModuleType, SizeCrc and FirmwareType follow the same rule.
                                    if (this.ModuleName == null)
                                        this.ModuleName = lString;
                                    else
                                    {
                                        if (this.ModuleName.Equals(lString, StringComparison.Ordinal))
                                            throw new Exception(file.Name +
                                                                ": ModuleName: Field arleady exist with same value");
                                        else
                                            throw new Exception(file.Name +
                                                                ": ModuleName: Field arleady exist with other value");
                                    }
                                    break;

                                case BlockHeaderFieldType.SizeCrc:
                                    lLength = fileReaderL.ReadInt32();
                                    // A length of 8 holds the size and then the CRC; a length of 4
                                    // holds only the CRC, and the size stays 0.
                                    if (lLength != 8 && lLength != 4)
                                        throw new Exception(file.Name + ": SizeCrc: Field size not match known size {4;8}");
                                    if (lLength + fileReaderL.Position - 8 > this.BlockSize)
                                        throw new Exception(file.Name + ": SizeCrc: Field size out of Block size range");

                                    uint lsize = 0;
                                    if (lLength == 8)
                                        lsize = fileReaderL.ReadUInt32();
                                    uint lcrc = fileReaderL.ReadUInt32();
                                    // An FwSize of 0 is what this branch takes to mean that no
                                    // size has been stored yet.
                                    if (this.FwSize == 0)
                                    {
                                        this.FwSize = lsize;
                                        this.FwCrc = lcrc;

                                        // The header and the firmware together must fit in the
                                        // file. For example, BlockSize 100 with FwSize 1000 needs
                                        // at least 1108 bytes.
                                        if ((this.BlockSize + this.FwSize + 8u) > lfileLength)
                                            throw new Exception(file.Name + ": SizeCrc: Firmware size out of file size range");
                                    }
                                    else
                                    {
                                        // A second SizeCrc throws in both branches; the comparison
                                        // only picks the message.
                                        if (lsize != this.FwSize || lcrc != this.FwCrc)
                                            throw new Exception(file.Name +
                                                                ": SizeCrc: Field arleady exist with other value");
                                        else
                                            throw new Exception(file.Name +
                                                                ": SizeCrc: Field arleady exist with same value");
                                    }
                                    break;

                                case BlockHeaderFieldType.SysType:
                                    lLength = fileReaderL.ReadInt32();
                                    // SysType follows the same pattern as ModuleName: the length
                                    // must be positive and fit in the block, the value is
                                    // \0-terminated, and a repeat throws.
                                    if (lLength <= 0 || lLength + fileReaderL.Position - 8 > this.BlockSize)
                                        throw new Exception(file.Name + ": SysType: Field size out of Block size range");
                                    lString = fileReaderL.ReadString(lLength, encodingDefault);
                                    if (lString[lString.Length - 1] != '\0')
                                        throw new Exception(file.Name + ": SysType: String need to ended with \\0");
                                    lString = lString.TrimEnd(new char[1]);
                                    if (this.SystemType == null)
                                        this.SystemType = lString;
                                    else
                                    {
                                        if (this.SystemType.Equals(lString, StringComparison.Ordinal))
                                            throw new Exception(file.Name +
                                                                ": SysType: Field arleady exist with same value");
                                        else
                                            throw new Exception(file.Name +
                                                                ": SysType: Field arleady exist with other value");
                                    }
                                    break;

                                case BlockHeaderFieldType.FwVersion:
                                    lLength = fileReaderL.ReadInt32();
                                    if (lLength <= 0 || lLength + fileReaderL.Position - 8 > this.BlockSize)
                                        throw new Exception(file.Name + ": FwVersion: Field size out of Block size range");
                                    lString = fileReaderL.ReadString(lLength, encodingDefault);
                                    if (lString[lString.Length - 1] != '\0')
                                        throw new Exception(file.Name + ": FwVersion: String need to ended with \\0");
                                    lString = lString.TrimEnd(new char[1]);
                                    if (this.FwVersionString == null)
                                    {
                                        this.FwVersionString = lString;

                                        // The string is first parsed as '.'-separated parts and
                                        // rounded.
                                        this.FwVersion = VersionEx.Parse(this.FwVersionString, '.').Round();
                                        if (this.FwVersion <= VersionEx.Zero)
                                        {
                                            // If the first parse gives zero or less, SearchParse
                                            // gets a second try on the same string, and the file
                                            // is rejected only when both attempts fail.
                                            this.FwVersion = VersionEx.SearchParse(this.FwVersionString).Round();
                                            if (this.FwVersion <= VersionEx.Zero)
                                                throw new Exception($"{file.Name}: FwVersion: Version format unknown '{this.FwVersionString}'");
                                        }

                                        // Minor 4 gives Release and minor 3 gives Alpha.
                                        if (this.FwVersion.Minor % 2 == 0)
                                            this.FwVersionDevelopmentStatus = DevelopmentStatus.Release;
                                        else
                                            this.FwVersionDevelopmentStatus = DevelopmentStatus.Alpha;
                                    }
                                    else
                                    {
                                        if (this.FwVersionString.Equals(lString, StringComparison.Ordinal))
                                            throw new Exception(file.Name +
                                                                ": FwVersion: Field arleady exist with same value");
                                        else
                                            throw new Exception(file.Name +
                                                                ": FwVersion: Field arleady exist with other value");
                                    }
                                    break;

                                case BlockHeaderFieldType.Date:
                                    lLength = fileReaderL.ReadInt32();
                                    // The date is a fixed 19-char "dd.mm.yyyy/hh:mm:ss" plus \0,
                                    // so 20 is the only accepted length.
                                    if (lLength != 20)
                                        throw new Exception(file.Name + ": Date: Field size not match default 20");
                                    if (lLength + fileReaderL.Position - 8 > this.BlockSize)
                                        throw new Exception(file.Name + ": Date: Field size out of Block size range");
                                    lString = fileReaderL.ReadString(lLength, encodingDefault); // Date including terminator = 20 bytes. Form +"01.11.2010/11:56:44" + 0
                                    if (lString[19] != '\0')
                                        throw new Exception(file.Name + ": Date: String need to ended with \\0");
                                    // The separators must sit at indexes 2, 5, 10, 13 and 16. This
                                    // leaves day at 0–1, month at 3–4, year at 6–9, hour at 11–12,
                                    // minute at 14–15 and second at 17–18.
                                    if (lString[2] != '.' || lString[5] != '.' || lString[10] != '/' ||
                                        lString[13] != ':' ||
                                        lString[16] != ':')
                                        throw new Exception(file.Name + ": Date: Format exception 'dd.mm.yyyy/hh:mm:ss");
                                    DateTime lDate;
                                    try
                                    {
                                        // A non-numeric part, or a component out of range such as
                                        // month 13, throws inside int.Parse or DateTime and is
                                        // rethrown below as a format error. The time zone is left
                                        // unspecified.
                                        lDate = new DateTime(int.Parse(lString.Substring(6, 4)),
                                                             int.Parse(lString.Substring(3, 2)),
                                                             int.Parse(lString.Substring(0, 2)),
                                                             int.Parse(lString.Substring(11, 2)),
                                                             int.Parse(lString.Substring(14, 2)),
                                                             int.Parse(lString.Substring(17, 2)),
                                                             DateTimeKind.Unspecified);
                                    }
                                    catch
                                    {
                                        throw new Exception(file.Name + ": Date: Format exception");
                                    }
                                    // An unset DateTime has Ticks 0, which marks the first Date
                                    // field seen.
                                    if (this.FwDate.Ticks == 0)
                                    {
                                        this.FwDate = lDate;
                                    }
                                    else
                                    {
                                        if (this.FwDate.Equals(lDate))
                                            throw new Exception(file.Name + ": Date: Field arleady exist with same value");
                                        else
                                            throw new Exception(file.Name + ": Date: Field arleady exist with other value");
                                    }
                                    break;

                                case BlockHeaderFieldType.CreatorName:
                                    lLength = fileReaderL.ReadInt32();
                                    // CreatorName is validated the same way as the other string
                                    // fields.
                                    if (lLength <= 0 || lLength + fileReaderL.Position - 8 > this.BlockSize)
                                        throw new Exception(file.Name +
                                                            ": CreatorName: Field size out of Block size range");
                                    lString = fileReaderL.ReadString(lLength, encodingDefault);
                                    if (lString[lString.Length - 1] != '\0')
                                        throw new Exception(file.Name +
                                                            ": CreatorName: String need to ended with \\0");
                                    lString = lString.TrimEnd(new char[1]);
                                    if (this.CreatorName == null)
                                        this.CreatorName = lString;
                                    else
                                    {
                                        if (this.CreatorName.Equals(lString, StringComparison.Ordinal))
                                            throw new Exception(file.Name +
                                                                ": CreatorName: Field arleady exist with same value");
                                        else
                                            throw new Exception(file.Name +
                                                                ": CreatorName: Field arleady exist with other value");
                                    }
                                    break;

                                case BlockHeaderFieldType.ModuleType:
                                    lLength = fileReaderL.ReadInt32();
                                    // ModuleType is validated the same way as the other string
                                    // fields.
                                    if (lLength <= 0 || lLength + fileReaderL.Position - 8 > this.BlockSize)
                                        throw new Exception(file.Name +
                                                            ": ModuleType: Field size out of Block size range");
                                    lString = fileReaderL.ReadString(lLength, encodingDefault);
                                    if (lString[lString.Length - 1] != '\0')
                                        throw new Exception(file.Name +
                                                            ": ModuleType: String need to ended with \\0");
                                    lString = lString.TrimEnd(new char[1]);
                                    if (this.ModuleType == null)
                                        this.ModuleType = lString;
                                    else
                                    {
                                        if (this.ModuleType.Equals(lString, StringComparison.Ordinal))
                                            throw new Exception(file.Name +
                                                                ": ModuleType: Field arleady exist with same value");
                                        else
                                            throw new Exception(file.Name +
                                                                ": ModuleType: Field arleady exist with other value");
                                    }
                                    break;

                                case BlockHeaderFieldType.FirmwareType:
                                    lLength = fileReaderL.ReadInt32();
                                    // The value is exactly one uint32, so only length 4 is
                                    // accepted.
                                    if (lLength != 4)
                                        throw new Exception(file.Name + ": FwType: Field size not match default 2");
                                    if (lLength + fileReaderL.Position - 8 > this.BlockSize)
                                        throw new Exception(file.Name + ": FwType: Field size out of Block size range");
                                    uint lfwTypePcdFirm = fileReaderL.ReadUInt32();
                                    if (this.FwType == FwTypeOption.Na)
                                    {
                                        // The raw number is stored as-is, even if it matches no
                                        // named member.
                                        this.FwType = (FwTypeOption)lfwTypePcdFirm;
                                    }
                                    else
                                    {
                                        if (lfwTypePcdFirm == (uint)this.FwType)
                                            throw new Exception(file.Name +
                                                                ": FwType: Field arleady exist with same value");
                                        else
                                            throw new Exception(file.Name +
                                                                ": FwType: Field arleady exist with other value");
                                    }
                                    break;

                                case BlockHeaderFieldType.ModuleId:
                                    lLength = fileReaderL.ReadInt32();
                                    // The value is a ushort count followed by that many ushort
                                    // ids, with padding up to lLength.
                                    if (lLength <= 0 || lLength + fileReaderL.Position - 8 > this.BlockSize)
                                        throw new Exception(file.Name +
                                                            ": ModuleType: Field size out of Block size range");

                                    var nModuleId = fileReaderL.ReadUInt16();
                                    if (nModuleId == 0)
                                        throw new Exception(file.Name + ": ModuleType: Module type list size equal 0");
                                    // lLength must be even and hold the count plus the ids. For
                                    // example, lLength 10 with count 3 needs 8 bytes and passes,
                                    // while count 5 needs 12 and throws.
                                    if ((lLength % 2) != 0 || (nModuleId * 2 + 2) > lLength)
                                        throw new Exception(file.Name +
                                                            ": ModuleType: Module type list size out of Field size range");
                                    var lModuleIds = new List<ushort>();
                                    for (ushort i = 0; i < nModuleId; i++)
                                    {
                                        var lModuleId = fileReaderL.ReadUInt16();
                                        // The same id appearing twice in one list throws.
                                        if (lModuleIds.Contains(lModuleId))
                                            throw new Exception(file.Name +
                                                                ": ModuleType: One module id is many time declared");
                                        lModuleIds.Add(lModuleId);
                                    }
                                    // This loop skips the padding, running lLength/2 − 1 − count
                                    // times. For lLength 10 and count 2, i goes 4 then 3, so two
                                    // ushorts are read; with 2 bytes for the count and 4 for the
                                    // ids, that adds up to all 10 bytes.
                                    for (var i = (ushort)((lLength / 2) - 1); nModuleId < i; i--)
                                        fileReaderL.ReadUInt16();

                                    // Unlike the other fields, a second ModuleId field does not
                                    // throw; its list replaces the earlier one.
                                    ModuleTargetId = lModuleIds.ToArray();
                                    break;

                                case BlockHeaderFieldType.None:
                                    // Tag 0 still needs a positive length that fits in the block,
                                    // and is then skipped unread.
                                    lLength = fileReaderL.ReadInt32();
                                    if (lLength <= 0 || lLength + fileReaderL.Position - 8 > this.BlockSize)
                                        throw new Exception(file.Name +
                                                            ": Field type '" + BlockHeaderFieldType.None +
                                                            "': Field size out of Block size range");
                                    // The reader seeks past the value when the stream supports it,
                                    // and otherwise reads the bytes and discards them.
                                    if (fileReaderL.CanSeek)
                                        fileReaderL.Seek(lLength, SeekOrigin.Current);
                                    else
                                        fileReaderL.ReadBytes(lLength);
                                    break;

                                default:
                                    lLength = fileReaderL.ReadInt32();
                                    // Unknown tags are checked and skipped exactly like tag 0.
                                    if (lLength <= 0 || lLength + fileReaderL.Position - 8 > this.BlockSize)
                                        throw new Exception(file.Name +
                                                            ": Field type unknown: Field size out of Block size range");
                                    if (fileReaderL.CanSeek)
                                        fileReaderL.Seek(lLength, SeekOrigin.Current);
                                    else
                                        fileReaderL.ReadBytes(lLength);
                                    break;
                            }
                        }

                        // When no ModuleId field was present, callers get an empty array instead
                        // of null.
                        if (this.ModuleTargetId == null)
                            this.ModuleTargetId = new ushort[0];

                        fileReaderL.Close();
                    }
                }
                finally
                {
                    // The stream goes back through file.Close whether parsing finished or threw;
                    // exceptions still reach the caller.
                    file.Close(stream);
                }
            }
        }
    }
}
