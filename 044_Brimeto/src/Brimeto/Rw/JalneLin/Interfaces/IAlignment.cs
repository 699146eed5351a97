/*
 * Contract for a track alignment: its source files, calculation switches, the Axis and Chainage
 * element sets, and conversions between alignment, Cartesian and global, internal and local
 * chainage values. CurvatureAndCantSegment reads Axis.K for curvature and, depending on
 * CantRef2Chainage, Axis.U or Chainage.U for cant.
 */
using System.Collections.Generic;
using ASTCalc;
using SurvComCE.Berechnung;

namespace Brimeto.Rw.JalneLin.Interfaces {
	public interface IAlignment {
		string HorAlignmentFile { get; }

		string HorAlignmentKmFile { get; }

		string CantAlignmentFile { get; }

		/// <summary>
		/// When true, cant records are read from Chainage rather than Axis; EnumerateAll rejects
		/// this case with NotSupportedException.
		/// </summary>
		bool CantRef2Chainage { get; }

		string VertAlignmentFile { get; }

		bool VertAlignRef2Chainage { get; }

		string GaugeExtensionFile { get; }

		bool GaugeExt2Chainage { get; }

		string PrecamberFile { get; }

		List<IPrecamberRecord> Precamber { get; }

		bool SolutionIsSingular { get; }

		bool ContainsChainageJumps { get; }

		double MaxOffsetValue { get; set; }

		bool IndCalcChainage { get; set; }

		bool CalcPerpendicular2VertAlign { get; set; }

		bool CalcPerpendicular2Cant { get; set; }

		Direction DirRefRail { get; set; }

		Direction ElevRefRail { get; set; }

		TrafoResult InitialTrafoResult { get; }

		CTrasse Axis { get; }

		CTrasse Chainage { get; }

		TrafoResult Align2Cart(double internalChainage, double lateral, double height, double refGauge, double incBase);

		double Bearing(double chainageOnAxis);

		TrafoResult Cart2Align(Measurement m, double refGauge, double incBase);

		TrafoResult Cart2Align(Measurement m, Parameter p);

		bool GenerateProjectStartAndEnd(ref double startKM, ref double endKM);

		Direction HeightReferenceRail(double chainageOnAxis);

		double GetCant(double chainageOnAxis, Direction direction);

		double Radius(double chainageOnAxis);

		double GlobalToInternalChainage(double globalChainage, bool lower);

		double[] GlobalToInternalChainage(double globalChainage);

		double InternalToGlobalChainage(double internalChainage);

		double InternalToLocalChainage(double internalChainage);

		/// <summary>
		/// TrySplitXRamp uses this to look up cant records by internal chainage.
		/// </summary>
		double LocalToInternalChainage(double localStation);

		MainPointList GetMainPoints(CGedoCalc.ALIGNMENT_TYPE alignmentType);

		CTrasse.ELEMENT_HPTPKT MainPointInformation(CGedoCalc.ALIGNMENT_TYPE alignmentType, double internalChainage, double range);
	}
}
