/*
 * Wraps System.Version so application versions can be compared and also read from or written to
 * the single-row Version table in the SQL Server CE database. FromDb builds an instance from the
 * first row's major, minor and build columns. UpdateVersion writes the wrapped value back.
 * Comparison operators, Equals, CompareTo and GetHashCode all delegate to the inner
 * System.Version. Only == adds null handling of its own.
 */
using System;
using System.Data.SqlServerCe;
using System.Linq;

namespace SenseTimeTracker.Misc
{
    public class Version : ICloneable, IComparable, IComparable<Version>, IEquatable<Version>
    {
        /// <summary>
        /// Every member delegates to this wrapped value, and only UpdateVersion(Version) replaces
        /// it after construction.
        /// </summary>
        private System.Version version;

        public Version(string version)
        {
            // Parsing throws on malformed text; components that are left out, as in "1.2", read
            // back as -1 from Build and Revision.
            this.version = new System.Version(version);
        }

        public Version(int major, int minor)
        {
            this.version = new System.Version(major, minor);
        }

        public Version(int major, int minor, int build)
        {
            this.version = new System.Version(major, minor, build);
        }

        public Version(int major, int minor, int build, int revision)
        {
            this.version = new System.Version(major, minor, build, revision);
        }

        public int Build
        {
            get { return version.Build; }
        }

        public int Major
        {
            get { return version.Major; }
        }

        public int Minor
        {
            get { return version.Minor; }
        }

        public int Revision
        {
            get { return version.Revision; }
        }
        
        //Static
        public static Version FromDb()
        {
            // Stays null when the Version table has no rows, so callers must check the result
            // before using it.
            Version version = null;
            var cmd = new SqlCeCommand("SELECT * from Version", DatabaseManager.DbConnection);
            var reader = cmd.ExecuteReader();
            // Only the first row is read, and its columns must hold ints for the casts to succeed;
            // revision is not loaded, so Revision is -1.
            if (reader.Read())
            {
                version = new Version((int) reader["major"], (int) reader["minor"], (int) reader["build"]);
            }
            reader.Dispose();
            cmd.Dispose();
            return version;
        }
        // Comparisons
        public static bool operator !=(Version v1, Version v2)
        {
            return !(v1 == v2);
        }

        public static bool operator <(Version v1, Version v2)
        {
            // Unlike ==, the ordering operators do no null check, so both operands must be
            // non-null.
            return v1.version < v2.version;
        }

        public static bool operator <=(Version v1, Version v2)
        {
            return v1.version <= v2.version;
        }

        public static bool operator ==(Version v1, Version v2)
        {
            // Null equals only null, e.g. FromDb's result for an empty table.
            if (ReferenceEquals(v1, null) || ReferenceEquals(v2, null))
                return ReferenceEquals(v1, v2);
            return v1.version == v2.version;
        }

        public static bool operator >(Version v1, Version v2)
        {
            return v1.version > v2.version;
        }

        public static bool operator >=(Version v1, Version v2)
        {
            return v1.version >= v2.version;
        }
        // Methods
        public void UpdateVersion()
        {
            // With no WHERE clause, every row of the table is set, and revision is never written,
            // so it does not survive a round trip through FromDb.
            var cmd = new SqlCeCommand("UPDATE Version SET major=@major, minor=@minor, build=@build", DatabaseManager.DbConnection);
            cmd.Parameters.Add("@major", version.Major);
            cmd.Parameters.Add("@minor", version.Minor);
            cmd.Parameters.Add("@build", version.Build);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        public void UpdateVersion(Version version)
        {
            // Copies the other instance's inner value, then persists it through the parameterless
            // overload.
            this.version = (System.Version)version.version.Clone();
            UpdateVersion();
        }

        public override bool Equals(Object obj)
        {
            var other = obj as Version;
            // A non-Version argument is handed to System.Version.Equals, so a plain System.Version
            // with the same components also counts as equal.
            return ReferenceEquals(other, null) ? version.Equals(obj) : version.Equals(other.version);
        }

        public override int GetHashCode()
        {
            // Hashes the same inner value that Equals and == compare, so instances that are equal
            // get the same hash.
            return version.GetHashCode();
        }

        public override string ToString()
        {
            return version.ToString();
        }

        public string ToString(int fieldCount)
        {
            // Throws if fieldCount exceeds the defined components, for example 3 for an instance
            // built from major and minor only.
            return version.ToString(fieldCount);
        }

        //ICloneable
        public object Clone()
        {
            // Parsed from the text, so undefined components (-1) stay undefined.
            return new Version(version.ToString());
        }

        //IComparable
        public Int32 CompareTo(Object version)
        {
            // Null sorts first. An exact type match is required, so subclasses are rejected.
            if (ReferenceEquals(version, null))
            {
                return 1;
            }
            if (version.GetType() != typeof(Version))
            {
                throw new ArgumentException("version is not type of Version");
            }
            return this.version.CompareTo(((Version)version).version);
        }

        //IComparable<Version>
        public Int32 CompareTo(Version value)
        {
            // Passes null through, and System.Version.CompareTo(null) returns 1, which matches the
            // object overload.
            return this.version.CompareTo(ReferenceEquals(value, null) ? null : value.version);
        }

        //IEquatable
        public Boolean Equals(Version other)
        {
            // A null argument is never equal here, whereas the == operator treats two nulls as
            // equal.
            return !ReferenceEquals(other, null) && this.version.Equals(other.version);
        }
    }
}
