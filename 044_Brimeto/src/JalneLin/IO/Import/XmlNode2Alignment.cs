/*
 * Reads one alignment element, as written by Alignment2XmlNode, back into an AlignmentFileInfo.
 * Each embedded file is decoded into outputFolder and its new path is stored; an absent or refused
 * file gives an empty path. Returns null when outputFolder is empty or the element has no Name
 * child.
 */
using System;
using System.IO;
using System.Xml;
using JalneLin.Common;

namespace JalneLin.IO.Import;

public class XmlNode2Alignment
{
    /// <summary>
    /// Name is required; Id and Hash fall back to empty strings, and flags fall back to false.
    /// </summary>
    public AlignmentFileInfo ImportAlignment(string outputFolder, XmlDocument xDoc, XmlNode alignmentNode)
    {
        if (!string.IsNullOrEmpty(outputFolder))
        {
            XmlNode nameNode = alignmentNode["Name"];
            if (nameNode != null)
            {
                string alignmentName = nameNode.InnerText;
                XmlNode idNode = alignmentNode["Id"];
                string id = ((idNode == null) ? "" : idNode.InnerText);
                XmlNode hashNode = alignmentNode["Hash"];
                string hash = ((hashNode == null) ? "" : hashNode.InnerText);
                string horizontalFile = ReadAlignmentSubNode("Horizontal", outputFolder, xDoc, alignmentNode);
                string horizontalKmFile = ReadAlignmentSubNode("HorizontalKm", outputFolder, xDoc, alignmentNode);
                string verticalFile = ReadAlignmentSubNode("Vertical", outputFolder, xDoc, alignmentNode);
                string cantFile = ReadAlignmentSubNode("Cant", outputFolder, xDoc, alignmentNode);
                string gaugeExtFile = ReadAlignmentSubNode("GaugeExt", outputFolder, xDoc, alignmentNode);
                string precamberFile = ReadAlignmentSubNode("Precamber", outputFolder, xDoc, alignmentNode);
                bool indirectCalculation = ReadBoolNode("IndirectCalculation", xDoc, alignmentNode);
                bool vertRefToKm = ReadBoolNode("VertRefToKm", xDoc, alignmentNode);
                bool cantRefToKm = ReadBoolNode("CantRefToKm", xDoc, alignmentNode);
                bool gaugeExtRefToKm = ReadBoolNode("GaugeExtRefToKm", xDoc, alignmentNode);
                bool precamberRefToKm = ReadBoolNode("PrecamberRefToKm", xDoc, alignmentNode);
                return new AlignmentFileInfo(id, alignmentName, hash, horizontalFile, horizontalKmFile, verticalFile, cantFile, gaugeExtFile, precamberFile, indirectCalculation, vertRefToKm, cantRefToKm, gaugeExtRefToKm, precamberRefToKm);
            }
        }
        return null;
    }

    /// <summary>
    /// Expects a child element named `name` holding Name and Blob children. The file is written
    /// only when the blob is non-empty and the combined path resolves inside the folder. A rooted
    /// or ".."-climbing Name lands outside the folder and gives "".
    /// </summary>
    private string ReadAlignmentSubNode(string name, string pathName, XmlDocument xDoc, XmlNode parent)
    {
        string result = "";
        XmlNode subNode = parent[name];
        if (subNode != null)
        {
            XmlNode nameNode = subNode["Name"];
            XmlNode blobNode = subNode["Blob"];
            if (nameNode != null && blobNode != null)
            {
                string fileName = nameNode.InnerText;
                string path = Path.Combine(pathName, fileName);
                string blob = blobNode.InnerText;
                if (!string.IsNullOrEmpty(blob) && IsInsideFolder(pathName, path) && Utitlities.DecodeBase64String2File(blob, path))
                {
                    result = path;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The folder gets a trailing separator so that a sibling such as "out2" cannot match the
    /// prefix "out". Ordinal comparison makes the check case-sensitive.
    /// </summary>
    private static bool IsInsideFolder(string folder, string path)
    {
        string fullFolder = Path.GetFullPath(folder);
        if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
        {
            fullFolder += Path.DirectorySeparatorChar;
        }
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
    }

    /// <summary>
    /// Convert.ToBoolean accepts "True"/"False" in any case; missing elements and any other text,
    /// whose FormatException is caught, give false.
    /// </summary>
    private bool ReadBoolNode(string name, XmlDocument xDoc, XmlNode parent)
    {
        bool result = false;
        try
        {
            XmlNode xmlNode = parent[name];
            if (xmlNode != null)
            {
                result = Convert.ToBoolean(xmlNode.InnerText);
            }
        }
        catch
        {
            result = false;
        }
        return result;
    }
}
