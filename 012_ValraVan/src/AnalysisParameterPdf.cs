/*
 * Holds one named set of drawing colours and lets it be copied. Each colour is stored as an ARGB
 * integer field, and that integer is what gets serialized. A Color property is built from each
 * integer for reading and writing it. Clone copies the name and the five integers into a new
 * instance.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace ValraVan
{
    [Serializable]
    public class AnalysisParameterPdf
    {
        public string Name = "Standard";
        /// <summary>
        /// The defaults come from named colours when the object is built, so an XML file that omits
        /// an element keeps these values.
        /// </summary>
        public int ColorValueStraight = Color.DodgerBlue.ToArgb();
        public int ColorValueClearance = Color.Orange.ToArgb();
        public int ColorValueDimension = Color.Green.ToArgb();
        public int ColorValueDimText = Color.White.ToArgb();
        public int ColorValueCollision = Color.Red.ToArgb();

        public AnalysisParameterPdf()
        {
        }

        public AnalysisParameterPdf(string name)
        {
            Name = name;
        }

        /// <summary>
        /// XmlSerializer skips these Color properties and the int fields carry the value instead. A
        /// round trip keeps the ARGB value but not the colour's name:
        /// Color.FromArgb(Color.Orange.ToArgb()) has Orange's value, yet == with Color.Orange is
        /// false.
        /// </summary>
        [XmlIgnore]
        public Color ColorStraight
        {
            get { return Color.FromArgb(ColorValueStraight); }
            set { ColorValueStraight = value.ToArgb(); }
        }

        [XmlIgnore]
        public Color ColorClearance
        {
            get { return Color.FromArgb(ColorValueClearance); }
            set { ColorValueClearance = value.ToArgb(); }
        }

        [XmlIgnore]
        public Color ColorDimension
        {
            get { return Color.FromArgb(ColorValueDimension); }
            set { ColorValueDimension = value.ToArgb(); }
        }

        [XmlIgnore]
        public Color ColorDimText
        {
            get { return Color.FromArgb(ColorValueDimText); }
            set { ColorValueDimText = value.ToArgb(); }
        }

        [XmlIgnore]
        public Color ColorCollision
        {
            get { return Color.FromArgb(ColorValueCollision); }
            set { ColorValueCollision = value.ToArgb(); }
        }

        public AnalysisParameterPdf Clone()
        {
            return new AnalysisParameterPdf
            {
                Name = Name,
                ColorValueStraight = ColorValueStraight,
                ColorValueClearance = ColorValueClearance,
                ColorValueDimension = ColorValueDimension,
                ColorValueDimText = ColorValueDimText,
                ColorValueCollision = ColorValueCollision
            };
        }
    }
}
