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
            XmlNode xmlNode = xDoc.CreateNode(XmlNodeType.Element, Alignment, null);
            XmlNode xmlNode2 = xDoc.CreateNode(XmlNodeType.Element, "Name", null);
            xmlNode2.InnerText = fileInfo.AlignmentName;
            xmlNode.AppendChild(xmlNode2);
            XmlNode xmlNode3 = xDoc.CreateNode(XmlNodeType.Element, "Id", null);
            xmlNode3.InnerText = fileInfo.Id;
            xmlNode.AppendChild(xmlNode3);
            XmlNode xmlNode4 = xDoc.CreateNode(XmlNodeType.Element, "Hash", null);
            xmlNode4.InnerText = fileInfo.Hash;
            xmlNode.AppendChild(xmlNode4);
            // Empty or missing file paths produce no child element, and the importer then returns
            // an empty path for that slot.
            CreateSubNode("Horizontal", fileInfo.HorizontalFile, xDoc, xmlNode);
            CreateSubNode("HorizontalKm", fileInfo.HorizontalKmFile, xDoc, xmlNode);
            CreateSubNode("Vertical", fileInfo.VerticalFile, xDoc, xmlNode);
            CreateSubNode("Cant", fileInfo.CantFile, xDoc, xmlNode);
            CreateSubNode("GaugeExt", fileInfo.GaugeExtFile, xDoc, xmlNode);
            CreateSubNode("Precamber", fileInfo.PrecamberFile, xDoc, xmlNode);
            CreateBoolNode("IndirectCalculation", fileInfo.IndirectCalculation, xDoc, xmlNode);
            CreateBoolNode("VertRefToKm", fileInfo.VertRefToKm, xDoc, xmlNode);
            CreateBoolNode("CantRefToKm", fileInfo.CantRefToKm, xDoc, xmlNode);
            CreateBoolNode("GaugeExtRefToKm", fileInfo.GaugeExtRefToKm, xDoc, xmlNode);
            CreateBoolNode("PrecamberRefToKm", fileInfo.PrecamberRefToKm, xDoc, xmlNode);
            parent.AppendChild(xmlNode);
            return xmlNode;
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
            XmlNode xmlNode = xDoc.CreateNode(XmlNodeType.Element, name, null);
            XmlNode xmlNode2 = xDoc.CreateNode(XmlNodeType.Element, "Name", null);
            xmlNode2.InnerText = Path.GetFileName(filename);
            XmlNode xmlNode3 = xDoc.CreateNode(XmlNodeType.Element, "Blob", null);
            xmlNode3.InnerText = Utitlities.EncodeFile2Base64String(filename);
            xmlNode.AppendChild(xmlNode2);
            xmlNode.AppendChild(xmlNode3);
            parent.AppendChild(xmlNode);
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
