/*
 * Wraps one alignment object, built either from design files (through AlignmentDatafactory) or
 * from an existing BSplineTrack, and forwards transformations, chainage conversions, geometry
 * queries and reference-rail settings to it. The constructors read the precamber records first.
 * When a cant offset file exists, they also parse it into height offset metadata, and both are
 * then passed to the factory. Transformations for DB2020 run only once the wrapped alignment is
 * spline-based. ConvertToBSplineTrackAlignment produces that by feeding the current alignment into
 * a BSplineTrackFactory and wrapping the resulting track in a new instance.
 * CreateWithUpdatedReferenceRails rebuilds such a spline track with caller-given reference rails,
 * and main points are generated once and cached.
 */
using ASTCalc;
using JalneLin.Interfaces;
using SurvComCE.Berechnung;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.Generic;
using Brimeto.Rw.Core.Track.Metadata.Generic.AlignmentFiles;
using Brimeto.Rw.Core.Track.Metadata.Generic.HeightOffset;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.JalneLin.Alignments;
using Brimeto.Rw.JalneLin.Common;
using Brimeto.Rw.JalneLin.Interfaces;
using Brimeto.Rw.JalneLin.IO.Import;
using Brimeto.Rw.JalneLin.Mainpoints;
using Brimeto.Rw.JalneLin.Provider;
using Brimeto.Rw.JalneLin;
using VerticalCurveType = Brimeto.Rw.JalneLin.VerticalCurveType;
using Direction = ASTCalc.Direction;


namespace JalneLin
{
    /// <summary>
    /// Wrapper-Class for all calculations with the alignment functions.
    /// </summary>
    public class Alignment
    {
        /// <summary>
        /// Kept only by the constructors that call the instance CreateAlignment. The settings-based
        /// and spline-track constructors leave it null, and no member of this class reads it after
        /// construction.
        /// </summary>
        private readonly AlignmentDatafactory _IAlignmentDatafactory;
        /// <summary>
        /// The object that every query, transformation and setting in this class delegates to. It
        /// is assigned once per constructor, so writable flags such as IndBerKmtr or MaxOffsetValue
        /// change state that all later calls on this instance see.
        /// </summary>
        private readonly IAlignment _IAlignment;

        /// <summary>
        /// Track type given at construction. GetDeltaHGradient and
        /// GetHeightCorrectedLinePointElevation switch on it, and the transformation methods reject
        /// DB2020 unless the wrapped alignment is spline-based.
        /// </summary>
        private readonly TrackType _tracktype;
        /// <summary>
        /// Set only by the two constructors that take AlignmentFiles; everywhere else it keeps
        /// default(Side). Its only use is to pass it to BSplineTrackFactory during conversion.
        /// </summary>
        private readonly Side _db2020FieldSide;
        /// <summary>
        /// For the spline-track constructor this comes from the first vertical element in the track
        /// metadata rather than from a parameter. ConvertToBSplineTrackAlignment passes it on to
        /// the factory.
        /// </summary>
        private readonly VerticalCurveType _verticalCurveType;

        /// <summary>
        /// Returned by PrecamberFile and handed to spline alignments created from this one.
        /// Constructors that receive precamber records instead of a file name store string.Empty.
        /// </summary>
        private readonly string _precamberFile;
        /// <summary>
        /// Assigned only when a cant offset file name is given and the file exists, even if parsing
        /// it then fails; otherwise it stays null.
        /// </summary>
        private readonly string _cantOffsetsFile;
        /// <summary>
        /// Cache for GetAllMainpoints; null until the first request, then reused for the lifetime
        /// of the instance.
        /// </summary>
        private List<MainpointElement> _MainpointElementList;

        /// <summary>
        /// Creates instance of the <see cref="Alignment"/>-class
        /// </summary>
        /// <param name="calcMethod">Calculation method</param>
        /// <param name="verticalCurveTyp">Type of vertical curvature</param>
        public Alignment(TrackType calcMethod, VerticalCurveType verticalCurveTyp)
        {
            // Only the track type reaches the factory here, so no design files are read. The
            // DB2020 field side and cant offset file stay at their defaults.
            this._IAlignmentDatafactory = new AlignmentDatafactory();
            this._IAlignment = this._IAlignmentDatafactory.CreateAlignment(calcMethod);

            this._tracktype = calcMethod;
            // Stored as an empty string so that PrecamberFile does not return null for an
            // alignment built without files.
            this._precamberFile = string.Empty;
            this._verticalCurveType = verticalCurveTyp;
        }

        /// <summary>
        ///  Creates instance of the <see cref="Alignment"/>-class
        /// </summary>
        /// <param name="files">Files used to import the alignment.</param>
        /// <param name="trackType">Calculation method.</param>
        /// <param name="db2020FieldSide">Database 2020 Geometry Side.</param>
        /// <param name="verticalCurveType">Vertical curve type.</param>
        /// <param name="indirectCalculation">Indirect calculation of chainage values using a result of the inverse calculation.</param>
        /// <param name="perpendicularToGradient">Indicates if the transformation result delta-h is perpendicular to the gradient direction.</param>
        /// <param name="perpendicularToCant">Indicates if the transformation result delta-h is perpendicular ot the cant direction.</param>
        /// <param name="maxOffsetValue">Maximum valid lateral offset.</param>
        /// <exception cref="ArgumentNullException">Given file object is null.</exception>
        public Alignment(AlignmentFiles files,
                          TrackType trackType,
                          Side db2020FieldSide,
                          VerticalCurveType verticalCurveType,
                          bool indirectCalculation,
                          bool perpendicularToGradient,
                          bool perpendicularToCant,
                          double maxOffsetValue)
        {
            // Checked before any file is touched, so a null argument never leads to a partial
            // read.
            if (files == null)
                throw new ArgumentNullException();

            //read precamber
            var precamberreader = new PrecamberReader();
            // The precamber records are read first because the factory call below takes them as an
            // argument; the file name itself is kept separately for PrecamberFile.
            List<IPrecamberRecord> precamber = precamberreader.Read(files.PrecamberFile);

            // Stays null when no cant offset file is usable, and the alignment is then built
            // without height offset metadata.
            TrackHeightOffsetMetadata sideSlopeMetadata = null;
            // An empty name is skipped without touching the file system, and a missing file is
            // skipped instead of letting StreamReader throw.
            if (!string.IsNullOrEmpty(files.CantOffsetFile) && File.Exists(files.CantOffsetFile))
            {
                _cantOffsetsFile = files.CantOffsetFile;
                // The reader is disposed when the block ends, whether TryParse succeeds, fails or
                // throws.
                using (TextReader reader = new StreamReader(files.CantOffsetFile))
                {
                    // A file that does not parse is ignored rather than reported. The explicit
                    // reset ensures that no partly filled out value is handed to the factory.
                    if (!TrackHeightOffsetMetadata.TryParse(reader, out sideSlopeMetadata))
                        sideSlopeMetadata = null;
                }
            }

            this._IAlignmentDatafactory = new AlignmentDatafactory();
            // The flag arguments come before the file names in the order the factory overload
            // expects. Several neighbouring parameters share the types bool or string, so a
            // swapped pair would still compile.
            this._IAlignment = this._IAlignmentDatafactory.CreateAlignment(trackType,
                                                                           indirectCalculation,
                                                                           files.VerticalRefersToChainage,
                                                                           perpendicularToGradient,
                                                                           files.CantRefersToChainage,
                                                                           perpendicularToCant,
                                                                           files.GaugeExtensionRefersToChainage,
                                                                           
                                                                           files.HorizontalFile,
                                                                           files.ChainageFile,
                                                                           files.VerticalFile,
                                                                           files.CantFile,
                                                                           files.GaugeExtensionFile,
                                                                           verticalCurveType,
                                                                           maxOffsetValue,
                                                                           precamber,
                                                                           sideSlopeMetadata);


            this._tracktype = trackType;
            // Only this constructor and the settings-based one record the field side.
            // ConvertToBSplineTrackAlignment later forwards it to the spline factory.
            this._db2020FieldSide = db2020FieldSide;
            this._verticalCurveType = verticalCurveType;
            this._precamberFile = files.PrecamberFile;
        }

        /// <summary>
        /// Creates instance of the <see cref="Alignment"/>-class
        /// </summary>
        /// <param name="calcMethod">Calculation method</param>
        /// <param name="indBerKmtr">Indirect calculation of chainage values using a result of the inverse calculation</param>
        /// <param name="gradBezugZuKmtr">Reference alignment gradient is referring to the chainage</param>
        /// <param name="berSenkGrad">Transformation result delta-h is perpendicular to the gradient direction</param>
        /// <param name="ueBezugZuKmtr">Cant alignment is referring to the chainage</param>
        /// <param name="berSenkZurUe">Transformation result delta-h is perpendicular to the cant direction</param>
        /// <param name="horAlignmentFile">File with horizontal parameter of the reference alignment</param>
        /// <param name="horAlignmentKmFile">File with terrestrical definition of measurement sections</param>
        /// <param name="vertAlignmentFile">File with vertical parameter of the reference alignment</param>
        /// <param name="cantAlignmentFile">File with cant parameter of the reference alignment</param>
        /// <param name="verticalCurveTyp">Type of vertical curvature</param>
        /// <param name="maxOffsetValue">Maximum valid lateral offset</param>
        public Alignment(TrackType calcMethod, bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe,
                         string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile,
                         VerticalCurveType verticalCurveTyp, double maxOffsetValue) :
            this(calcMethod, indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, false, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, "", verticalCurveTyp, maxOffsetValue, "")
        {
        }

        /// <summary>
        /// Creates instance of the <see cref="Alignment"/>-class
        /// </summary>
        /// <param name="calcMethod">Calculation method</param>
        /// <param name="indBerKmtr">Indirect calculation of chainage values using a result of the inverse calculation</param>
        /// <param name="gradBezugZuKmtr">Reference alignment gradient is referring to the chainage</param>
        /// <param name="berSenkGrad">Transformation result delta-h is perpendicular to the gradient direction</param>
        /// <param name="ueBezugZuKmtr">Cant alignment is referring to the chainage</param>
        /// <param name="berSenkZurUe">Transformation result delta-h is perpendicular to the cant direction</param>
        /// <param name="gaugeExtZuKmtr">Gauge extension is referring to the chainage</param>
        /// <param name="horAlignmentFile">File with horizontal parameter of the reference alignment</param>
        /// <param name="horAlignmentKmFile">File with terrestrical definition of measurement sections</param>
        /// <param name="vertAlignmentFile">File with vertical parameter of the reference alignment</param>
        /// <param name="cantAlignmentFile">File with cant parameter of the reference alignment</param>
        /// <param name="gaugeExtFile">File with gauge extension of the reference alignment</param>
        /// <param name="verticalCurveTyp">Type of vertical curvature</param>
        /// <param name="maxOffsetValue">Maximum valid lateral offset</param>
        /// <param name="precamberFile">Filename of the precamber data file.</param>
        public Alignment(TrackType calcMethod, bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr,
                         string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile,
                         VerticalCurveType verticalCurveTyp, double maxOffsetValue, string precamberFile)
        {
            var precamberreader = new PrecamberReader();
            // The records read from precamberFile go to the factory, while the name is stored for
            // PrecamberFile and for any spline alignment converted from this instance.
            List<IPrecamberRecord> precamber = precamberreader.Read(precamberFile);

            this._IAlignmentDatafactory = new AlignmentDatafactory();
            this._IAlignment = this._IAlignmentDatafactory.CreateAlignment(calcMethod,
                                                                           indBerKmtr,
                                                                           gradBezugZuKmtr,
                                                                           berSenkGrad,
                                                                           ueBezugZuKmtr,
                                                                           berSenkZurUe,
                                                                           gaugeExtZuKmtr,
                                                                           horAlignmentFile,
                                                                           horAlignmentKmFile,
                                                                           vertAlignmentFile,
                                                                           cantAlignmentFile,
                                                                           gaugeExtFile,
                                                                           verticalCurveTyp,
                                                                           maxOffsetValue,
                                                                           precamber);

            this._tracktype = calcMethod;
            this._verticalCurveType = verticalCurveTyp;
            this._precamberFile = precamberFile;
        }

        /// <summary>
        /// Creates instance of the <see cref="Alignment"/>-class
        /// </summary>
        /// <param name="calcMethod">Calculation method</param>
        /// <param name="indBerKmtr">Indirect calculation of chainage values using a result of the inverse calculation</param>
        /// <param name="gradBezugZuKmtr">Reference alignment gradient is referring to the chainage</param>
        /// <param name="berSenkGrad">Transformation result delta-h is perpendicular to the gradient direction</param>
        /// <param name="ueBezugZuKmtr">Cant alignment is referring to the chainage</param>
        /// <param name="berSenkZurUe">Transformation result delta-h is perpendicular to the cant direction</param>
        /// <param name="gaugeExtZuKmtr">Gauge extension is referring to the chainage</param>
        /// <param name="horAlignmentFile">File with horizontal parameter of the reference alignment</param>
        /// <param name="horAlignmentKmFile">File with terrestrical definition of measurement sections</param>
        /// <param name="vertAlignmentFile">File with vertical parameter of the reference alignment</param>
        /// <param name="cantAlignmentFile">File with cant parameter of the reference alignment</param>
        /// <param name="gaugeExtFile">File with gauge extension of the reference alignment</param>
        /// <param name="verticalCurveTyp">Type of vertical curvature</param>
        /// <param name="precamber">Precamber values.</param>
        public Alignment(TrackType calcMethod, bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr,
                         string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile,
                         VerticalCurveType verticalCurveTyp, List<IPrecamberRecord> precamber)
        {
            this._IAlignmentDatafactory = new AlignmentDatafactory();
            // Unlike the overload that takes maxOffsetValue, this one always passes 100 as the
            // maximum valid lateral offset. The MaxOffsetValue setter can change it after
            // construction.
            this._IAlignment = this._IAlignmentDatafactory.CreateAlignment(calcMethod,
                                                                           indBerKmtr,
                                                                           gradBezugZuKmtr,
                                                                           berSenkGrad,
                                                                           ueBezugZuKmtr,
                                                                           berSenkZurUe,
                                                                           gaugeExtZuKmtr,
                                                                           horAlignmentFile,
                                                                           horAlignmentKmFile,
                                                                           vertAlignmentFile,
                                                                           cantAlignmentFile,
                                                                           gaugeExtFile,
                                                                           verticalCurveTyp,
                                                                           100,
                                                                           precamber);

            this._tracktype = calcMethod;
            this._verticalCurveType = verticalCurveTyp;
            // The precamber arrives as records, so there is no file name to keep and PrecamberFile
            // returns string.Empty.
            this._precamberFile = string.Empty;
        }

        /// <summary>
        /// Creates instance of the <see cref="Alignment"/>-class
        /// </summary>
        /// <param name="calcMethod">Calculation method</param>
        /// <param name="indBerKmtr">Indirect calculation of chainage values using a result of the inverse calculation</param>
        /// <param name="gradBezugZuKmtr">Reference alignment gradient is referring to the chainage</param>
        /// <param name="berSenkGrad">Transformation result delta-h is perpendicular to the gradient direction</param>
        /// <param name="ueBezugZuKmtr">Cant alignment is referring to the chainage</param>
        /// <param name="berSenkZurUe">Transformation result delta-h is perpendicular to the cant direction</param>
        /// <param name="gaugeExtZuKmtr">Gauge extension is referring to the chainage</param>
        /// <param name="horAlignmentFile">File with horizontal parameter of the reference alignment</param>
        /// <param name="horAlignmentKmFile">File with terrestrical definition of measurement sections</param>
        /// <param name="vertAlignmentFile">File with vertical parameter of the reference alignment</param>
        /// <param name="cantAlignmentFile">File with cant parameter of the reference alignment</param>
        /// <param name="gaugeExtFile">File with gauge extension of the reference alignment</param>
        /// <param name="verticalCurveTyp">Type of vertical curvature</param>
        /// <param name="maxOffsetValue">Maximum valid lateral offset</param>
        /// <param name="precamber">Precamber values.</param>
        public Alignment(TrackType calcMethod, bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr,
                         string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile,
                         VerticalCurveType verticalCurveTyp, double maxOffsetValue, List<IPrecamberRecord> precamber)
        {
            this._IAlignmentDatafactory = new AlignmentDatafactory();
            // Same as the overload above except that the caller supplies the maximum offset
            // instead of the fixed value.
            this._IAlignment = this._IAlignmentDatafactory.CreateAlignment(calcMethod,
                                                                           indBerKmtr,
                                                                           gradBezugZuKmtr,
                                                                           berSenkGrad,
                                                                           ueBezugZuKmtr,
                                                                           berSenkZurUe,
                                                                           gaugeExtZuKmtr,
                                                                           horAlignmentFile,
                                                                           horAlignmentKmFile,
                                                                           vertAlignmentFile,
                                                                           cantAlignmentFile,
                                                                           gaugeExtFile,
                                                                           verticalCurveTyp,
                                                                           maxOffsetValue,
                                                                           precamber);

            this._tracktype = calcMethod;
            this._verticalCurveType = verticalCurveTyp;
            this._precamberFile = string.Empty;
        }

        /// <summary>
        /// Creates instance of the <see cref="Alignment"/>-class
        /// </summary>
        /// <param name="files">Files used to import the alignment.</param>
        /// <param name="settings">Alignment settings.</param>
        public Alignment(AlignmentFiles files, AlignmentSettings settings)
        {
            // Both arguments are validated before any file is read; unlike the other
            // AlignmentFiles constructor, the exceptions name the parameter.
            if (files == null)
                throw new ArgumentNullException(nameof(files));
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            //read precamber
            var precamberreader = new PrecamberReader();
            List<IPrecamberRecord> precamber = precamberreader.Read(files.PrecamberFile);

            TrackHeightOffsetMetadata sideSlopeMetadata = null;
            // Cant offset handling matches the other AlignmentFiles constructor: the file is used
            // only if named and present, and a parse failure leaves the metadata null.
            if (!string.IsNullOrEmpty(files.CantOffsetFile) && File.Exists(files.CantOffsetFile))
            {
                _cantOffsetsFile = files.CantOffsetFile;
                using (TextReader reader = new StreamReader(files.CantOffsetFile))
                {
                    if (!TrackHeightOffsetMetadata.TryParse(reader, out sideSlopeMetadata))
                        sideSlopeMetadata = null;
                }
            }

            // Uses the factory's static CreateAlignment, so _IAlignmentDatafactory stays null for
            // this instance. The track type, field side and vertical curve type are then copied
            // from settings rather than passed separately.
            this._IAlignment = AlignmentDatafactory.CreateAlignment(files, settings, precamber, sideSlopeMetadata);

            this._tracktype = settings.TrackType;
            this._db2020FieldSide = settings.Db2020FieldSide;
            this._verticalCurveType = settings.VerticalCurveType;
            this._precamberFile = files.PrecamberFile;
        }

        /// <summary>
        /// Creates instance of the <see cref="Alignment"/>-class
        /// </summary>
        /// <param name="track"></param>
        /// <param name="trackType"></param>
        /// <param name="horAlignmentFile"></param>
        /// <param name="chainageFile"></param>
        /// <param name="vertAlignmentFile"></param>
        /// <param name="vertRefersToChainage"></param>
        /// <param name="cantAlignmentFile"></param>
        /// <param name="cantRefersToChainage"></param>
        /// <param name="gaugeExtFile"></param>
        /// <param name="gaugeExtRefersToChainage"></param>
        /// <param name="precamberFile"></param>
        /// <param name="precamberItems"></param>
        /// <exception cref="ArgumentNullException"/>
        public Alignment(BSplineTrack track,
            TrackType trackType,
            string horAlignmentFile,
            string chainageFile,
            string vertAlignmentFile,
            bool vertRefersToChainage,
            string cantAlignmentFile,
            bool cantRefersToChainage,
            string gaugeExtFile,
            bool gaugeExtRefersToChainage,
            string precamberFile,
            List<IPrecamberRecord> precamberItems)
        {
            // The track is the only argument checked; the file names may be null or empty.
            if (track == null)
                throw new ArgumentNullException();

            this._tracktype = trackType;
            // The vertical curve type comes from the first vertical element in the track metadata
            // and is converted to this library's enum. A track with no vertical elements gets
            // default(VerticalCurveType).
            VerticalTrackElement vertElement = track.Metadata.VerticalElements.FirstOrDefault();
            this._verticalCurveType = vertElement != null ? (VerticalCurveType)BSplineTrackAlignmentConversions.Convert(vertElement.VerticalCurveType) : default(VerticalCurveType);

            // Wrapping the track in a BSplineTrackAlignment makes IsBSplineTrackAlignment true and
            // lets the DB2020 guard in the transformation methods pass. This constructor sets
            // neither the DB2020 field side nor the cant offset file.
            this._IAlignment = new BSplineTrackAlignment(track,
                                                         trackType,
                                                         horAlignmentFile,
                                                         chainageFile,
                                                         vertAlignmentFile,
                                                         vertRefersToChainage,
                                                         cantAlignmentFile,
                                                         cantRefersToChainage,
                                                         gaugeExtFile,
                                                         gaugeExtRefersToChainage,
                                                         precamberFile,
                                                         precamberItems);


            this._precamberFile = precamberFile;
        }

        #region Public Properties

        /// <summary>
        /// Track Type
        /// </summary>
        public TrackType TrackType
        {
            get
            {
                return _tracktype;
            }
        }

        /// <summary>
        /// Vertical Curve Type
        /// </summary>
        public VerticalCurveType VerticalCurveType
        {
            get { return _verticalCurveType; }
        }

        /// <summary>
        /// Filename of the precamber data file.
        /// </summary>
        public string PrecamberFile
        {
            get
            {
                return _precamberFile;
            }
        }

        /// <summary>
        /// Filename of the cant offset data file.
        /// </summary>
        public string CantOffsetsFile
        {
            get
            {
                return _cantOffsetsFile;
            }
        }

        /// <summary>
        /// Alignment contains chainage jumps.
        /// </summary>
        public bool ContainsChainageJumps
        {
            get
            {
                // Read from the wrapped alignment on every access. EnumerateChainageJumps lists
                // the jumps only when the wrapped alignment is an AstCalcAlignment.
                return this._IAlignment.ContainsChainageJumps;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Transforms a point from the cartesian to the align-coordinate system.
        /// </summary>
        /// <param name="m">Measured or imported cartesian object.</param>
        /// <param name="refGauge">Reference gauge.</param>
        /// <param name="incBase">Cant base.</param>
        /// <returns>Transformation result.</returns>
        /// <exception cref="NotSupportedException"/>
        public TrafoResult Cart2Align(Measurement m, double refGauge, double incBase)
        {
            // DB2020 designs can only be transformed once they are wrapped as a spline track, as
            // produced by ConvertToBSplineTrackAlignment or the BSplineTrack constructor. Any
            // other track type goes straight to the wrapped alignment, and the exception message
            // is the track type name.
            if (this.TrackType == TrackType.DB2020 && !(this._IAlignment is BSplineTrackAlignment))
            {
                throw new NotSupportedException(this.TrackType.ToString());
            }

            return this._IAlignment.Cart2Align(m, refGauge, incBase);
        }

        /// <summary>
        /// Transforms a point from the cartesian to the align-coordinate system.
        /// </summary>
        /// <param name="m">Measured or imported cartesian object.</param>
        /// <param name="p">Parameter.</param>
        /// <returns>Transformation result.</returns>
        /// <exception cref="NotSupportedException"/>
        public TrafoResult Cart2Align(Measurement m, Parameter p)
        {
            // Same DB2020 guard as the overload that takes refGauge and incBase separately.
            if (this.TrackType == TrackType.DB2020 && !(this._IAlignment is BSplineTrackAlignment))
            {
                throw new NotSupportedException(this.TrackType.ToString());
            }

            return this._IAlignment.Cart2Align(m, p);
        }

        /// <summary>
        /// Transforms a point from the align to the cartesian coordinate system.
        /// </summary>
        /// <param name="internalChainage">Reference chainage.</param>
        /// <param name="lateral">Lateral position relative to the alignment.</param>
        /// <param name="height">Height relative to the alignment.</param>
        /// <param name="refGauge">Reference gauge.</param>
        /// <param name="incBase">Cant base.</param>
        /// <returns>Transformation result.</returns>
        /// <exception cref="NotSupportedException"/>
        public TrafoResult Align2Cart(double internalChainage, double lateral, double height, double refGauge, double incBase)
        {
            // Inverse direction of Cart2Align, under the same DB2020 guard. The chainage must be
            // internal, so a global or local value has to pass through GlobalToInternalChainage or
            // LocalToInternalChainage first.
            if (this.TrackType == TrackType.DB2020 && !(this._IAlignment is BSplineTrackAlignment))
            {
                throw new NotSupportedException(this.TrackType.ToString());
            }

            return this._IAlignment.Align2Cart(internalChainage, lateral, height, refGauge, incBase);
        }

        /// <summary>
        /// Determine bearing of the reference alignment at the given chainage reference position.
        /// </summary>
        /// <param name="chainageOnAxis">Chainage position</param>
        /// <returns>Bearing.</returns>
        public Double Bearing(Double chainageOnAxis)
        {
            // This and the following geometry queries have no DB2020 guard and are forwarded
            // unchanged, so their behaviour for each track type is that of the wrapped alignment.
            return this._IAlignment.Bearing(chainageOnAxis);
        }

        /// <summary>
        /// Determine the radius of the reference alignment at the given chainage reference position.
        /// </summary>
        /// <param name="chainageOnAxis">Chainage position</param>
        /// <returns>Radius.</returns>
        public Double Radius(Double chainageOnAxis)
        {
            return this._IAlignment.Radius(chainageOnAxis);
        }

        /// <summary>
        /// Height reference rail at the chainage position to the alignment.
        /// </summary>
        /// <param name="chainageOnAxis">Chainage position</param>
        /// <returns>The height reference rail.</returns>
        public Direction HeightReferenceRail(Double chainageOnAxis)
        {
            // The result can differ from ElevRefRail, which is a single setting, because this
            // query is made per chainage.
            return this._IAlignment.HeightReferenceRail(chainageOnAxis);
        }

        /// <summary>
        /// Generate a valid chainage range in internal chainage values.
        /// </summary>
        /// <param name="startKM">Returns the lower extent of the chainage range in internal values.</param>
        /// <param name="endKM">Returns the upper extent of the chainage range in internal values.</param>
        /// <returns>Result of the operation.</returns>
        public Boolean GenerateProjectStartAndEnd(ref Double startKM, ref Double endKM)
        {
            // Both values are written through ref by the wrapped alignment; the returned flag
            // tells whether they are valid to use.
            return this._IAlignment.GenerateProjectStartAndEnd(ref startKM, ref endKM);
        }

        /// <summary>
        /// Transform an internal chainage into a global one.
        /// </summary>
        /// <param name="internalChainage">Internal chainage.</param>
        /// <returns>Global chaiange.</returns>
        public Double InternalToGlobalChainage(Double internalChainage)
        {
            // Returns a single value, so no choice is needed in this direction, unlike
            // GlobalToInternalChainage.
            return this._IAlignment.InternalToGlobalChainage(internalChainage);
        }

        /// <summary>
        /// Transforms a global chainage into an internal one.
        /// </summary>
        /// <param name="globalChainage">Global chainage.</param>
        /// <param name="lower">If there are multiple chainage interpretions exist we still need to decide which to take - smaller or higher.</param>
        /// <returns>Internal chainage.</returns>
        public double GlobalToInternalChainage(double globalChainage, bool lower)
        {
            // Where one global chainage occurs more than once, lower picks which of the internal
            // values is returned; the array overload returns all of them.
            return this._IAlignment.GlobalToInternalChainage(globalChainage, lower);
        }

        /// <summary>
        /// Transforms a global chainage into an array of internal ones.
        /// </summary>
        /// <param name="globalChainage">Global chainage</param>
        /// <returns>internal chainages.</returns>
        public double[] GlobalToInternalChainage(double globalChainage)
        {
            // Returns every internal chainage that matches the global value, for callers that must
            // choose among them by other criteria.
            return this._IAlignment.GlobalToInternalChainage(globalChainage);
        }

        /// <summary>
        /// Indicates whether the solution is singular.
        /// </summary>
        public bool SolutionIsSingular
        {
            get { return this._IAlignment.SolutionIsSingular; }
        }

        /// <summary>
        /// Transforms an internal chainage into a local one.
        /// </summary>
        /// <param name="internalChainage">Internal chainage.</param>
        /// <returns>Local chainage.</returns>
        public double InternalToLocalChainage(double internalChainage)
        {
            // Local chainage is the system that CreateWithUpdatedReferenceRails uses to evaluate
            // the spline track.
            return this._IAlignment.InternalToLocalChainage(internalChainage);
        }

        /// <summary>
        /// Transforms a local chainage into an internal one.
        /// </summary>
        /// <param name="localStation">Local chainage.</param>
        /// <returns>Internal chainage.</returns>
        public double LocalToInternalChainage(double localStation)
        {
            return this._IAlignment.LocalToInternalChainage(localStation);
        }

        /// <summary>
        /// Gets mainpoints information at the given position for the given alignment type
        /// </summary>
        /// <remarks>
        /// Remark: The chainage is required in global chainage for os2d calculation method or in internal chainage for bspline track 
        /// calculation method
        /// </remarks>
        /// <param name="alignmentType">The alignment type.</param>
        /// <param name="internalChainage">The chainage in global chainage for os2d calculation or in internal chainage for bsplinetrack calculation.</param>
        /// <param name="range">Range.</param>
        /// <returns>Mainpoint.</returns>
        public CTrasse.ELEMENT_HPTPKT MainPointInformation(CGedoCalc.ALIGNMENT_TYPE alignmentType, double internalChainage, double range)
        {
            // The chainage system expected here depends on the wrapped alignment, as the remarks
            // state; the overload taking MainpointClass below always works on internal chainages.
            return this._IAlignment.MainPointInformation(alignmentType, internalChainage, range);
        }

        /// <summary>
        /// Gets a list of mainpoints of the given alignment type.
        /// </summary>
        /// <param name="alignmentType">Alignment type.</param>
        /// <returns>List of mainpoints.</returns>
        public MainPointList GetMainPoints(CGedoCalc.ALIGNMENT_TYPE alignmentType)
        {
            return this._IAlignment.GetMainPoints(alignmentType);
        }

        /// <summary>
        /// Get all mainpoints of an alignment
        /// </summary>
        /// <returns>List of mainpointElements</returns>
        public List<MainpointElement> GetAllMainpoints()
        {
            // Main points are generated from the wrapped alignment once and cached. The same list
            // instance is returned on every call, so changes a caller makes to it are seen by
            // later calls, including MainPointInformation.
            if (this._MainpointElementList == null)
            {
                this._MainpointElementList = MainpointGenerator.GetAlignmentMainPointList(this._IAlignment);
            }

            return this._MainpointElementList;
        }

        /// <summary>
        /// Gets mainpoints information at the given position for the given alignment class
        /// </summary>
        /// <param name="alignmentClass">Class of alignment</param>
        /// <param name="internalChainage">internal chainage</param>
        /// <param name="range">Range</param>
        /// <returns>Mainpoint</returns>
        public MainpointElement MainPointInformation(MainpointClass alignmentClass, double internalChainage, double range)
        {
            // Fallback result, a fresh element of the requested class. It is returned unchanged
            // when no element of that class lies within range.
            MainpointElement element = new MainpointElement(alignmentClass);
            var serahRange = range;

            var alignElements = GetAllMainpoints();
            // deltaChn holds the distance of the previous list element, not of the best match so
            // far. Starting at MaxValue lets the first element within range pass the comparison.
            double deltaChn = double.MaxValue;

            foreach (var alignELement in alignElements)
            {
                var deltaChainge = Math.Abs(alignELement.Chainage - internalChainage);
                // An element is taken when it has the requested class, lies within range, and is
                // no farther from the target than the element before it. Example: matching
                // elements at 100, 200 and 300, target 210, range 50. At 100 the distance 110 is
                // out of range; at 200 the distance 10 is at most 50 and at most 110, so that
                // element is taken.
                if (alignELement.MainpointClass == alignmentClass && deltaChainge <= serahRange && deltaChainge <= deltaChn)  // Element gefunden!
                {
                    element = alignELement;
                }

                // Abbruch, wenn in letzter Iteration gefunden
                if (element.MainpointType != MainpointType.NO_MAINPOINT && deltaChn + 0.1 < deltaChainge)
                    break;

                // Continuing the example, at 300 the distance 90 exceeds the previous 10 by more
                // than 0.1 while a match is held, so the loop breaks before reaching this update.
                // Otherwise the current distance becomes the comparison value for the next
                // element.
                deltaChn = deltaChainge;
            }
            return element;
        }


        /// <summary>
        /// Ruft die Kilometrierung des Bezugsstrangs ab.
        /// </summary>
        public CTrasse Kilometer
        {
            get { return this._IAlignment.Chainage; }
        }

        /// <summary>
        /// Ruft maßgebende Trasse des Bezugsstrangs ab.
        /// </summary>
        public CTrasse Achse
        {
            get { return this._IAlignment.Axis; }
        }

        /// <summary>
        /// Cant
        /// </summary>
        /// <param name="chainageOnAxis">Chainage</param>
        /// <param name="direction">reference rail direction</param>
        /// <returns>Cant</returns>
        public Double GetCant(Double chainageOnAxis, Direction direction)
        {
            // direction selects the rail whose cant is returned, independent of the DirRefRail and
            // ElevRefRail settings.
            return this._IAlignment.GetCant(chainageOnAxis, direction);
        }

        /// <summary>
        /// Dateiname des Bezugsstrangs, der die horizontale Ausrichtung enthält, z.B. Gerade - Bogen.
        /// </summary>
        public String HorAlignmentFile
        {
            get { return this._IAlignment.HorAlignmentFile; }
        }

        /// <summary>
        /// Dateiname des Bezugsstrangs, der die terrestrische Definition der Meßabschnitte enthält.
        /// </summary>
        public String HorAlignmentKmFile
        {
            get { return this._IAlignment.HorAlignmentKmFile; }
        }

        /// <summary>
        /// Dateiname des Bezugsstrangs, der die vertikale Ausrichtung enthält, z.B. Gradiente.
        /// </summary>
        public String VertAlignmentFile
        {
            get { return this._IAlignment.VertAlignmentFile; }
        }

        /// <summary>
        /// Dateiname des Bezugsstrangs, der die Überhöhung enthält.
        /// </summary>
        public String CantAlignmentFile
        {
            get { return this._IAlignment.CantAlignmentFile; }
        }

        /// <summary>
        /// File name of gauge extension alignment
        /// </summary>
        public string GaugeExtensionFile
        {
            get { return this._IAlignment.GaugeExtensionFile; }
        }

        /// <summary>
        /// Indirekte Berechnung der Kmtr-Werte über das Ergebnis der inversen Berechnung.
        /// </summary>
        public Boolean IndBerKmtr
        {
            get { return this._IAlignment.IndCalcChainage; }
            // Writes through to the wrapped alignment. ConvertToBSplineTrackAlignment switches it
            // on temporarily and restores the previous value.
            set { this._IAlignment.IndCalcChainage = value; }
        }

        /// <summary>
        /// Der Bezugsstrang-Gradientenwert bezieht sich auf den Kilometerwert.
        /// </summary>
        public Boolean GradBezugZuKmtr
        {
            get { return this._IAlignment.VertAlignRef2Chainage; }
        }

        /// <summary>
        /// Das Transformationsergebnis Delta-H liegt senkrecht zur Gradienten-Richtung.
        /// </summary>
        public Boolean BerSenkGrad
        {
            get { return this._IAlignment.CalcPerpendicular2VertAlign; }
            // Copied onto alignments created by ConvertToBSplineTrackAlignment.
            set { this._IAlignment.CalcPerpendicular2VertAlign = value; }
        }

        /// <summary>
        /// Der Bezugsstrang-Überhöhungswert bezieht sich auf den Kilometerwert.
        /// </summary>
        public Boolean UeBezugZuKmtr
        {
            get { return this._IAlignment.CantRef2Chainage; }
        }

        /// <summary>
        /// Das Transformationsergebnis Delta-H liegt senkrecht zur Überhöhungs-Richtung.
        /// </summary>
        public Boolean BerSenkZurUe
        {
            get { return this._IAlignment.CalcPerpendicular2Cant; }
            // GetDeltaHGradient reads this flag for Singapore and Switzerland track types to
            // decide whether half the reference cant is subtracted.
            set { this._IAlignment.CalcPerpendicular2Cant = value; }
        }

        /// <summary>
        /// The gauge extension value is referring to the chainage.
        /// </summary>
        public Boolean GaugeExtZuKmtr
        {
            get { return this._IAlignment.GaugeExt2Chainage; }
        }

        /// <summary>
        /// Referenzschiene für Richtung (links/rechts).
        /// </summary>
        public Direction DirRefRail
        {
            get { return this._IAlignment.DirRefRail; }
            // Copied onto alignments from ConvertToBSplineTrackAlignment, but not by
            // CreateWithUpdatedReferenceRails, which takes its reference rails from its argument.
            set { this._IAlignment.DirRefRail = value; }
        }

        /// <summary>
        /// Referenzschiene für Höhe (links/rechts).
        /// </summary>
        public Direction ElevRefRail
        {
            get { return this._IAlignment.ElevRefRail; }
            set { this._IAlignment.ElevRefRail = value; }
        }

        /// <summary>
        /// Maximal gültiger Abtragswert.
        /// </summary>
        public double MaxOffsetValue
        {
            get { return this._IAlignment.MaxOffsetValue; }
            // Changes the limit held by the wrapped alignment. Constructors without a
            // maxOffsetValue parameter leave it to the factory or, in one overload, pass a fixed
            // 100.
            set { this._IAlignment.MaxOffsetValue = value; }
        }

        /// <summary>
        /// Initialer Transformationsergebniswert.
        /// </summary>
        public TrafoResult InitialTrafoResult
        {
            get { return this._IAlignment.InitialTrafoResult; }
        }

        /// <summary>
        /// Precamber values
        /// </summary>
        public List<IPrecamberRecord> Precamber
        {
            get { return this._IAlignment.Precamber; }
        }

        /// <summary>
        /// Height difference between heigtreferencerail and design height point.
        /// </summary>
        /// <param name="tr">trafo result</param>
        /// <returns>delta h Gradient</returns>
        public double GetDeltaHGradient(TrafoResult tr)
        {
            // Takes deltaH and refCant from the transformation result and applies the track-type
            // rule of the overload below.
            return this.GetDeltaHGradient(tr.DeltaH, tr.RefCant);
        }

        /// <summary>
        /// Height difference between heigtreferencerail and design height point.
        /// </summary>
        /// <param name="deltaH">delta h</param>
        /// <param name="refCant"></param>
        /// <returns>delta h Gradient</returns>
        public double GetDeltaHGradient(double deltaH, double refCant)
        {
            switch (this._tracktype)
            {
                // DBNorm and Manually return delta-h unchanged, and Singapore and Switzerland
                // share one correction. Every other track type, DB2020 included, throws
                // NotSupportedException.
                case TrackType.DBNorm:
                    return deltaH;
                case TrackType.Manually:
                    return deltaH;
                case TrackType.Singapore:
                case TrackType.Switzerland:
                    // When delta-h is not computed perpendicular to the cant, half the reference
                    // cant is subtracted. Example: deltaH 0.20 and refCant 0.10 give 0.20 - 0.05 =
                    // 0.15; with CalcPerpendicular2Cant set, 0.20 comes back unchanged.
                    var corr = deltaH;
                    if (!this._IAlignment.CalcPerpendicular2Cant)
                    {
                        corr -= (refCant / 2.0);
                    }
                    return corr;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Height-corrected elevation of the line point.
        /// </summary>
        /// <param name="tr">trafo result</param>
        /// <returns>corrected elevation</returns>
        public double GetHeightCorrectedLinePointElevation(TrafoResult tr)
        {
            // DBNorm and Manually use the line point elevation as it is. The other supported types
            // derive the elevation from the left and right rail points of the result instead.
            if (this.TrackType == TrackType.Manually || this.TrackType == TrackType.DBNorm)
            {
                return tr.LinePoint.Elevation;
            }
            else if (this.TrackType == TrackType.Singapore)
            {
                // Singapore takes the mean of the two rail elevations, so 100.00 and 100.10 give
                // 100.05 wherever the line point lies between them.
                return (tr.PointRight.Elevation + tr.PointLeft.Elevation) / 2.0;
            }
            else if (this.TrackType == TrackType.Switzerland)
            {
                // Switzerland interpolates linearly between the rails. tmp is the horizontal
                // distance between the left and right rail points, and normD2G is the horizontal
                // distance from the left rail point to the line point divided by tmp.
                var tmp = Math.Sqrt((tr.PointRight.North - tr.PointLeft.North) * (tr.PointRight.North - tr.PointLeft.North) +
                                   (tr.PointRight.East - tr.PointLeft.East) * (tr.PointRight.East - tr.PointLeft.East));
                var normD2G = (Math.Sqrt((tr.LinePoint.North - tr.PointLeft.North) * (tr.LinePoint.North - tr.PointLeft.North) +
                               (tr.LinePoint.East - tr.PointLeft.East) * (tr.LinePoint.East - tr.PointLeft.East)) / tmp);
                // Example: with the rails 1.5 apart and the line point 0.75 from the left rail,
                // normD2G is 0.5. Left 100.00 and right 100.15 then give 100.00 + 0.15 × 0.5 =
                // 100.075. Because normD2G is a ratio of distances, it is never negative.
                var hgM = tr.PointRight.Elevation - tr.PointLeft.Elevation;
                return (tr.PointLeft.Elevation + hgM * normD2G);
            }

            // DB2020 and any other track type end here.
            throw new NotSupportedException("Unrecognzed 'TrackType'!");
        }

        /// <summary>
        /// Bspline track alignment?
        /// </summary>
        /// <returns></returns>
        public bool IsBSplineTrackAlignment()
        {
            // True for alignments from the BSplineTrack constructor, which includes every result
            // of ConvertToBSplineTrackAlignment and CreateWithUpdatedReferenceRails.
            return this._IAlignment is BSplineTrackAlignment;
        }

        /// <summary>
        /// Convert to a bspline track alignment
        /// </summary>
        /// <param name="referenceGauge">reference gauge</param>
        /// <param name="cantBase">cant base</param>
        /// <param name="progressCallback">progress callback</param>
        /// <returns>the new alignment</returns>
        /// <exception cref="InvalidOperationException"/>
        public Alignment ConvertToBSplineTrackAlignment(double referenceGauge, double cantBase, Func<int, bool> progressCallback)
        {
            // Passes null for both global stations, so the factory gets no common start and end
            // station.
            return this.ConvertToBSplineTrackAlignment(referenceGauge, cantBase, default, default, progressCallback);
        }

        /// <summary>
        /// Convert to a bspline track alignment
        /// </summary>
        /// <param name="referenceGauge">reference gauge</param>
        /// <param name="cantBase">cant base</param>
        /// <param name="importGlobalStartStation">potential common global start station</param>
        /// <param name="importGlobalEndStation">potential common global end station</param>
        /// <param name="progressCallback">progress callback</param>
        /// <returns >the new alignment</returns>
        /// <exception cref="InvalidOperationException"/>
        public Alignment ConvertToBSplineTrackAlignment(double referenceGauge, double cantBase, double? importGlobalStartStation, double? importGlobalEndStation, Func<int, bool> progressCallback)
        {
            // Throws when no wrapped alignment is present.
            if (this._IAlignment == null)
                throw new InvalidOperationException();
            // Converting twice does nothing: an already spline-based alignment is returned itself,
            // not a copy, and the callback is not checked in that case.
            if (this._IAlignment is BSplineTrackAlignment)
                return this; // already a bspline track alignment

            // Checked only after the early return above, so a null callback is accepted for an
            // alignment that is already spline-based.
            if (progressCallback == null)
                throw new ArgumentNullException();

            // The factory reads from this instance's alignment, so indirect chainage calculation
            // is switched on for the whole track creation. The old value is saved so that the
            // finally block can restore it when the factory throws or returns null.
            bool currentIndCalcChainage = this.IndBerKmtr;
            this.IndBerKmtr = true; // chainage is for sure given in both calc methods -> always use it

            try
            {
                // The factory receives the wrapped alignment together with the track type, DB2020
                // field side and vertical curve type stored at construction; either global station
                // may be null.
                var factory = new BSplineTrackFactory(this._IAlignment, this.TrackType, this._db2020FieldSide, this._verticalCurveType, referenceGauge, cantBase, progressCallback)
                {
                    ImportGlobalStartStation = importGlobalStartStation,
                    ImportGlobalEndStation = importGlobalEndStation
                };

                // When alignment file metadata can be obtained from this instance, it is attached
                // to the track; otherwise the track is created without it.
                if (BSplineTrackFactory.TryGetAlignmentFiles(this, out AlignmentFilesMetadata filesMetadata))
                {
                    factory.AlignmentFilesMetadata = filesMetadata;
                }

                var track = factory.CreateTrack();

                // A null track is returned as null instead of raising an exception, so callers
                // must check the result; IndBerKmtr is still restored.
                if (track == null)
                    return null;

                // File names, chainage reference flags and precamber go through the spline-track
                // constructor, and the writable flags are copied in the initializer. IndBerKmtr
                // gets the saved value rather than the true set above.
                var res = new Alignment(track,
                                        this.TrackType,
                                        this.HorAlignmentFile,
                                        this.HorAlignmentKmFile,
                                        this.VertAlignmentFile,
                                        this.GradBezugZuKmtr,
                                        this.CantAlignmentFile,
                                        this.UeBezugZuKmtr,
                                        this.GaugeExtensionFile,
                                        this.GaugeExtZuKmtr,
                                        this.PrecamberFile,
                                        this.Precamber)
                {
                    IndBerKmtr = currentIndCalcChainage,
                    BerSenkGrad = this.BerSenkGrad,
                    BerSenkZurUe = this.BerSenkZurUe,
                    DirRefRail = this.DirRefRail,
                    ElevRefRail = this.ElevRefRail,
                    MaxOffsetValue = this.MaxOffsetValue
                };
                return res;
            }
            finally
            {
                // Runs on every exit path, so this instance never keeps the temporary IndBerKmtr
                // value.
                this.IndBerKmtr = currentIndCalcChainage;
            }
        }

        /// <summary>
        /// Get embedded bspline track
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"/>
        public BSplineTrack GetBSplineTrack()
        {
            // Only spline-based alignments carry a track. Others throw here, which also makes
            // CreateWithUpdatedReferenceRails throw for them.
            if (!(this._IAlignment is BSplineTrackAlignment bspline))
                throw new InvalidOperationException();
            return bspline.Track;
        }

        /// <summary>
        /// Enumerate chainage jumps
        /// </summary>
        /// <returns>chinage jump list</returns>
        internal IEnumerable<StationEquationElem> EnumerateChainageJumps()
        {
            // Only AstCalcAlignment can list its jumps; every other wrapped alignment,
            // spline-based ones included, yields an empty sequence.
            if (this._IAlignment is AstCalcAlignment osAlignment)
                return osAlignment.EnumerateChainageJumps();
            else
                return Enumerable.Empty<StationEquationElem>();
        }

        /// <summary>
        /// Creates a new alignment from the embedded bspline track with updated reference rails.
        /// </summary>
        /// <param name="updatedReferenceRails">updated reference rails</param>
        /// <returns>the new alignment</returns>
        public Alignment CreateWithUpdatedReferenceRails(IList<IAlignmentReferenceRailData> updatedReferenceRails)
        {
            // A null list and an empty list both throw ArgumentNullException. The call also needs
            // a spline-based alignment, which GetBSplineTrack enforces.
            if (updatedReferenceRails == null || updatedReferenceRails.Count == 0)
            {
                throw new ArgumentNullException(nameof(updatedReferenceRails));
            }

            var track = this.GetBSplineTrack();

            // Sized for one entry per input, although entries can be dropped below.
            var refeferenceRailInfoList = new List<LocalReferenceRailInfo>(updatedReferenceRails.Count);
            foreach (var item in updatedReferenceRails)
            {
                // An input whose local station cannot be evaluated on the track is dropped without
                // error, so the list may end up shorter than the input or even empty.
                if (track.TryEvaluateAtLocalStation(item.LocalStation, out var trackInfo))
                {
                    // Each entry is pinned to the parametric spline location of its local station
                    // and carries the caller's height and position reference rails.
                    refeferenceRailInfoList.Add(new LocalReferenceRailInfo(((ILocalTrackInfo)trackInfo).ParametricSplineLocation, item.HeightReferenceRail, item.PositionReferenceRail));
                }
            }

            // The existing local spline geometry is reused with the new reference rail list in
            // FixedHeightPosition mode.
            var localTrack = new LocalBSplineTrack(
                track.LocalTrack,
                refeferenceRailInfoList,
                ReferenceRailCalculationMode.FixedHeightPosition);

            var newTrackType = DesignTrackType.UpdatedReferenceRails;
            // The metadata is copied with its alignment file entry marked as
            // UpdatedReferenceRails.
            var metadata = ShallowTrackMetadataCopy(track.Metadata, newTrackType);
            // The chainage line object is shared with the original track rather than rebuilt.
            var newTrack = new BSplineTrack(localTrack, track.ChainageLine, metadata);

            // The result is always created with TrackType.Manually, whatever this instance's type,
            // so GetDeltaHGradient and GetHeightCorrectedLinePointElevation return unmodified
            // values for it. Writable flags such as DirRefRail, BerSenkGrad and MaxOffsetValue are
            // not copied, so the new alignment keeps the values its constructor gives them.
            return new Alignment(
                newTrack,
                TrackType.Manually,
                this.HorAlignmentFile,
                this.HorAlignmentKmFile,
                this.VertAlignmentFile,
                this.GradBezugZuKmtr,
                this.CantAlignmentFile,
                this.UeBezugZuKmtr,
                this.GaugeExtensionFile,
                this.GaugeExtZuKmtr,
                this.PrecamberFile,
                this.Precamber);
        }

        /// <summary>
        /// Builds new lists that hold the same item objects as the original; only the alignment
        /// file entry is replaced.
        /// </summary>
        private static TrackMetadata ShallowTrackMetadataCopy(TrackMetadata org, DesignTrackType newTrackType)
        {
            // A track without metadata yields a copy without metadata.
            if (org is null)
            {
                return null;
            }

            // OfType keeps only items deriving from these base classes; items of other types are
            // left out of the copy.
            var chainageMetadata = org.ChainageItems.OfType<ChainageMetadataItemBase>().ToList();
            var intervalMedata = org.IntervalItems.OfType<IntervalMetadataItemBase>().ToList();
            var genericMetadata = org.GenericItems.ToList();

            // Only the first AlignmentFilesMetadata entry is replaced, and the clone keeps its
            // position in the list.
            var alignmentFilesIdx = genericMetadata.FindIndex(f => f is AlignmentFilesMetadata);
            if (alignmentFilesIdx >= 0)
            {
                var alignmentFilesMetadata = (AlignmentFilesMetadata)genericMetadata[alignmentFilesIdx];
                // The replacement happens in the new list only, so the original track's list still
                // holds the old entry.
                genericMetadata[alignmentFilesIdx] = alignmentFilesMetadata.CloneWithNewTrackType(newTrackType);
            }

            return new TrackMetadata(chainageMetadata, intervalMedata, genericMetadata);
        }

        #endregion
    }
}
