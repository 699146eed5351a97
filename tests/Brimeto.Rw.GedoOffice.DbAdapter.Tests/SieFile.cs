using System;
using System.Data.SQLite;
using System.IO;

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
CREATE TABLE raw (i INTEGER PRIMARY KEY, d BLOB);
INSERT INTO pro_ver VALUES ('GEDO IMU', '2.4.1 build 7'), ('GEDO Office', '3.0');
INSERT INTO settings VALUES ('gauge', '1.435'), ('cant', '1.5');
INSERT INTO gij VALUES (1, 'Job A', '6f9619ff-8b86-d011-b42d-00cf4fc964ff', 0, 0), (2, 'Hidden', 'x', 1, 0);
INSERT INTO trori VALUES (1, 2, 1, 0);
INSERT INTO trcalib VALUES (1, 1000.0, 1.0, 0.0, 1.0);
INSERT INTO giml VALUES (10, 1, 638000000000000000, 12.5, 1, 1, 100, 1), (20, 2, 638000000000000000, 0, 1, 1, 100, 1);
INSERT INTO gimp VALUES (3, 10, 1, 'P3', 900, 300, 0, 'E', 1, 5000, 0, 0, 1, 1);
INSERT INTO gimp VALUES (1, 10, 1, 'P1', 0, 100, 1, 'S', 1, 4000, 0, 0, 1, 1);
INSERT INTO gimp VALUES (2, 10, 0, 'P2', 450, 200, 0, '', 1, 4500, 0, 0, 1, 1);
INSERT INTO gimp VALUES (4, 20, 1, 'H1', 0, 100, 0, '', 1, 4000, 0, 0, 1, 1);");
            using var insert = new SQLiteCommand("INSERT INTO raw VALUES (100, @data)", connection);
            var data = new byte[rawBlobLength];
            for (var i = 0; i < data.Length; i++) data[i] = (byte)i;
            insert.Parameters.AddWithValue("@data", data);
            insert.ExecuteNonQuery();
        }

        private static void Execute(SQLiteConnection connection, string sql)
        {
            using var command = new SQLiteCommand(sql, connection);
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(Path);
        }
    }
}
