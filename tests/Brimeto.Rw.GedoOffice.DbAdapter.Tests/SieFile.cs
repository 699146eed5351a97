using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.GedoOffice.DbAdapter.Tests
{
    /// <summary>
    /// Writes a small GEDO Office IMU database (.sie) with the tables and columns the adapter reads:
    /// one visible job with one line of three points and its raw blob, one hidden job, the settings
    /// and the program versions.
    /// </summary>
    internal sealed class SieFile : IDisposable
    {
        public string Path { get; }

        public SieFile(int rawBlobLength = 128)
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gedo-" + Guid.NewGuid().ToString("N") + ".sie");
            using var connection = new SQLiteConnection("Data Source=" + Path + ";Version=3;");
            connection.Open();
            Execute(connection, @"
CREATE TABLE pro_ver (sw TEXT, vs TEXT);
CREATE TABLE settings (subj TEXT, val TEXT);
CREATE TABLE gij (i INTEGER PRIMARY KEY, n TEXT, guid TEXT, h INTEGER, a INTEGER);
CREATE TABLE giml (i INTEGER PRIMARY KEY, j INTEGER, d INTEGER, c REAL, tro INTEGER, trc INTEGER, r INTEGER, tr INTEGER);
CREATE TABLE trori (id INTEGER PRIMARY KEY, c INTEGER, hrs INTEGER, ors INTEGER);
CREATE TABLE trcalib (id INTEGER PRIMARY KEY, g REAL, f REAL, e REAL, s REAL);
CREATE TABLE gimp (i INTEGER PRIMARY KEY, l INTEGER, ip INTEGER, n TEXT, o INTEGER, d INTEGER, al REAL, c TEXT, tro INTEGER, ts INTEGER, mt INTEGER, m INTEGER, tr INTEGER, im INTEGER);
CREATE TABLE raw (i INTEGER PRIMARY KEY, d BLOB);");
            Insert(connection, "pro_ver", "GEDO IMU", "2.4.1 build 7");
            Insert(connection, "pro_ver", "GEDO Office", "3.0");
            Insert(connection, "settings", "gauge", "1.435");
            Insert(connection, "settings", "cant", "1.5");
            Insert(connection, "gij", 1, "Job A", "6f9619ff-8b86-d011-b42d-00cf4fc964ff", 0, 0);
            Insert(connection, "gij", 2, "Hidden", "x", 1, 0);
            Insert(connection, "trori", 1, 2, 1, 0);
            Insert(connection, "trcalib", 1, 1000.0, 1.0, 0.0, 1.0);
            Insert(connection, "giml", 10, 1, 638000000000000000L, 12.5, 1, 1, 100, 1);
            Insert(connection, "giml", 20, 2, 638000000000000000L, 0.0, 1, 1, 100, 1);
            // Points in the order (i, l, ip, n, o, d, al, c, tro, ts, mt, m, tr, im); stored out of
            // time order so that the reader has to sort them by d.
            Insert(connection, "gimp", 3, 10, 1, "P3", 900, 300, 0.0, "E", 1, 5000, 0, 0, 1, 1);
            Insert(connection, "gimp", 1, 10, 1, "P1", 0, 100, 1.0, "S", 1, 4000, 0, 0, 1, 1);
            Insert(connection, "gimp", 2, 10, 0, "P2", 450, 200, 0.0, "", 1, 4500, 0, 0, 1, 1);
            Insert(connection, "gimp", 4, 20, 1, "H1", 0, 100, 0.0, "", 1, 4000, 0, 0, 1, 1);
            var data = new byte[rawBlobLength];
            for (var i = 0; i < data.Length; i++) data[i] = (byte)i;
            Insert(connection, "raw", 100, data);
        }

        private static void Execute(SQLiteConnection connection, string sql)
        {
            using var command = new SQLiteCommand(sql, connection);
            command.ExecuteNonQuery();
        }

        private static void Insert(SQLiteConnection connection, string table, params object[] values)
        {
            using var command = new SQLiteCommand(connection);
            command.CommandText = "INSERT INTO " + table + " VALUES (" + string.Join(", ", values.Select((_, i) => "@p" + i)) + ")";
            for (var i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(Path);
        }
    }
}
