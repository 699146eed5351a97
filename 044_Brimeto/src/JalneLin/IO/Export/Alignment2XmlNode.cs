/*
 * Writes an AlignmentFileInfo as an Alignment element under a given parent: Name, Id and Hash,
 * then one child per existing alignment file holding its file name and base64 content, then five
 * boolean flags. The element names are the same ones XmlNode2Alignment reads back.
 */
using System.IO;
using System.Xml;
using JalneLin.Common;

namespace JalneLin.IO.Export;

public class Alignment2XmlNode
{
    /// <summary>
    /// Element names. AlignmentName and AlignmentFileName are both "Name" but are used at different
    /// levels: the alignment element and each file child.
    /// </summary>
    public const string AlignmentList = "Alignments";

    public const string Alignment = "Alignment";

    public const string AlignmentName = "Name";

    public const string AlignmentHash = "Hash";

    public const string AlignmentId = "Id";

    public const string Horizontal = "Horizontal";

    public const string HorizontalKm = "HorizontalKm";

    public const string Vertical = "Vertical";

    public const string Cant = "Cant";

    public const string GaugeExt = "GaugeExt";

    public const string Precamber = "Precamber";

    public const string IndirectCalculation = "IndirectCalculation";

    public const string VertRefToKm = "VertRefToKm";

    public const string CantRefToKm = "CantRefToKm";

    public const string GaugeExtRefToKm = "GaugeExtRefToKm";

    public const string PrecamberRefToKm = "PrecamberRefToKm";

    public const string AlignmentFileName = "Name";

    public const string AlignmentFileBlob = "Blob";

    /// <summary>
    /// Returns null and appends nothing when fileInfo is null or not defined. The element is fully
    /// built before it is appended, so parent never holds a partial alignment. Nodes are created by
    /// xDoc, so parent must belong to that document.
    /// </summary>
    public XmlNode ExportAlignment(AlignmentFileInfo fileInfo, XmlDocument xDoc, XmlNode parent)
    {
        if (fileInfo != null && fileInfo.IsDefined)
        {
            XmlNode alignmentNode = xDoc.CreateNode(XmlNodeType.Element, Alignment, null);
            XmlNode nameNode = xDoc.CreateNode(XmlNodeType.Element, "Name", null);
            nameNode.InnerText = fileInfo.AlignmentName;
            alignmentNode.AppendChild(nameNode);
            XmlNode idNode = xDoc.CreateNode(XmlNodeType.Element, "Id", null);
            idNode.InnerText = fileInfo.Id;
            alignmentNode.AppendChild(idNode);
            XmlNode hashNode = xDoc.CreateNode(XmlNodeType.Element, "Hash", null);
            hashNode.InnerText = fileInfo.Hash;
            alignmentNode.AppendChild(hashNode);
            // Empty or missing file paths produce no child element, and the importer then returns
            // an empty path for that slot.
            CreateSubNode("Horizontal", fileInfo.HorizontalFile, xDoc, alignmentNode);
            CreateSubNode("HorizontalKm", fileInfo.HorizontalKmFile, xDoc, alignmentNode);
            CreateSubNode("Vertical", fileInfo.VerticalFile, xDoc, alignmentNode);
            CreateSubNode("Cant", fileInfo.CantFile, xDoc, alignmentNode);
            CreateSubNode("GaugeExt", fileInfo.GaugeExtFile, xDoc, alignmentNode);
            CreateSubNode("Precamber", fileInfo.PrecamberFile, xDoc, alignmentNode);
            CreateBoolNode("IndirectCalculation", fileInfo.IndirectCalculation, xDoc, alignmentNode);
            CreateBoolNode("VertRefToKm", fileInfo.VertRefToKm, xDoc, alignmentNode);
            CreateBoolNode("CantRefToKm", fileInfo.CantRefToKm, xDoc, alignmentNode);
            CreateBoolNode("GaugeExtRefToKm", fileInfo.GaugeExtRefToKm, xDoc, alignmentNode);
            CreateBoolNode("PrecamberRefToKm", fileInfo.PrecamberRefToKm, xDoc, alignmentNode);
            parent.AppendChild(alignmentNode);
            return alignmentNode;
        }
        return null;
    }

    /// <summary>
    /// Only the file name is kept, so the importer recreates the file directly in its output
    /// folder. The whole file content is loaded and base64-encoded in memory.
    /// </summary>
    private void CreateSubNode(string name, string filename, XmlDocument xDoc, XmlNode parent)
    {
        if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
        {
            XmlNode subNode = xDoc.CreateNode(XmlNodeType.Element, name, null);
            XmlNode nameNode = xDoc.CreateNode(XmlNodeType.Element, "Name", null);
            nameNode.InnerText = Path.GetFileName(filename);
            XmlNode blobNode = xDoc.CreateNode(XmlNodeType.Element, "Blob", null);
            blobNode.InnerText = Utitlities.EncodeFile2Base64String(filename);
            subNode.AppendChild(nameNode);
            subNode.AppendChild(blobNode);
            parent.AppendChild(subNode);
        }
    }

    private void CreateBoolNode(string name, bool value, XmlDocument xDoc, XmlNode parent)
    {
        XmlNode xmlNode = xDoc.CreateNode(XmlNodeType.Element, name, null);
        // bool.ToString gives "True" or "False", which Convert.ToBoolean in the importer reads
        // back.
        xmlNode.InnerText = value.ToString();
        parent.AppendChild(xmlNode);
    }
}
