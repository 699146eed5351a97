/*
 * Converts SiLayer objects to and from a plain form with public fields that XmlSerializer can
 * write. The colour is kept as its ARGB integer, and the name, user name and dash style are copied
 * unchanged. AsSiLayer builds a new layer on every call.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using SiReferences;
using SiGraphic;
using ZalvaVia;

namespace ValraVan
{
    public class SiLayerXml
    {
        public string Name = "";
        public int ColorValue;
        public string UserName = "";
        public System.Drawing.Drawing2D.DashStyle LineType;

        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public SiLayerXml()
        {
        }

        public SiLayerXml(SiLayer la)
        {
            Name = la.Name;
            ColorValue = la.Color.ToArgb();
            UserName = la.UserName;
            LineType = la.LineType;
        }

        public SiLayer AsSiLayer()
        {
            SiLayer layerRet = new SiLayer(Name);
            layerRet.Color = Color.FromArgb(ColorValue);
            layerRet.UserName = UserName;
            layerRet.LineType = LineType;
            return layerRet;
        }
    }
}
