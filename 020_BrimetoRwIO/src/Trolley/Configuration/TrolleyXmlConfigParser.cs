/*
 * Reads odometer and gauge sensor calibration from a main board XML configuration. The constructor
 * loads the file or takes a ready document and checks at once that its root is ConfigMainBoard, so
 * a wrong file fails before any property is read. Each sensor property reads its element and two
 * attributes from the root on every access and returns a new sensor object. It returns null when
 * the element or either attribute is missing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Brimeto.Rw.Core.Devices.Trolleys.Sensors;

namespace Brimeto.Rw.IO.Trolley.Configuration
{
    /// <summary>
    ///     Reads and processes 'ConfigMainBoard.xml' config files.
    /// </summary>
    public class TrolleyXmlConfigParser
    {
        /// <summary>
        /// Attribute values are parsed with the invariant format, so '1.25' reads as 1.25 whatever
        /// the machine culture.
        /// </summary>
        private static readonly NumberFormatInfo Nf = NumberFormatInfo.InvariantInfo;

        private readonly XDocument _doc;
        private readonly XElement _root;

        /// <summary>
        ///     Constructor of <see cref="TrolleyXmlConfigParser" />.
        /// </summary>
        /// <param name="filename">The xml file name of the config file.</param>
        public TrolleyXmlConfigParser(string filename) : this(XDocument.Load(filename))
        {
        }

        /// <summary>
        ///     Constructor of <see cref="TrolleyXmlConfigParser" />.
        /// </summary>
        /// <param name="document">The xml document of the config file.</param>
        public TrolleyXmlConfigParser(XDocument document)
        {
            _doc = document;
            // Checked once here, so the properties can use _root without a null test.
            _root = VerifyRoot();
        }

        /// <summary>
        ///     Reads the <see cref="OdometerSensor" />-entry form config file (may be null).
        /// </summary>
        public OdometerSensor OdometerSensor
        {
            get
            {
                // Only a direct child of the root is found; an Odometer element nested deeper is
                // not.
                var odo = _root.Element("Odometer");
                if (odo == null)
                {
                    return null;
                }
                var tpmA = odo.Attribute("Tpm");
                var scaleA = odo.Attribute("Scale");
                // A missing attribute gives null rather than an exception, while text that is
                // present but not a number makes double.Parse throw.
                if (tpmA == null || scaleA == null)
                {
                    return null;
                }
                // Tpm and Scale are passed to OdometerSensor unchanged, in that order.
                var tpm = double.Parse(tpmA.Value, Nf);
                var scale = double.Parse(scaleA.Value, Nf);
                return new OdometerSensor(tpm, scale);
            }
        }

        /// <summary>
        ///     Reads the <see cref="GaugeSensor" />-entry form config file (may be null).
        /// </summary>
        public GaugeSensor GaugeSensor
        {
            get
            {
                var gauge = _root.Element("Gauge");
                if (gauge == null)
                {
                    return null;
                }
                var calA = gauge.Attribute("Calibration");
                var scaleA = gauge.Attribute("Scale");
                // Calibration and Scale must both be present; either one alone gives null.
                if (calA == null || scaleA == null)
                {
                    return null;
                }
                var calibration = double.Parse(calA.Value, Nf);
                var scale = double.Parse(scaleA.Value, Nf);
                return new GaugeSensor(calibration, scale);
            }
        }

        private XElement VerifyRoot()
        {
            var root = _doc.Root;
            if (root == null || root.Name == null)
            {
                throw new ArgumentException("document has not root");
            }
            // Only the local name is compared, so a namespace on the root is accepted;
            // string.Equals compares ordinally and case-sensitively.
            if (!string.Equals(root.Name.LocalName, "ConfigMainBoard"))
            {
                throw new InvalidDataException("Expected <ConfigMainBoard..> element, but found " + root.Name);
            }
            return root;
        }
    }
}
