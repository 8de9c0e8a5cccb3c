/*
 * Parses a dotted version string into a chain of nodes, one per level. Each node holds the number
 * of its level, an optional letter suffix worth a base-30 value, its depth, and a link up to its
 * parent and down to the next level. The public constructors build the root, and SetVersion
 * recursively builds each lower node from the rest of the string. Comparison walks both chains
 * level by level, while equality and hashing use the dotted ToString form. This means two strings
 * can compare as zero and still be unequal, for example "1.01" and "1.1".
 */
using System;

namespace Telbetec.Utils
{

    internal sealed class VersionInfo : IEquatable<VersionInfo>
    {

        /// <summary>
        /// Both public constructors reject null and also the empty string, throwing
        /// ArgumentNullException in both cases.
        /// </summary>
        public VersionInfo(String versionStr, Boolean supportAlpha)
        {
            if (String.IsNullOrEmpty(versionStr)) {
                throw new ArgumentNullException("versionStr");
            }

            FullStr = versionStr;
            AlphaSupport = supportAlpha;
            SetVersion(versionStr);
        }

        ///<summary>create a numeric only Version info</summary>
        public VersionInfo(String versionStr)
        {
            if (String.IsNullOrEmpty(versionStr)) {
                throw new ArgumentNullException("versionStr");
            }

            // These defaults mark the node as the root: depth 0 and no parent.
            Parent = null;
            FullStr = versionStr;
            CurSubLevel = 0;
            AlphaSupport = false;
            SetVersion(versionStr);
        }

        /// <summary>
        /// Builds a lower level node. It keeps the parent's full string and alpha setting, and sits
        /// one level deeper than its parent.
        /// </summary>
        private VersionInfo(VersionInfo parent, String versionStr, Boolean supportAlpha)
        {
            Parent = parent;
            FullStr = parent.FullStr;
            CurSubLevel = parent.CurSubLevel + 1;
            AlphaSupport = supportAlpha;
            SetVersion(versionStr);
        }

        private void SetVersion(String versionStr)
        {
            try {
                // Parses the current level and gets back the rest after the first dot. A non-empty
                // rest becomes a child node, so the recursion continues until no dot is left.
                versionStr = SplitVerStr(versionStr);
                if (!String.IsNullOrEmpty(versionStr)) {
                    SubVer = new VersionInfo(this, versionStr, AlphaSupport);
                }
            } finally {
                // SubLevelCnt is set in finally, so it is assigned even when building the child
                // throws. It counts the levels below this node: 0 at the last one, 2 at the root
                // of "1.1.4".
                if (SubVer == null) {
                    SubLevelCnt = 0;
                } else {
                    SubLevelCnt = SubVer.SubLevelCnt + 1;
                }
            }
        }

        private String SplitVerStr(String versionStr)
        {
            // Example: "1.1.4" sets this level from "1" and returns "1.4". A trailing dot, as in
            // "1.", returns an empty rest, and no child is created.
            Int32 pos = versionStr.IndexOf('.');
            if (pos < 0) {
                SetCurVersion(versionStr);
                return null;
            }
            SetCurVersion(versionStr.Substring(0, pos));
            return versionStr.Remove(0, pos + 1);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        private void SetCurVersion(String curVerInfo)
        {
            // With letter support, the loop scans back over the trailing ASCII letters. For "4b"
            // it stops at '4' with rightpos 0, and the increment makes it 1, so the number is 4
            // and the suffix is "b". Without letter support, rightpos stays at the full length, so
            // the suffix is empty and the whole text must be numeric.
            Int32 rightpos = curVerInfo.Length;
            if (AlphaSupport) {
                while (rightpos > 0) {
                    rightpos--;
                    Char chr = curVerInfo[rightpos];
                    if (chr < 'A' || chr > 'z' || (chr < 'a' && chr > 'Z')) {
                        break;
                    }
                }
                rightpos++;
            }
            CurAlpha = GetAlphaVer(curVerInfo.Remove(0, rightpos));
            CurNum = Int32.Parse(curVerInfo.Substring(0,rightpos), System.Globalization.CultureInfo.InvariantCulture);
            // The stored level text is lower-cased, so ToString, equality and hashing ignore
            // letter case.
            CurrStr = curVerInfo.ToLowerInvariant();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        private static Int32 GetAlphaVer(String characterVersion)
        {
            // Letters count a=1 to z=26 in base 30: "b" gives 2 and "ab" gives 1*30+2=32. No
            // suffix gives 0, and any character outside a-z throws.
            if (String.IsNullOrEmpty(characterVersion)) {
                return 0;
            }
            characterVersion = characterVersion.ToLowerInvariant();
            Int32 value = 0;
            foreach (Char c in characterVersion) {
                value *= 30;
                if (c < 'a' || c > 'z') {
                    throw new ArgumentException(characterVersion);
                }
                value += c - 'a' + 1;
            }
            return value;
        }

        //Properties
        public Boolean AlphaSupport { get; private set; }
        /// <summary>
        /// CurrStr is this level's text only, while FullStr is the entire original string, shared
        /// by every node of the chain.
        /// </summary>
        public String CurrStr { get; private set; }
        public String FullStr { get; private set; }
        public VersionInfo Parent { get; private set; }
        public VersionInfo SubVer { get; private set; }

        ///<summary>returns the curr str of the sub version with index i if any, or null</summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public String this[Int32 i]
        {
            get
            {
                // Walks i links down the chain. Index 0 is this node, and an index past the last
                // level returns null.
                VersionInfo v = this;
                while (i > 0) {
                    if (v.SubVer == null) {
                        return null;
                    }
                    v = v.SubVer;
                    i--;
                }
                return v.CurrStr;
            }
        }

        public Int32 CurNum { get; private set; }
        public Int32 CurAlpha { get; private set; }
        /// <summary>
        /// CurSubLevel counts the levels above this node, and SubLevelCnt counts the levels below
        /// it.
        /// </summary>
        public Int32 CurSubLevel { get; private set; }
        public Int32 SubLevelCnt { get; private set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public String ToString(Int32 toSubLevel)
        {
            return ToString(toSubLevel, ".");
        }

        #region Object members

        /// <summary>
        /// Returns the version string with its parent levels, separated by dots.
        /// </summary>
        public override String ToString()
        {
            return ToString(-1, ".");
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public String ToString(String levelSeparator)
        {
            return ToString(-1, levelSeparator);
        }

        ///<summary>
        ///Allow custom format version string.
        ///</summary>
        public String ToString(Int32 toSubLevel, String levelSeparator)
        {
            // With a negative level, the parents' texts come first in parentheses, so ToString()
            // on the middle node of "1.1.4" gives "(1).1.4". With a level of 0 or more, parents
            // are skipped and output stops there, so ToString(1) on the root gives "1.1".
            String result = null;
            VersionInfo v = Parent;
            if (toSubLevel < 0) {
                while (v != null) {
                    if (result == null) {
                        result = v.CurrStr;
                    } else {
                        result = v.CurrStr + levelSeparator + result;
                    }
                    v = v.Parent;
                }
                if (result != null) {
                    result = "(" + result + ")";
                }
            }
            v = this;
            while (v != null) {
                if (result == null) {
                    result = v.CurrStr;
                } else {
                    result = result + levelSeparator + v.CurrStr;
                }
                // The stop test uses the absolute depth of each node, not a count relative to
                // where the walk started.
                if (toSubLevel >= 0 && v.CurSubLevel >= toSubLevel) {
                    break;
                }
                v = v.SubVer;
            }
            return result;
        }

        /// <summary>
        /// Determines whether the specified System.Object is a VersionInfo and equal to
        /// the current VersionInfo.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            return Equals(this, obj as VersionInfo);
        }

        /// <summary>
        /// Serves as a hash function for this VersionInfo.
        /// </summary>
        public override Int32 GetHashCode()
        {
            // Built from the same string that Equals compares, so versions that are equal produce
            // the same hash code.
            return ToString().GetHashCode();
        }

        ///<summary>
        ///Compares every version part of VersionInfos
        ///</summary>
        public static Boolean Equals(VersionInfo a, VersionInfo b)
        {
            if (Object.ReferenceEquals(a, b)) {
                return true;
            }
            // The casts to Object make these null checks use reference equality; the overloaded ==
            // would call Equals again and recurse without end.
            if ((Object)a == null || (Object)b == null) {
                return false;
            }
            return String.Equals(a.ToString(), b.ToString());
        }
        #endregion

        #region IEquatable<VersionInfo> Members

        /// <summary>
        /// Returns true if the two values are equal.
        /// </summary>
        public Boolean Equals(VersionInfo other)
        {
            return Equals(this, other);
        }

        #endregion

        #region Comparable<VersionInfo> Members

        public Int32 CompareTo(VersionInfo other)
        {
            return CompareTo(other, -1);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Int32 CompareTo(String other)
        {
            if (other == null) {
                throw new ArgumentNullException("other");
            }
            return CompareTo(new VersionInfo(other, true), -1);
        }

        /// <summary>
        /// Compares the two versions down to the specified sub-version level.
        /// </summary>
        /// <param name="other">A másik objektum</param>
        /// <param name="toSublevel">Ennyi szintig kell vizsgálni az egyenlőséget</param>
        /// <returns>0 ha a  verziók egyeznek</returns>
        public Int32 CompareTo(VersionInfo other, Int32 toSublevel)
        {
            if (other == null) {
                throw new ArgumentNullException("other");
            }
            //hasonlit current version
            Int32 result = CurNum - other.CurNum;
            if (result != 0) {
                return result;
            }
            // Letter suffixes count only when at least one side was parsed with letter support;
            // otherwise both CurAlpha values are zero anyway.
            if (AlphaSupport || other.AlphaSupport) {
                result = CurAlpha - other.CurAlpha;
                if (result != 0) {
                    return result;
                }
            }
            //mindket verzio current szintjet egyenlonek talaltuk, vizsgalja a kert szintet:
            if (toSublevel >= 0 && CurSubLevel >= toSublevel) {
                return 0; //Elerte a kert szintet, itt vegeztunk ha meg nem tertunk vissza korabban
            }
            // Equal levels continue one level down on both sides.
            if (SubVer != null && other.SubVer != null) {
                return SubVer.CompareTo(other.SubVer, toSublevel);
            }
            if (SubVer == null && other.SubVer == null) {
                return 0;
            }
            // When all shared levels are equal, the shorter chain is the smaller one, so "1.1" is
            // less than "1.1.4" and "1.1.0" is greater than "1.1".
            if (SubVer == null) {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Returns true if the versions matchs to the specified depth on sub-version level.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Boolean Equals(VersionInfo other, Int32 toSublevel)
        {
            return CompareTo(other, toSublevel) == 0;
        }

        /// <summary>
        /// Compares the versions to the specified depth on sub-version level.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Int32 CompareTo(String other, Int32 toSublevel)
        {
            if (other == null) {
                throw new ArgumentNullException("other");
            }
            return CompareTo(new VersionInfo(other, true), toSublevel);
        }

        /// <summary>
        /// Returns true if the versions matchs to the specified depth on sub-version level.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Boolean Equals(String other, Int32 toSublevel)
        {
            return CompareTo(other, toSublevel) == 0;
        }
        #endregion

        #region Operators

        public static Boolean operator ==(VersionInfo a, VersionInfo b)
        {
            return Equals(a, b);
        }

        public static Boolean operator !=(VersionInfo a, VersionInfo b)
        {
            return !Equals(a, b);
        }

        public static Boolean operator >(VersionInfo a, VersionInfo b)
        {
            // The equality test via ToString comes first, so two nulls give false here and the
            // null checks below are reached only when exactly one side is null.
            if (Equals(a, b)) {
                return false;
            }
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (b == null) {
                throw new ArgumentNullException("b");
            }
            return a.CompareTo(b) > 0;
        }

        public static Boolean operator <(VersionInfo a, VersionInfo b)
        {
            if (Equals(a, b)) {
                return false;
            }
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (b == null) {
                throw new ArgumentNullException("b");
            }
            return a.CompareTo(b) < 0;
        }

        public static Boolean operator >=(VersionInfo a, VersionInfo b)
        {
            if (Equals(a, b)) {
                return true;
            }
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (b == null) {
                throw new ArgumentNullException("b");
            }
            return a.CompareTo(b) >= 0;
        }

        public static Boolean operator <=(VersionInfo a, VersionInfo b)
        {
            if (Equals(a, b)) {
                return true;
            }
            if (a == null) {
                throw new ArgumentNullException("a");
            }
            if (b == null) {
                throw new ArgumentNullException("b");
            }
            return a.CompareTo(b) <= 0;
        }

        #endregion
    }
}
