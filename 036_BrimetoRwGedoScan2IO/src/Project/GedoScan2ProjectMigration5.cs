/*
 * Moves 3D collision metadata out of the project XML into separate files under a "9_Objects"
 * folder beside the project file. Migrate finds that folder once, creating it if needed, then
 * visits every CollisionMetadata element in the tree. For each element that has content, it reads
 * the analysis name and cloud id from the surrounding XML, deserializes the element into an
 * Analysis3DCollisionMetadataEntry and saves it under those keys. Afterwards it passes the element
 * to ClearElementAndSetNilTrue. A failure while saving one entry is swallowed, and that element
 * is left in place instead of being cleared.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Brimeto.Rw.GedoScan2.IO.Project.Analysis;
using Brimeto.Rw.GedoScan2.IO.Project.SDE;
using System.Runtime.Serialization;

namespace Brimeto.Rw.GedoScan2.IO.Project;

/// <summary>
/// This migration moves 3D collision meta data from gs2prj file to respective object folder
/// </summary>
internal sealed class GedoScan2ProjectMigration5
    : GedoScan2ProjectMigration
{
    protected override int TargetDataContractVersion
    {
        get
        {
            return 5;
        }
    }

    /// <summary>
    /// One serializer for the entry type, reused for every element in the document.
    /// </summary>
    private readonly DataContractSerializer _ser =
        new DataContractSerializer(typeof(Analysis3DCollisionMetadataEntry));

    /// <summary>
    /// Set when the last call to SaveCollisionMetadataToDedicatedFile threw while saving.
    /// </summary>
    private bool _lastSaveFailed;

    private static readonly XName ParentAnalysisName = NameSpaceGs2 + "Name";
    private static readonly XName ParentAnalysisGuid = NameSpaceGs2 + "CloudId";
    private static readonly XName CollisionMetadata = NameSpaceGs2 + "CollisionMetadata";

    protected override void Migrate(string fileName, XContainer root)
    {
        DirectoryInfo? objectsDir = GetObjectsDirectoryFromProjectFile(fileName);

        foreach (var element in root.Descendants(CollisionMetadata))
        {
            // Skips self-closing elements and elements with no child nodes, so only elements that
            // hold data are moved and cleared.
            if (!element.IsEmpty && element.Nodes().Any())
            {
                // save to 9_Objects folder
                SaveCollisionMetadataToDedicatedFile(element, objectsDir.FullName);

                // clear xml element just to be sure, unless saving it failed
                if (!_lastSaveFailed)
                {
                    ClearElementAndSetNilTrue(element);
                }
            }
        }
    }

    private void SaveCollisionMetadataToDedicatedFile(XElement element, string objectsDir)
    {
        _lastSaveFailed = false;
        try
        {
            // The cloud id is a sibling of the metadata element. The analysis name is a child of
            // the element two levels above that parent.
            XElement? parentKeySwitch = element.Parent;
            XElement? parentGuidXElement = parentKeySwitch?.Element(ParentAnalysisGuid);
            XElement? parentNameXElement = parentKeySwitch?.Parent?.Parent?.Element(ParentAnalysisName);

            // When the name or cloud id is missing, or the id is not a GUID, nothing is written
            // for this element.
            if (parentNameXElement?.Value == null ||
                parentGuidXElement == null ||
                !Guid.TryParse(parentGuidXElement.Value, out var guid))
            {
                return;
            }

            using (XmlReader reader = element.CreateReader())
            {
                // verifyObjectName is false, so the element's own name need not match the entry
                // type's contract name.
                var metadataEntry = (Analysis3DCollisionMetadataEntry?)_ser.ReadObject(reader, false);
                metadataEntry?.Save(objectsDir, parentNameXElement.Value, guid);
            }
        }
        catch
        {
            _lastSaveFailed = true;
            // can not do much here, this migration is not required going forward, only opening a project migrates for backwards compatibility
        }
    }

    /// <summary>
    /// Builds "&lt;project folder&gt;/&lt;project file name without extension&gt;/9_Objects", for
    /// example Line1.gs2prj gives Line1/9_Objects next to it. Returns null when the file path has
    /// no directory.
    /// </summary>
    private static DirectoryInfo? GetObjectsDirectoryFromProjectFile(string fileName)
    {
        var info = new FileInfo(fileName);
        var prjName = Path.GetFileNameWithoutExtension(info.Name);
        var infoDirectoryName = info.DirectoryName;
        if (infoDirectoryName == null)
        {
            return null;
        }

        var objectsDir = new DirectoryInfo(Path.Combine(infoDirectoryName, prjName, "9_Objects"));

        if (objectsDir.Exists)
        {
            return objectsDir;
        }

        objectsDir.Create();

        // Updates the cached state of the DirectoryInfo so the returned object reports the folder
        // as existing.
        objectsDir.Refresh();

        return objectsDir;
    }
}
