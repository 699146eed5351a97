/*
 * Gathers every group of analysis settings into one object that is saved to and loaded from an XML
 * file. Each group is a list of named parameter sets, and Common is a single block. SaveToXml
 * writes the object out indented. ReadFromXml deserializes a file and returns a Clone of the
 * result, so every loaded item passes through its type's Clone before use. Clone starts from an
 * instance with one item per list and then swaps in deep copies.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using ValraVan.Forms.Analysis.Banedanmark;

namespace ValraVan
{
    [Serializable]
    public class AnalysisParameters
    {
        public AnalysisParameterCommon Common = new AnalysisParameterCommon();
        public AnalysisParameterFilterList FilterList = new AnalysisParameterFilterList();
        public AnalysisParameterDxfList DxfList = new AnalysisParameterDxfList();
        public AnalysisParameterClearRouteList ClearRouteList = new AnalysisParameterClearRouteList();
        public AnalysisParameterWinlueList WinlueList = new AnalysisParameterWinlueList();
        public AnalysisParameterPdfList PdfList = new AnalysisParameterPdfList();
        public AnalysisParameterOverheadLinesList OverheadLinesList = new AnalysisParameterOverheadLinesList();
        public AnalysisParameterBanedamarkList ElronorList = new AnalysisParameterBanedamarkList();

        [XmlIgnore]
        public AnalysisParameterBanedamarkList BanedanmarkList { get { return ElronorList; } }

        public enum CoordinateSystem
        {
            GlobalSystem,
            RailSystem,
        }

        public AnalysisParameters()
        {
        }

        /// <summary>
        /// Fills every list with n default items, and an n of 0 or less leaves them all empty.
        /// Common keeps its field default.
        /// </summary>
        public AnalysisParameters(int n)
        {
            for (int i = 0; i < n; i++)
            {
                FilterList.Add(new AnalysisParameterFilter());
                DxfList.Add(new AnalysisParameterDxf());
                ClearRouteList.Add(new AnalysisParameterClearRoute());
                WinlueList.Add(new AnalysisParameterWinlue());
                PdfList.Add(new AnalysisParameterPdf());
                OverheadLinesList.Add(new AnalysisParameterOverheadLines());
                ElronorList.Add(new AnalysisParameterBanedanmark());
            }
        }
        
        public AnalysisParameters Clone()
        {
            // Object-initializer assignments run after the constructor, so the single default
            // items of the replaced lists are discarded. ElronorList is not in the initializer:
            // when the source's list is null or empty, the clone keeps the one default item, so an
            // empty source list gives a clone with Count 1.
            AnalysisParameters ret = new AnalysisParameters(1)
            {
                Common = this.Common.Clone(),
                FilterList = this.FilterList.Clone(),
                DxfList = this.DxfList.Clone(),
                ClearRouteList = this.ClearRouteList.Clone(),
                WinlueList = this.WinlueList.Clone(),
                PdfList = this.PdfList.Clone(),
                OverheadLinesList = this.OverheadLinesList.Clone()
            };

            if (this.ElronorList != null && this.ElronorList.Count > 0)
            {
                ret.ElronorList= this.ElronorList.Clone();
            }

            return ret;
        }

        public void SaveToXml(string filename)
        {
            // The writer is opened outside the try, so an unusable path throws to the caller. Only
            // serialization errors are caught, and they are shown in a message box.
            using (XmlTextWriter xmlWriter = new XmlTextWriter(filename, System.Text.Encoding.UTF8))
            {
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.Indentation = 2;
                XmlSerializer serializer = new XmlSerializer(typeof(AnalysisParameters));
                try
                {
                    serializer.Serialize(xmlWriter, this);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        public static AnalysisParameters ReadFromXml(string xmlFileName)
        {
            AnalysisParameters ret;
            using (XmlTextReader xmlReader = new XmlTextReader(xmlFileName))
            {
                // With no resolver, external entities and DTDs that the file refers to are not
                // fetched.
                xmlReader.XmlResolver = null;
                XmlSerializer serializer = new XmlSerializer(typeof(AnalysisParameters));
                ret = (AnalysisParameters)serializer.Deserialize(xmlReader);
            }
            return ret.Clone();
        }
    }
}
