/*
 * Pairs one architecture name with a set of instruction-set names and converts it to and from text
 * such as "x86-32/64". Both property setters check each name against RegName and throw
 * FormatException before storing anything, and the constructor goes through them. So every
 * constructed instance has a non-empty architecture and a non-empty, duplicate-free, sorted
 * instruction-set array. TryParse splits a string with RegCode and builds the instance, turning
 * constructor failures into false, and Parse wraps it. Current and CurrentAndCompatible build x86
 * values from the OS bitness, which IsSupportedBy can compare against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SharedLibrary.Tool
{
    /// <summary>
    /// アーキテクチャと命令セットの組を表す。
    /// </summary>
    public class ArchitectureInstructionSet
    {
        #region スタティックメンバ

        /// <summary>
        /// 名前に使える有効な文字を判定するための正規表現を表す。
        /// </summary>
        public static readonly Regex RegName = new Regex(@"^[\w]+$");

        /// <summary>
        /// 表現の正規化に使用する正規表現を表す。
        /// </summary>
        public static readonly Regex RegCode = new Regex(@"^([\w]+)-([\w]+)(/([\w]+))*$");

        #endregion

        #region フィールド

        /// <summary>
        /// <see cref="InstructionSets" />プロパティの値を保持する。
        /// </summary>
        private string[] _instructionSets;

        /// <summary>
        /// <see cref="Architecture" />プロパティの値を保持する。
        /// </summary>
        private string _architecture;

        #endregion

        #region プロパティ

        /// <summary>
        /// 命令セットのリストを取得または設定する。
        /// </summary>
        public string[] InstructionSets
        {
            get { return _instructionSets; }
            set
            {
                // An empty array is rejected here, while a null array throws
                // NullReferenceException from reading Length rather than FormatException.
                if (value.Length == 0)
                    throw new FormatException();

                // Holds the names accepted so far. List.Contains uses ordinal, case-sensitive
                // equality, so "64" twice fails but "sse" and "SSE" are both accepted.
                var used = new List<string>();
                foreach (var item in value)
                {
                    if (string.IsNullOrEmpty(item))
                        throw new FormatException();
                    if (used.Contains(item))
                        throw new FormatException();
                    if (!RegName.IsMatch(item))
                        throw new FormatException();

                    used.Add(item);
                }
                // Stored only after every element passes, so a rejected assignment keeps the
                // previous array. Sorting turns { "64", "32" } into { "32", "64" }, which keeps
                // ToString output the same whatever order the names were given in.
                _instructionSets = value.OrderBy(s => s).ToArray();
            }
        }

        /// <summary>
        /// アーキテクチャを取得または設定する。
        /// </summary>
        public string Architecture
        {
            get { return _architecture; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new FormatException();
                if (!RegName.IsMatch(value))
                    throw new FormatException();

                _architecture = value;
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// 値を指定してインスタンスを作成する。
        /// </summary>
        /// <param name="architecture">アーキテクチャを指定する。</param>
        /// <param name="instructionSets">命令セットのリストを指定する。</param>
        public ArchitectureInstructionSet(string architecture, params string[] instructionSets)
        {
            Architecture = architecture;
            InstructionSets = instructionSets;
        }

        #endregion

        #region スタティックメンバ

        /// <summary>
        /// 指定した文字列をArchitectureInstructionSetに変換することを試みる。
        /// </summary>
        /// <param name="s">変換する文字列を指定する。</param>
        /// <param name="architectureInstructionSet">変換先のインスタンスを指定する。</param>
        /// <returns>成否を返す。</returns>
        public static bool TryParse(string s, out ArchitectureInstructionSet architectureInstructionSet)
        {
            // A null s makes Regex.Match throw ArgumentNullException here, outside the try block,
            // so TryParse throws instead of returning false.
            var m = RegCode.Match(s);
            if (!m.Success)
            {
                architectureInstructionSet = null;
                return false;
            }

            // For "x86-32/64", group 1 is "x86", group 2 is "32" and group 4 captures "64", so the
            // array is { "32", "64" }. For "x86-64", group 4 has no captures and the array is {
            // "64" }.
            var instractionSets = new string[1 + m.Groups[4].Captures.Count];
            instractionSets[0] = m.Groups[2].Value;
            for (int i = 0; i < m.Groups[4].Captures.Count; ++i)
                instractionSets[i + 1] = m.Groups[4].Captures[i].Value;

            // RegCode does not reject repeated names, so "x86-64/64" matches but makes the setter
            // throw. The catch returns false for that case.
            try
            {
                architectureInstructionSet = new ArchitectureInstructionSet(m.Groups[1].Value, instractionSets);
                return true;
            }
            catch
            {
                architectureInstructionSet = null;
                return false;
            }
        }

        /// <summary>
        /// 指定した文字列をArchitectureInstructionSetに変換する。
        /// </summary>
        /// <param name="s">変換する文字列を指定する。</param>
        /// <returns>変換し終えたインスタンスを返す。</returns>
        public static ArchitectureInstructionSet Parse(string s)
        {
            ArchitectureInstructionSet architectureInstructionSet;
            if (TryParse(s, out architectureInstructionSet))
                return architectureInstructionSet;

            throw new FormatException();
        }

        /// <summary>
        /// 現在のアーキテクチャと命令セットの組を表すインスタンスを作成する。
        /// </summary>
        /// <returns>作成したインスタンスを返す。</returns>
        public static ArchitectureInstructionSet Current()
        {
            // Only the OS bitness is checked, not the process bitness, and the architecture is
            // always "x86".
            return Environment.Is64BitOperatingSystem
                ? new ArchitectureInstructionSet(@"x86", new[] { @"64" })
                : new ArchitectureInstructionSet(@"x86", new[] { @"32" });
        }

        /// <summary>
        /// 現在のアーキテクチャと互換性のあるアーキテクチャと命令セットの組を表すインスタンスを作成する。
        /// </summary>
        /// <returns>作成したインスタンスを返す。</returns>
        public static ArchitectureInstructionSet CurrentAndCompatible()
        {
            return Environment.Is64BitOperatingSystem
                ? new ArchitectureInstructionSet(@"x86", new[] { @"32", @"64" })
                : new ArchitectureInstructionSet(@"x86", new[] { @"32" });
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 命令セットが指定したアーキテクチャまたは命令セットで動作可能かどうかを判定する。
        /// </summary>
        /// <param name="targetSystem">互換性を判定する対象のアーキテクチャまたは命令セットを指定する。</param>
        /// <returns>対象のアーキテクチャ上で動作可能な場合<c>true</c>、そうでない場合<c>false</c></returns>
        public bool IsSupportedBy(ArchitectureInstructionSet targetSystem)
        {
            // Both comparisons ignore case using the invariant culture. Example: "x86-32" is
            // supported by "x86-32/64" because "32" is in the target. "x86-32/64" is not supported
            // by "x86-32" because "64" is missing.
            return _architecture.Equals(targetSystem._architecture, StringComparison.OrdinalIgnoreCase)
                && _instructionSets.All(architecture => targetSystem._instructionSets.Contains(architecture, StringComparer.Create(CultureInfo.InvariantCulture, true)));
        }

        #endregion

        public override string ToString()
        {
            // Produces text such as "x86-32/64". Names cannot contain '-' or '/', so Parse can
            // read this output back into an equal pair.
            return string.Format("{0}-{1}", _architecture, string.Join(@"/", _instructionSets));
        }
    }
}
