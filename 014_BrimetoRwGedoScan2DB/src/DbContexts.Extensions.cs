/*
 * Uses the context's own connection to query SQLite's sqlite_master catalog and reports whether a
 * table with the given name exists.
 */
using Microsoft.EntityFrameworkCore;

namespace Brimeto.Rw.GedoScan2.DB
{
    internal static class DbContextsExtensions
    {
        public static bool CheckTableExists(this DatabaseContext db, string tableName)
        {
            using var cmd = db.Database.GetDbConnection().CreateCommand();
            cmd.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = $name";
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = "$name";
            // A null name is sent as an empty string rather than a database null.
            parameter.Value = (object)tableName ?? string.Empty;
            cmd.Parameters.Add(parameter);
            // Opens the context's connection, which the command shares, because the command cannot
            // run on a closed connection.
            db.Database.OpenConnection();
            using var reader = cmd.ExecuteReader();
            reader.Read();
            return reader.GetInt16(0) > 0;
        }
    }
}
