/*
 * Holds the project-wide analysis settings: track constants, scanner values, a fixed set of
 * drawing layers with their colours, and the display colours. The layers live in ZalvaVia.SiLayer
 * fields that the XML serializer skips. XML reads and writes go through the matching LayerX
 * properties, which wrap each layer in SiLayerXml, while binary serialization stores the fields
 * directly. OnDeserialized repairs binary streams that lack LayerClearance2, and both the
 * constructor and Clone lock the two clearance layers. IsEqual compares every setting, and
 * compares the layers through the ordered list built by SiLayerList.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace ValraVan
{
    [Serializable]
    public class AnalysisParameterCommon
    {
        /// <summary>
        /// Clone falls back to this same 1.435 when the stored value is zero or negative.
        /// </summary>
        public double NormGauge = 1.435;
        /// <summary>
        /// Clone falls back to 1.5 only when CantBase is exactly zero; a negative value is copied
        /// unchanged.
        /// </summary>
        public double CantBase = 1.5;
        public int CoordSystem = 0;

        #region Grafische Objekte

        /// <summary>
        /// Each layer is XmlIgnore'd because the XML form is written through the matching LayerX
        /// property below; binary serialization still stores the field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore] public ZalvaVia.SiLayer Layer0 = new ZalvaVia.SiLayer("0", System.Drawing.Color.White, "0");

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerPoints = new ZalvaVia.SiLayer("Points", System.Drawing.Color.White, "Points");

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerPolylineStraight =
            new ZalvaVia.SiLayer("PolylineStraight", System.Drawing.Color.DodgerBlue, "PolylineStraight");

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerPolylineStraightVerteces = new ZalvaVia.SiLayer("PolylineStraightVertices",
            System.Drawing.Color.Yellow, "PolylineStraightVertices");

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerAreaOfInterest =
            new ZalvaVia.SiLayer("AreaOfInterest", System.Drawing.Color.Gray, "AreaOfInterest",
                System.Drawing.Drawing2D.DashStyle.Dash);

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerRailFigures = new ZalvaVia.SiLayer("RailFigures", System.Drawing.Color.DarkRed, "RailFigures");

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerClearance = new ZalvaVia.SiLayer("Clearance", System.Drawing.Color.Orange, "Clearance");

		/// <summary>
		/// OptionalField lets binary streams written without this field still load. Such streams
		/// leave it null, and OnDeserialized then fills it in. The default is orange with alpha
		/// 127, about half opacity.
		/// </summary>
		[OptionalField(VersionAdded = 2)]
		[System.Xml.Serialization.XmlIgnore]
		public ZalvaVia.SiLayer LayerClearance2 = new ZalvaVia.SiLayer("Clearance2", 
			Color.FromArgb(127, Color.Orange), "Clearance2");

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerDimensions = new ZalvaVia.SiLayer("Dimensions", System.Drawing.Color.Green, "Dimensions");

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerCollision = new ZalvaVia.SiLayer("Collision", System.Drawing.Color.Red, "Collision");

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerUser1 = new ZalvaVia.SiLayer("LayerUser1", System.Drawing.Color.White, "");

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerUser2 = new ZalvaVia.SiLayer("LayerUser2", System.Drawing.Color.White, "");

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerUser3 = new ZalvaVia.SiLayer("LayerUser3", System.Drawing.Color.White, "");

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerUser4 = new ZalvaVia.SiLayer("LayerUser4", System.Drawing.Color.White, "");

        [System.Xml.Serialization.XmlIgnore]
        public ZalvaVia.SiLayer LayerUser5 = new ZalvaVia.SiLayer("LayerUser5", System.Drawing.Color.White, "");

        /// <summary>
        /// Runs after binary deserialization, which does not run field initializers, so a stream
        /// without LayerClearance2 leaves it null. If the layer already has a name it is kept;
        /// otherwise a replacement is derived from LayerClearance.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        public void OnDeserialized(StreamingContext sc)
        {
            if ((LayerClearance2 != null) && (!string.IsNullOrEmpty(LayerClearance2.Name)))
            {
                return;
            }

            // Example: a LayerClearance colour of (255, 165, 0) gives the new layer ARGB (127,
            // 255, 165, 0), the same hue at about half opacity. Without a named LayerClearance,
            // plain orange is used instead.
            var color = ((LayerClearance != null) && (!string.IsNullOrEmpty(LayerClearance.Name)))
                    ? LayerClearance.Color
                    : System.Drawing.Color.Orange;

            color = Color.FromArgb(127, color.R, color.G, color.B);

            LayerClearance2 = new ZalvaVia.SiLayer("Clearance2", color, "Clearance2");
        }

        /// <summary>
        /// This pattern repeats for every layer. The getter builds a new SiLayerXml on each call.
        /// The setter copies the loaded values into the existing layer object with Set instead of
        /// replacing it, so code holding that layer object sees the loaded values.
        /// </summary>
        public SiLayerXml LayerX0
        {
            get { return new SiLayerXml(Layer0); }
            set { Layer0.Set(value.AsSiLayer()); }
        }
        public SiLayerXml LayerXPoints
        {
            get { return new SiLayerXml(LayerPoints); }
            set { LayerPoints.Set(value.AsSiLayer()); }
        }
        public SiLayerXml LayerXPolylineStraight
        {
            get { return new SiLayerXml(LayerPolylineStraight); }
            set { LayerPolylineStraight.Set(value.AsSiLayer()); }
        }
        public SiLayerXml LayerXPolylineStraightVerteces
        {
            get { return new SiLayerXml(LayerPolylineStraightVerteces); }
            set { LayerPolylineStraightVerteces.Set(value.AsSiLayer()); }
        }
        public SiLayerXml LayerXAreaOfInterest
        {
            get { return new SiLayerXml(LayerAreaOfInterest); }
            set { LayerAreaOfInterest.Set(value.AsSiLayer()); }
        }
        public SiLayerXml LayerXRailFigures
        {
            get { return new SiLayerXml(LayerRailFigures); }
            set { LayerRailFigures.Set(value.AsSiLayer()); }
        }
        public SiLayerXml LayerXClearance
        {
            get { return new SiLayerXml(LayerClearance); }
            set { LayerClearance.Set(value.AsSiLayer()); }
        }
        /// <summary>
        /// XML input without this element never calls the setter, so the initialized default
        /// LayerClearance2 stays in place.
        /// </summary>
        public SiLayerXml LayerXClearance2
        {
            get { return new SiLayerXml(LayerClearance2); }
            set { LayerClearance2.Set(value.AsSiLayer()); }
        }
        public SiLayerXml LayerXDimensions
        {
            get { return new SiLayerXml(LayerDimensions); }
            set { LayerDimensions.Set(value.AsSiLayer()); }
        }
        public SiLayerXml LayerXCollision
        {
            get { return new SiLayerXml(LayerCollision); }
            set { LayerCollision.Set(value.AsSiLayer()); }
        }

        public SiLayerXml LayerXUser1
        {
            get { return new SiLayerXml(LayerUser1); }
            set { LayerUser1.Set(value.AsSiLayer()); }
        }

        public SiLayerXml LayerXUser2
        {
            get { return new SiLayerXml(LayerUser2); }
            set { LayerUser2.Set(value.AsSiLayer()); }
        }

        public SiLayerXml LayerXUser3
        {
            get { return new SiLayerXml(LayerUser3); }
            set { LayerUser3.Set(value.AsSiLayer()); }
        }

        public SiLayerXml LayerXUser4
        {
            get { return new SiLayerXml(LayerUser4); }
            set { LayerUser4.Set(value.AsSiLayer()); }
        }

        public SiLayerXml LayerXUser5
        {
            get { return new SiLayerXml(LayerUser5); }
            set { LayerUser5.Set(value.AsSiLayer()); }
        }

        /// <summary>
        /// Locks both clearance layers on every new instance, including those the XML serializer
        /// creates, since it runs this constructor; binary deserialization does not run it.
        /// </summary>
        public AnalysisParameterCommon()
        {
            LayerClearance.IsLocked = true;
            LayerClearance2.IsLocked = true;
        }

        #endregion

        /// <summary>
        /// Colours are kept as ARGB integers, which both serializers can write. The XmlIgnore'd
        /// Color property converts on every get and set, so the integer is the only stored state.
        /// </summary>
        public int ColorValueDeactivated = System.Drawing.Color.DarkRed.ToArgb();
        [System.Xml.Serialization.XmlIgnore]
        public System.Drawing.Color ColorDeactivated
        {
            get => System.Drawing.Color.FromArgb(ColorValueDeactivated);
            set => ColorValueDeactivated = value.ToArgb();
        }
        public int ColorValueBackground = System.Drawing.Color.Black.ToArgb();
        [System.Xml.Serialization.XmlIgnore]
        public System.Drawing.Color ColorBackground
        {
            get => System.Drawing.Color.FromArgb(ColorValueBackground);
            set => ColorValueBackground = value.ToArgb();
        }
        public int MaxPointsPerSection = 100000;
        public double ScannerDq = 0.72;
        public double ScannerDh = 0.78;
        public string RailFigure = "";

        /// <summary>
        /// Builds an independent copy in which every layer is a new SiLayer made through its copy
        /// constructor. Invalid values are replaced by defaults: a NormGauge of 0 or -1 becomes
        /// 1.435, and a CantBase of 0 becomes 1.5.
        /// </summary>
        public AnalysisParameterCommon Clone()
        {
            var apc = new AnalysisParameterCommon();
            if (NormGauge > 0.0)
                apc.NormGauge = NormGauge;
            else
                apc.NormGauge = 1.435;
            if (CantBase != 0.0)
                apc.CantBase = CantBase;
            else
                apc.CantBase = 1.5;
            apc.Layer0 = new ZalvaVia.SiLayer(Layer0);
            apc.LayerPoints = new ZalvaVia.SiLayer(LayerPoints);
            apc.LayerPolylineStraight = new ZalvaVia.SiLayer(LayerPolylineStraight);
            apc.LayerPolylineStraightVerteces = new ZalvaVia.SiLayer(LayerPolylineStraightVerteces);
            apc.LayerAreaOfInterest = new ZalvaVia.SiLayer(LayerAreaOfInterest);
            apc.LayerRailFigures = new ZalvaVia.SiLayer(LayerRailFigures);
            apc.LayerClearance = new ZalvaVia.SiLayer(LayerClearance);
            apc.LayerClearance2 = new ZalvaVia.SiLayer(LayerClearance2);
            // The clearance layers are locked again after copying, so the clone has them locked
            // whatever the source's lock state.
            apc.LayerClearance.IsLocked = true;
            apc.LayerClearance2.IsLocked = true;
            apc.LayerDimensions = new ZalvaVia.SiLayer(LayerDimensions);
            apc.LayerCollision = new ZalvaVia.SiLayer(LayerCollision);
            apc.LayerUser1 = new ZalvaVia.SiLayer(LayerUser1);
            apc.LayerUser2 = new ZalvaVia.SiLayer(LayerUser2);
            apc.LayerUser3 = new ZalvaVia.SiLayer(LayerUser3);
            apc.LayerUser4 = new ZalvaVia.SiLayer(LayerUser4);
            apc.LayerUser5 = new ZalvaVia.SiLayer(LayerUser5);
            apc.ColorValueDeactivated = ColorValueDeactivated;
            apc.ColorValueBackground = ColorValueBackground;
            apc.MaxPointsPerSection = MaxPointsPerSection;
            apc.ScannerDq = ScannerDq;
            apc.ScannerDh = ScannerDh;
            apc.CoordSystem = CoordSystem;
            apc.RailFigure = RailFigure;
            // A null RailFigure, which a deserialized object can carry, becomes an empty string.
            if (apc.RailFigure == null)
                apc.RailFigure = "";
            return apc;
        }

        /// <summary>
        /// Returns false at the first differing setting. Numbers are compared exactly, so values
        /// that differ only by rounding count as different. A null argument throws.
        /// </summary>
        public bool IsEqual(AnalysisParameterCommon a)
        {
            if (a.NormGauge != NormGauge) return false;
            if (a.CantBase != CantBase) return false;
            // Both sides build their layer lists in the same fixed order, so each layer meets its
            // counterpart; the outcome depends on how SiLayerList defines Equals.
            if (!a.SiLayerList().Equals(SiLayerList())) return false;
            if (a.ColorValueDeactivated != ColorValueDeactivated) return false;
            if (a.ColorValueBackground != ColorValueBackground) return false;
            if (a.MaxPointsPerSection != MaxPointsPerSection) return false;
            if (a.ScannerDq != ScannerDq) return false;
            if (a.ScannerDh != ScannerDh) return false;
            if (a.CoordSystem != CoordSystem) return false;
            // RailFigure ignores case, so "ABC" matches "abc"; two nulls also compare as equal.
            if (string.Compare(a.RailFigure, RailFigure, true) != 0) return false;
            return true;
        }

        /// <summary>
        /// Adds the layer fields in a fixed order that IsEqual relies on to line up layers between
        /// two instances.
        /// </summary>
        public ZalvaVia.SiLayerList SiLayerList()
        {
            var ll = new ZalvaVia.SiLayerList();
            ll.Add(Layer0);
            ll.Add(LayerPoints);
            ll.Add(LayerPolylineStraight);
            ll.Add(LayerPolylineStraightVerteces);
            ll.Add(LayerAreaOfInterest);
            ll.Add(LayerRailFigures);
            ll.Add(LayerClearance);
            ll.Add(LayerClearance2);
            ll.Add(LayerDimensions);
            ll.Add(LayerCollision);
            ll.Add(LayerUser1);
            ll.Add(LayerUser2);
            ll.Add(LayerUser3);
            ll.Add(LayerUser4);
            ll.Add(LayerUser5);
            return ll;
        }
    }
}
