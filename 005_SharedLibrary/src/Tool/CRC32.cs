/*
 * Computes a CRC-32 checksum through the HashAlgorithm interface, using a 256-entry lookup table
 * built for the chosen polynomial. Tables live in a static dictionary keyed by polynomial, so
 * every instance with the same polynomial shares one array. Each instance keeps a running register
 * that starts at 0xffffffff. HashCore folds every byte into the register, and HashFinal inverts it
 * and turns it into four bytes. Initialize puts the start value back so the instance can hash
 * again.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SharedLibrary.Tool
{
    /// <summary>
    /// CRC32計算クラス
    /// </summary>
    public class CRC32 : System.Security.Cryptography.HashAlgorithm
    {

        /// <summary>
        /// 標準の多項式
        /// </summary>
        public const UInt32 DefaultCsPolynomial = 0xedb88320;

        /// <summary>
        /// (IEEE IEEE802.3)の多項式
        /// </summary>
        public const UInt32 Ieee8023Polynomial = 0x04c11db7;


        /// <summary>
        /// CRCテーブル
        /// </summary>
        private static readonly Dictionary<UInt32, UInt32[]> CrcTables = new Dictionary<UInt32, UInt32[]>();


        /// <summary>
        /// CRCテーブルの取得
        /// </summary>
        /// <param name="polynomial">多項式</param>
        /// <returns>テーブル</returns>
        public static UInt32[] GetCrcTable(UInt32 polynomial)
        {
            UInt32[] crcTable;
            // The first request for a polynomial builds its table and stores it. Later requests
            // get the same array instance, so writing into a returned table changes the result of
            // every CRC32 that uses that polynomial.
            if (!CrcTables.TryGetValue(polynomial, out crcTable))
            {
                //テーブルの作成
                crcTable = BuildCrc32Table(polynomial);
                //保存用のテーブルに保存しておく
                CrcTables.Add(polynomial, crcTable);
            }

            return crcTable;
        }

        /// <summary>
        /// CRCテーブルの構築.
        /// </summary>
        /// <param name="polynomial">多項式</param>
        /// <returns>構築終了したテーブル</returns>
        public static UInt32[] BuildCrc32Table(UInt32 polynomial)
        {
            // 2 << 7 is 256, one entry for each possible byte value.
            UInt32[] retTable = new UInt32[2 << 7];
            //256のパターンそれぞれについて
            for (UInt32 variationKey = 0; variationKey < 256; variationKey++)
            {
                // Each entry is the byte value shifted right eight times, with the polynomial
                // XORed in whenever the bit shifted out is 1. For example, entry 128 shifts down
                // to 1 over seven plain steps, and the eighth step yields the polynomial itself.
                UInt32 checkKey = variationKey;
                //8bitそれぞれの操作
                for (UInt32 shiftKey = 8; 0 < shiftKey; shiftKey--)
                {
                    //操作対象のkeyの最下位ビットが 1 ならば
                    if ((checkKey & 0x1) == 0x1)
                    {
                        //keyを右bitシフトしてPolynomialとの排他的論理和
                        checkKey = (checkKey >> 1) ^ polynomial;
                    }
                    //keyの最下位ビットが 0 ならば
                    else
                    {
                        //右bitシフトのみ
                        checkKey >>= 1;
                    }

                    // Written on every inner pass, but only the value after the eighth step
                    // remains.
                    retTable[variationKey] = checkKey;
                }
            }

            return retTable;
        }



        /// <summary>
        /// CRCの計算
        /// </summary>
        private UInt32 _crc;


        /// <summary>
        /// CRCテーブル
        /// </summary>
        private readonly UInt32[] _crcTable; 

        /// <summary>
        /// 多項式
        /// </summary>
        public readonly UInt32 Polynomial;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CRC32()
            : this(DefaultCsPolynomial)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="polynomial">多項式</param>
        public CRC32(UInt32 polynomial)
        {
            // All ones is the starting register, and Initialize resets to the same value.
            this._crc       = 0xffffffff;
            this.Polynomial = polynomial;
            this._crcTable  = GetCrcTable(this.Polynomial);
            // Makes HashSize report 32 bits, matching the four bytes HashFinal returns.
            this.HashSizeValue = 32;
        }

        /// <summary>
        /// インスタンスの作成
        /// </summary>
        /// <returns>作成したインスタンス</returns>
        public static new System.Security.Cryptography.HashAlgorithm Create()
        {
            return new CRC32();
        }

        /// <summary>
        /// インスタンスの作成
        /// </summary>
        /// <param name="hashName">ハッシュネーム(ここに"SharedLibrary.Tool.CRC32"とでも入力していれば良い)</param>
        /// <returns>作成したインスタンス</returns>
        public static new System.Security.Cryptography.HashAlgorithm Create(string hashName)
        {
            // hashName is not read, and the result always uses DefaultCsPolynomial.
            return new CRC32();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            //初期化
            this._crc = 0xffffffff; 
        }

        /// <summary>
        /// 追加
        /// </summary>
        /// <param name="array">配列</param>
        /// <param name="ibStart">始め</param>
        /// <param name="cbSize">大きさ</param>
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (Int32 index = ibStart; index < ibStart + cbSize; index++)
            {
                // The low byte of the register XOR the input byte picks a table entry, which is
                // XORed with the register shifted right by 8. Only array[ibStart] through
                // array[ibStart + cbSize - 1] is read, and a cbSize of 0 leaves the register
                // unchanged.
                this._crc = (this._crcTable[(Int32)((this._crc & 0xFF) ^ array[index])] ^ this._crc >> 8);
            }
        }

        /// <summary>
        /// 終了
        /// </summary>
        /// <returns>ハッシュ</returns>
        protected override Byte[] HashFinal()
        {
            //CRCを一時保存
            this._crc ^= 0xffffffff;
            // After the final inversion, BitConverter lays the value out in the machine's byte
            // order. With DefaultCsPolynomial the ASCII text 123456789 gives 0xCBF43926, which a
            // little-endian machine returns as 26 39 F4 CB.
            this.HashValue = System.BitConverter.GetBytes(this._crc);

            return this.HashValue;
        }

        /// <summary>
        /// クリア
        /// </summary>
        public void Clear()
        {
            //保存しているすべてのテーブルを破棄
            CrcTables.Clear();
            //初期化
            this._crc = 0xffffffff;
        }

    }
}
