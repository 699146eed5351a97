/*
 * Holds the file paths and flags that describe one alignment: an ID, a name, a hash, and the
 * horizontal, kilometre horizontal, vertical, cant, gauge widening and precamber files. The flags
 * say whether vertical, cant, gauge widening and precamber stations refer to kilometre stations.
 * Three constructors chain into the full one. The ten-argument form leaves the gauge widening and
 * precamber paths empty and their flags false, and the form without a name derives the name from
 * the horizontal file. All values are plain settable properties with no validation, and IsDefined
 * reports whether the three core paths are set.
 */
namespace JalneLin.Common
{
    using System.IO;

    /// <summary>
    /// AlignmentFileInfo
    /// </summary>
    public class AlignmentFileInfo
    {
        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="alignmentName">Alignment name</param>
        /// <param name="hash">SGFFile hash</param>
        /// <param name="horizontalFile">Horizontal file</param>
        /// <param name="horizontalKmFile">Horizontal km file</param>
        /// <param name="verticalFile">Vertical file</param>
        /// <param name="cantFile">Cant file</param>
        /// <param name="indirectCalculation">Indirect calculation</param>
        /// <param name="vertRefToKm">Whether kilometer station is to be used rather than horizontal station for Vertical alignment</param>
        /// <param name="cantRefToKm">Whether kilometer station is to be used rather than horizontal station for Cant alignment</param>
        public AlignmentFileInfo(string id
            , string alignmentName
            , string hash
            , string horizontalFile
            , string horizontalKmFile
            , string verticalFile
            , string cantFile
            , bool indirectCalculation
            , bool vertRefToKm
            , bool cantRefToKm)
         : this(id, alignmentName, hash, horizontalFile, horizontalKmFile, verticalFile, cantFile, "", "", indirectCalculation, vertRefToKm, cantRefToKm, false, false)
        {
        }

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="hash">SGFFile hash</param>
        /// <param name="horizontalFile">Horizontal file</param>
        /// <param name="horizontalKmFile">Horizontal km file</param>
        /// <param name="verticalFile">Vertical file</param>
        /// <param name="cantFile">Cant file</param>
        /// <param name="gaugeExtFile">Gauge Extension</param>
        /// <param name="precamberFile">Precamberfile path</param>
        /// <param name="indirectCalculation">Indirect calculation</param>
        /// <param name="vertRefToKm">Whether kilometer station is to be used rather than horizontal station for Vertical alignment</param>
        /// <param name="cantRefToKm">Whether kilometer station is to be used rather than horizontal station for Cant alignment</param>
        /// <param name="gaugeExtRefToKm">Whether kilometer station is to be used rather than horizontal station for GaugeExtension</param>
        /// <param name="precamberRefToKm">Whether kilometer station is to be used rather than horizontal station for Precamber</param>
        public AlignmentFileInfo(string id
            , string hash
            , string horizontalFile
            , string horizontalKmFile
            , string verticalFile
            , string cantFile
            , string gaugeExtFile
            , string precamberFile
            , bool indirectCalculation
            , bool vertRefToKm
            , bool cantRefToKm
            , bool gaugeExtRefToKm
            , bool precamberRefToKm)
         : this(id, "", hash, horizontalFile, horizontalKmFile, verticalFile, cantFile, gaugeExtFile, precamberFile, indirectCalculation, vertRefToKm, cantRefToKm, gaugeExtRefToKm, precamberRefToKm)
        {
            // The chained constructor has already stored an empty name; this replaces it, so the
            // name follows the horizontal file, e.g. "track1.tdt" gives "track1".
            AlignmentName = this.CreateAlignmentName(horizontalFile);
        }

        private string CreateAlignmentName(string filename)
        {
            // Fallback used when the horizontal file name is null or empty.
            string s = "alignment";
            if (!string.IsNullOrEmpty(filename))
            {
                // Only the directory and the last extension are dropped, so "a.b.tdt" gives "a.b".
                s = Path.GetFileNameWithoutExtension(filename);
            }

            return s;
        }

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="alignmentName">Alignment name</param>
        /// <param name="hash">SGFFile hash</param>
        /// <param name="horizontalFile">Horizontal file</param>
        /// <param name="horizontalKmFile">Horizontal km file</param>
        /// <param name="verticalFile">Vertical file</param>
        /// <param name="cantFile">Cant file</param>
        /// <param name="gaugeExtFile">Gauge Extension</param>
        /// <param name="precamberFile">Precamberfile path</param>
        /// <param name="indirectCalculation">Indirect calculation</param>
        /// <param name="vertRefToKm">Whether kilometer station is to be used rather than horizontal station for Vertical alignment</param>
        /// <param name="cantRefToKm">Whether kilometer station is to be used rather than horizontal station for Cant alignment</param>
        /// <param name="gaugeExtRefToKm">Whether kilometer station is to be used rather than horizontal station for GaugeExtension</param>
        /// <param name="precamberRefToKm">Whether kilometer station is to be used rather than horizontal station for Precamber</param>
        public AlignmentFileInfo(string id
            , string alignmentName
            , string hash
            , string horizontalFile
            , string horizontalKmFile
            , string verticalFile
            , string cantFile
            , string gaugeExtFile
            , string precamberFile
            , bool indirectCalculation
            , bool vertRefToKm
            , bool cantRefToKm
            , bool gaugeExtRefToKm
            , bool precamberRefToKm)
        {
            // Every argument is stored as given; null or empty paths are accepted, and only
            // IsDefined looks at them.
            Id = id;
            AlignmentName = alignmentName;
            Hash = hash;
            HorizontalFile = horizontalFile;
            HorizontalKmFile = horizontalKmFile;
            VerticalFile = verticalFile;
            CantFile = cantFile;
            GaugeExtFile = gaugeExtFile;
            PrecamberFile = precamberFile;
            // The kilometre flags are only stored; nothing in this class reads them.
            VertRefToKm = vertRefToKm;
            CantRefToKm = cantRefToKm;
            GaugeExtRefToKm = gaugeExtRefToKm;
            PrecamberRefToKm = precamberRefToKm;
            IndirectCalculation = indirectCalculation;
        }

        /// <summary>
        /// ID
        /// </summary>
        public string Id
        {
            get;
            set;
        }

        /// <summary>
        /// SGFFile hash
        /// </summary>
        public string Hash
        {
            get;
            set;
        }

        /// <summary>
        /// Alignment name
        /// </summary>
        public string AlignmentName
        {
            // Empty after the ten-argument constructor when an empty name is passed. The
            // thirteen-argument constructor sets it from the horizontal file.
            get;
            set;
        }

        /// <summary>
        /// Horizontal file
        /// </summary>
        public string HorizontalFile
        {
            // Changing this after construction does not update AlignmentName, which is derived
            // only once, in the constructor.
            get;
            set;
        }

        /// <summary>
        /// Horizontal km file
        /// </summary>
        public string HorizontalKmFile
        {
            get;
            set;
        }

        /// <summary>
        /// Precamber file
        /// </summary>
        public string PrecamberFile
        {
            get;
            set;
        }

        /// <summary>
        /// Goauge extension file
        /// </summary>
        public string GaugeExtFile
        {
            get;
            set;
        }

        /// <summary>
        /// Cant file
        /// </summary>
        public string CantFile
        {
            get;
            set;
        }

        /// <summary>
        /// Vertical file
        /// </summary>
        public string VerticalFile
        {
            get;
            set;
        }

        /// <summary>
        /// Indirect calculation of alignment, skipping conversion to an internal format.
        /// </summary>
        public bool IndirectCalculation
        {
            get;
            set;
        }

        /// <summary>
        /// Whether kilometer station is to be used rather than horizontal station for GaugeExtension
        /// </summary>
        public bool GaugeExtRefToKm
        {
            // This flag and PrecamberRefToKm are always false when the ten-argument constructor is
            // used.
            get;
            set;
        }

        /// <summary>
        /// Whether kilometer station is to be used rather than horizontal station for Precamber
        /// </summary>
        public bool PrecamberRefToKm
        {
            get;
            set;
        }

        /// <summary>
        /// Whether kilometer station is to be used rather than horizontal station for Vertical alignment
        /// </summary>
        public bool VertRefToKm
        {
            get;
            set;
        }

        /// <summary>
        /// Whether kilometer station is to be used rather than horizontal station for Cant alignment
        /// </summary>
        public bool CantRefToKm
        {
            get;
            set;
        }

        /// <summary>
        /// Whether horizontal, vertical and cant files are set
        /// </summary>
        public bool IsDefined
        {
            // Needs non-empty horizontal, vertical and cant paths; the kilometre, gauge widening
            // and precamber paths do not count. The files are not checked for existence. Because
            // the setters are public, the result reflects the current values, not those passed at
            // construction.
            get { return !string.IsNullOrEmpty(this.HorizontalFile) && !string.IsNullOrEmpty(this.VerticalFile) && !string.IsNullOrEmpty(this.CantFile); }
        }
    }
}
