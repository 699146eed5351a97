/*
 * Holds one measurement job: its id, name, job GUID and the array of measurement lines it owns,
 * all checked at construction and then read-only. Equality and hashing look only at Id and Name,
 * so two jobs with the same id and name compare equal even when their GUIDs or lines differ.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.GedoOffice.DbAdapter
{
    public sealed class DbMeasurement : IEquatable<DbMeasurement>
    {
        /// <summary>
        /// Rejects a null or whitespace name and a null or empty lines array. The array is stored
        /// as passed, not copied.
        /// </summary>
        public DbMeasurement(int id, string name, Guid jobGuid, DbMeasurementLine[] lines)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name is null of whitespace");
            }
            if (lines == null || lines.Length == 0)
            {
                throw new ArgumentException("lines are null or empty");
            }
            Id = id;
            Name = name;
            JobGuid = jobGuid;
            Lines = lines;
        }

        public int Id { get; }
        public string Name { get; }
        public Guid JobGuid { get; }
        public DbMeasurementLine[] Lines { get; }

        public bool Equals(DbMeasurement other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Name is compared ordinally. JobGuid and Lines take no part in equality.
            return Id == other.Id && string.Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DbMeasurement);
        }

        /// <summary>
        /// Combines the same two fields that Equals uses, so equal jobs always give equal hash
        /// codes.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable ArrangeRedundantParentheses
            return (Id*397) ^ (Name != null ? Name.GetHashCode() : 0);
            // ReSharper restore ArrangeRedundantParentheses
        }

        public override string ToString()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, "Job  /{0}/ with {1} lines (ID={2})", Name, Lines.Length, Id);
        }
    }
}
