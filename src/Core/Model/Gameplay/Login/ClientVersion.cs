/*
 * Parses "major.minor" or "major.minor.build" strings into immutable, comparable version objects.
 * Each string that parses is stored in a static dictionary, so parsing it again returns the same
 * instance. Comparison is field by field. ToString drops a zero build, and equality and hashing
 * agree on all three numbers. The static helpers wrap TryParse to validate a string, turn it into
 * three-part form, or compare two strings.
 */
using System;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Login
{
    public class ClientVersion : IEquatable<ClientVersion>, IComparable<ClientVersion>
    {
        public readonly int Major;
        public readonly int Minor;
        public readonly int Build;

        public ClientVersion(int major, int minor, int build = 0)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        /// <summary>
        /// Keyed by the exact input string, so "1.2" and "1.2.0" are separate keys holding equal
        /// but distinct instances. Entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, ClientVersion> Cache = new Dictionary<string, ClientVersion>();

        public string FullStringVersion
        {
            get { return $"{Major}.{Minor}.{Build}"; }
        }

        /// <summary>
        /// A null argument sorts this instance first (-1). For 1.10.0 against 1.9.5, the majors are
        /// equal and the minors give 10 &gt; 9, so the result is positive.
        /// </summary>
        public int CompareTo(ClientVersion other)
        {
            if (other == null)
                return -1;

            int result = Major.CompareTo(other.Major);
            if (result != 0)
                return result;

            result = Minor.CompareTo(other.Minor);
            if (result != 0)
                return result;

            result = Build.CompareTo(other.Build);

            return result;
        }

        /// <summary>
        /// Returns -1 for a null first argument, even when the second is also null.
        /// </summary>
        public static int CompareTo(ClientVersion first, ClientVersion second)
        {
            if (first == null)
                return -1;

            return first.CompareTo(second);
        }

        /// <summary>
        /// Throws FormatException if either string fails to parse.
        /// </summary>
        public static int CompareTo(string first, string second)
        {
            return Parse(first, true).CompareTo(Parse(second, true));
        }

        /// <summary>
        /// With throwException set to false, an unparsable string yields null instead of an
        /// exception.
        /// </summary>
        public static ClientVersion Parse(string versionStr, bool throwException = true)
        {
            ClientVersion version;
            if (!TryParse(versionStr, out version))
            {
                if (throwException)
                    throw new FormatException("Cannot parse UnityClientVersion");

                return null;
            }
            return version;
        }

        public static bool TryParse(string versionStr, out ClientVersion version)
        {
            version = null;

            if (string.IsNullOrEmpty(versionStr))
                return false;

            if (Cache.ContainsKey(versionStr))
            {
                version = Cache[versionStr];
                return true;
            }

            var versionArr = versionStr.Split('.');
            if (versionArr.Length < 2 || versionArr.Length > 3)
                return false;

            int major;
            if (!int.TryParse(versionArr[0], out major))
                return false;

            int minor;
            if (!int.TryParse(versionArr[1], out minor))
                return false;

            int build = 0;
            if (versionArr.Length == 3 && !int.TryParse(versionArr[2], out build))
                return false;

            version = new ClientVersion(major, minor, build);
            Cache[versionStr] = version;
            return true;
        }

        public static bool IsValidVersion(string version)
        {
            ClientVersion unused;
            return TryParse(version, out unused);
        }

        /// <summary>
        /// For example, "2.5" becomes "2.5.0". Returns null when the input does not parse.
        /// </summary>
        public static string ToFullVersionString(string version)
        {
            ClientVersion parsedVersion;
            if (!TryParse(version, out parsedVersion))
                return null;

            return parsedVersion.FullStringVersion;
        }

        public bool Equals(ClientVersion other)
        {
            if (ReferenceEquals(null, other))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Build == other.Build && Major == other.Major && Minor == other.Minor;
        }

        /// <summary>
        /// Hashes the ToString form, so 1.2.0 and a parsed "1.2" hash identically, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        /// <summary>
        /// For example, 3.1.0 prints "3.1" and 3.1.4 prints "3.1.4".
        /// </summary>
        public override string ToString()
        {
            return Build == 0
                ? string.Format("{0}.{1}", Major, Minor)
                : string.Format("{0}.{1}.{2}", Major, Minor, Build);
        }
    }
}
