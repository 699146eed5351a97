/*
 * Builds the IAlignment calculator that matches a track type. The static CreateAlignment reads the
 * type, file names and options from AlignmentFiles and AlignmentSettings. DB norm, manual and
 * DB2020 tracks go to the Finland calculator when a Finland rail height offset is set, and to the
 * cant-offset calculator otherwise. Swiss and Singapore tracks each get their own type. The
 * instance overloads take the same values as separate arguments, or none at all, and build a
 * different calculator for the DB types. Any unknown track type raises NotSupportedException
 * carrying the type name.
 */
using ASTCalc;
using JalneLin;
using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.Track.Metadata.Generic.HeightOffset;
using Brimeto.Rw.JalneLin.Alignments;
using Brimeto.Rw.JalneLin.Interfaces;

namespace Brimeto.Rw.JalneLin.Provider
{
    public class AlignmentDatafactory
    {
        /// <summary>
        /// Settings-driven entry point. The precamber records and height offsets are passed
        /// unchanged to whichever calculator is built.
        /// </summary>
        public static IAlignment CreateAlignment(AlignmentFiles files, AlignmentSettings settings, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets)
        {
            switch (settings.TrackType)
            {
                case TrackType.DBNorm:
                case TrackType.Manually:
                case TrackType.DB2020:
                    // DBNorm, Manually and DB2020 share one calculator family. They differ only in
                    // the settings that are passed along.
                    return CreateAstCalcAlignment(files, settings, precamber, heightOffsets);
                case TrackType.Switzerland:
                    return CreateSwitzerlandAlignment(files, settings, precamber, heightOffsets);
                case TrackType.Singapore:
                    return CreateSingaporeAlignment(files, settings, precamber, heightOffsets);
                default:
                    throw new NotSupportedException(settings.TrackType.ToString());
            }
        }

        /// <summary>
        /// The choice depends only on FinnlandRailHeightOffset. Any non-NaN value, including 0,
        /// selects FinnlandAlignment, and NaN falls back to CantOffsetAlignment.
        /// </summary>
        private static IAlignment CreateAstCalcAlignment(AlignmentFiles files, AlignmentSettings settings, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets)
        {
            if(!double.IsNaN(settings.FinnlandRailHeightOffset))
            {
                return new FinnlandAlignment(files, settings, precamber, heightOffsets);
            }
            else
            {
                return new CantOffsetAlignment(files, settings, precamber, heightOffsets);
            }
        }

        /// <summary>
        /// Unpacks files and settings into the long positional constructor. The argument order
        /// pairs each "refers to chainage" flag with the calculation option beside it, so a
        /// reordering would silently swap options of the same bool type.
        /// </summary>
        private static IAlignment CreateSwitzerlandAlignment(AlignmentFiles files, AlignmentSettings settings, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets)
        {
            return new SwitzerlandAlignment(settings.IndirectCalculation, files.VerticalRefersToChainage, settings.PerpendicularToGradient, files.CantRefersToChainage, 
                settings.PerpendicularToCant, files.GaugeExtensionRefersToChainage, files.HorizontalFile, files.ChainageFile, files.VerticalFile, files.CantFile, 
                files.GaugeExtensionFile, settings.VerticalCurveType, settings.MaxOffsetValue, precamber, heightOffsets);
        }

        /// <summary>
        /// Same argument layout as the Swiss builder, but it constructs the Singapore calculator.
        /// </summary>
        private static IAlignment CreateSingaporeAlignment(AlignmentFiles files, AlignmentSettings settings, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets)
        {
            return new SingaporeAlignment(settings.IndirectCalculation, files.VerticalRefersToChainage, settings.PerpendicularToGradient, files.CantRefersToChainage, 
                settings.PerpendicularToCant, files.GaugeExtensionRefersToChainage, files.HorizontalFile, files.ChainageFile, files.VerticalFile, files.CantFile, 
                files.GaugeExtensionFile, settings.VerticalCurveType, settings.MaxOffsetValue, precamber, heightOffsets);
        }

        /// <summary>
        /// Without files or settings, the DB types get an empty AstCalcAlignment rather than the
        /// cant-offset or Finland calculator used by the static path.
        /// </summary>
        public IAlignment CreateAlignment(TrackType aligCalcMethod)
        {
            switch (aligCalcMethod)
            {
                case TrackType.DBNorm:
                case TrackType.Manually:
                case TrackType.DB2020:
                    return CreateAstCalcAlignment();
                case TrackType.Singapore:
                    return CreateSingaporeAlignment();
                case TrackType.Switzerland:
                    return CreateSwitzerlandAlignment();
                default:
                    throw new NotSupportedException(aligCalcMethod.ToString());
            }
        }

        /// <summary>
        /// Explicit-argument form. The DB types here always get CantOffsetAlignment, because no
        /// Finland offset can be passed.
        /// </summary>
        public IAlignment CreateAlignment(TrackType aligCalcMethod, bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr, string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile, VerticalCurveType verticalCurveTyp, double maxOffsetValue, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets = null)
        {
            switch (aligCalcMethod)
            {
                case TrackType.DBNorm:
                case TrackType.Manually:
                case TrackType.DB2020:
                    return CreateAstCalcAlignment(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveTyp, maxOffsetValue, precamber, heightOffsets);
                case TrackType.Singapore:
                    return CreateSingaporeAlignment(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveTyp, maxOffsetValue, precamber, heightOffsets);
                case TrackType.Switzerland:
                    return CreateSwitzerlandAlignment(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveTyp, maxOffsetValue, precamber, heightOffsets);
                default:
                    throw new NotSupportedException(aligCalcMethod.ToString());
            }
        }

        /// <summary>
        /// Returns an AstCalcAlignment built with no arguments, so it holds no alignment files yet.
        /// </summary>
        public IAlignment CreateAstCalcAlignment()
        {
            return new AstCalcAlignment();
        }

        /// <summary>
        /// Passes every argument straight through in the same order.
        /// </summary>
        public IAlignment CreateAstCalcAlignment(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr, string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile, VerticalCurveType verticalCurveTyp, double maxOffsetValue, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets)
        {
            return new CantOffsetAlignment(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveTyp, maxOffsetValue, precamber, heightOffsets);
        }

        /// <summary>
        /// Returns a Singapore calculator built with no arguments.
        /// </summary>
        public IAlignment CreateSingaporeAlignment()
        {
            return new SingaporeAlignment();
        }

        /// <summary>
        /// Passes every argument straight through to the Singapore constructor.
        /// </summary>
        public IAlignment CreateSingaporeAlignment(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr, string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile, VerticalCurveType verticalCurveTyp, double maxOffsetValue, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets)
        {
            return new SingaporeAlignment(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveTyp, maxOffsetValue, precamber, heightOffsets);
        }

        /// <summary>
        /// Returns a Swiss calculator built with no arguments.
        /// </summary>
        public IAlignment CreateSwitzerlandAlignment()
        {
            return new SwitzerlandAlignment();
        }

        /// <summary>
        /// Passes every argument straight through to the Swiss constructor.
        /// </summary>
        public IAlignment CreateSwitzerlandAlignment(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr, string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile, VerticalCurveType verticalCurveTyp, double maxOffsetValue, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets)
        {
            return new SwitzerlandAlignment(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveTyp, maxOffsetValue, precamber, heightOffsets);
        }
    }
}
