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
            XmlNode xmlNode = alignmentNode["Name"];
            if (xmlNode != null)
            {
                string text = xmlNode.InnerText;
                XmlNode xmlNode2 = alignmentNode["Id"];
                string text2 = ((xmlNode2 == null) ? "" : xmlNode2.InnerText);
                XmlNode xmlNode3 = alignmentNode["Hash"];
                string text3 = ((xmlNode3 == null) ? "" : xmlNode3.InnerText);
                string text4 = ReadAlignmentSubNode("Horizontal", outputFolder, xDoc, alignmentNode);
                string text5 = ReadAlignmentSubNode("HorizontalKm", outputFolder, xDoc, alignmentNode);
                string text6 = ReadAlignmentSubNode("Vertical", outputFolder, xDoc, alignmentNode);
                string text7 = ReadAlignmentSubNode("Cant", outputFolder, xDoc, alignmentNode);
                string text8 = ReadAlignmentSubNode("GaugeExt", outputFolder, xDoc, alignmentNode);
                string text9 = ReadAlignmentSubNode("Precamber", outputFolder, xDoc, alignmentNode);
                bool indirectCalculation = ReadBoolNode("IndirectCalculation", xDoc, alignmentNode);
                bool vertRefToKm = ReadBoolNode("VertRefToKm", xDoc, alignmentNode);
                bool cantRefToKm = ReadBoolNode("CantRefToKm", xDoc, alignmentNode);
                bool gaugeExtRefToKm = ReadBoolNode("GaugeExtRefToKm", xDoc, alignmentNode);
                bool precamberRefToKm = ReadBoolNode("PrecamberRefToKm", xDoc, alignmentNode);
                return new AlignmentFileInfo(text2, text, text3, text4, text5, text6, text7, text8, text9, indirectCalculation, vertRefToKm, cantRefToKm, gaugeExtRefToKm, precamberRefToKm);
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
        XmlNode xmlNode = parent[name];
        if (xmlNode != null)
        {
            XmlNode xmlNode2 = xmlNode["Name"];
            XmlNode xmlNode3 = xmlNode["Blob"];
            if (xmlNode2 != null && xmlNode3 != null)
            {
                string innerText = xmlNode2.InnerText;
                string path = Path.Combine(pathName, innerText);
                string innerText2 = xmlNode3.InnerText;
                if (!string.IsNullOrEmpty(innerText2) && IsInsideFolder(pathName, path) && Utitlities.DecodeBase64String2File(innerText2, path))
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
