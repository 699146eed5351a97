/*
 * Upgrades project files written with an older DataContractVersion by editing their XML before
 * deserialization. ProjectFileNeedsMigration reads the version number from the raw text.
 * RunAllRequiredMigrations then runs, in the fixed order of EnumerateMigrations, each migration
 * whose target is above that number, saving the file after each one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Brimeto.Rw.GedoScan2.IO.Project;
abstract class GedoScan2ProjectMigration
{
    internal static XNamespace NameSpaceXmlSchema = "http://www.w3.org/2001/XMLSchema-instance";
    internal static XNamespace NameSpaceGs2 = "urn:Brimeto.Rw.GedoScan2";
    internal static XNamespace NamespaceRwCore = "urn:Brimeto.Rw.Core";

    protected abstract int TargetDataContractVersion { get; }

    /// <summary>
    /// Takes the first line whose text after DataContractVersion parses as an integer. For example,
    /// &lt;DataContractVersion&gt;3&lt;/DataContractVersion&gt; gives start 21 just past '&gt;',
    /// end 22 at the next '&lt;', and returns true because 3 &lt; 5. With no parsable version it
    /// returns false and 0.
    /// </summary>
    public static bool ProjectFileNeedsMigration(string filename, out int dataContractVersion)
    {
        const string versionString = "DataContractVersion";

        using var reader = new StreamReader(filename);

        var line = reader.ReadLine();
        while (line is not null)
        {
            var foundVersionString = line.IndexOf(versionString, System.StringComparison.Ordinal);
            if (foundVersionString < 0)
            {
                line = reader.ReadLine();
                continue;
            }
            var startversion = foundVersionString + versionString.Length + 1;                   // start number after version string and one more char
            var endversion = line.IndexOf('<', startversion + 1);      // end with a closing tag '</DataContractVersion>'

            if (endversion > 0 && int.TryParse(line.AsSpan(startversion, endversion - startversion), out dataContractVersion))
            {
                return dataContractVersion < GedoScan2Project.CurrentDataContractVersion;
            }

            line = reader.ReadLine();
        }

        dataContractVersion = 0;
        return false;
    }

    internal static void RunAllRequiredMigrations(string fileName, int dataContractVersion)
    {
        // A version-3 file runs targets 4 and 5, each reloading the file written by the step
        // before.
        var requiredMigrations = EnumerateMigrations()
            .Where(w => dataContractVersion < w.TargetDataContractVersion);

        foreach (var migration in requiredMigrations)
        {
            var doc = XElement.Load(fileName);
            migration.Migrate(fileName, doc);

            // An existing backup for the same target is kept, and the migrated tree then
            // overwrites the file in place.
            var backupFile = fileName + ".beforeV" + migration.TargetDataContractVersion;
            if (!File.Exists(backupFile))
            {
                File.Move(fileName, backupFile);
            }

            doc.Save(fileName);
        }
    }

    protected abstract void Migrate(string fileName, XContainer root);

    private static IEnumerable<GedoScan2ProjectMigration> EnumerateMigrations()
    {
        yield return new GedoScan2ProjectMigration3();
        yield return new GedoScan2ProjectMigration4();
        yield return new GedoScan2ProjectMigration5();
    }

    #region Helpers for deserialization & serialization xml nodes

    /// <summary>
    /// Removes children and attributes and marks the element xsi:nil, the form
    /// DataContractSerializer reads back as null.
    /// </summary>
    internal static void ClearElementAndSetNilTrue(XElement el)
    {
        el.RemoveAll();
        var xsiNil = NameSpaceXmlSchema + "nil";
        el.SetAttributeValue(xsiNil, "true");
    }
    #endregion
}
