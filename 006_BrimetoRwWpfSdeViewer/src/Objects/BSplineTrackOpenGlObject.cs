/*
 * Turns a B-spline track into vertex arrays once, at construction, and replays them each frame. It
 * samples the track at parametric positions no more than 100 units apart and stores the left rail,
 * center and right rail points. It also builds cant quad strips that hang below the height
 * reference rail, station equation labels, and center-line paths for overlength regions. Draw
 * subtracts the camera offset from every vertex. Only the primary track shows cant strips, labels
 * and regions; a secondary track draws just its three lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using SharpGL.SceneGraph;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Point3D = Brimeto.Rw.Core.VectorMath.Point3D;
using SharpGLColor = SharpGL.SceneGraph.GLColor;

namespace Brimeto.Rw.Wpf.SdeViewer.Objects
{
	public sealed class BSplineTrackOpenGlObject : IOpenGlObject
	{
		public const double StationEquationFontSize = .25;

		/// <summary>
		/// track line width
		/// </summary>
		private const float LineWidth = 1f;

		private readonly static byte[] StationEquationColor = new byte[] {0xfb, 0xad, 0x26, 0xff};

		// the primary and secondary track colors
		private System.Drawing.Color _primaryTrackColor, _secondaryTrackColor;

		private readonly double[][][] _points3D;

		/// <summary>
		/// Each strip alternates a rail point with the same point lowered by the cant, so every two
		/// entries add one quad.
		/// </summary>
		private readonly double[][][] _cantQuadStrips;

		/// <summary>
		/// Null when the chainage line has no overlength regions.
		/// </summary>
		private readonly double[][][] _ambiguousRegionPoints;

		private readonly OpenGlOrientedText[] _stationEquations;

		public System.Drawing.Color PrimaryTrackColor 
		{
			get => _primaryTrackColor;
			set 
			{
				if (value.Equals(_primaryTrackColor))
					return;
				_primaryTrackColor = value;
			}
		}

		public System.Drawing.Color SecondaryTrackColor 
		{
			get => _secondaryTrackColor;
			set 
			{
				if (value.Equals(_secondaryTrackColor))
					return;
				_secondaryTrackColor = value;
			}
		}

		public BSplineTrackOpenGlObject(BSplineTrack track, System.Drawing.Color primaryTrackColor, System.Drawing.Color secondaryTrackColor, bool isDisplayed = true, bool isPrimaryTrack = false)
		{
			ArgumentNullException.ThrowIfNull(track);
			IsDisplayed = isDisplayed;
			IsPrimaryTrack = isPrimaryTrack;
			PrimaryTrackColor = primaryTrackColor;
			SecondaryTrackColor = secondaryTrackColor;

			// calculate a set of radial segments along the track
			double[] linearization = ComputeOpenGlSafeLinearization(track);

			// calculate 3D points from the parametrics
			var len = linearization.Length;

			// has to be double[3][len][x] to make fast drawing possible
			_points3D = new double[][][] {
				new double[len][],
				new double[len][],
				new double[len][],
			};

			// The current strip starts as null, so the first change of side adds a null that is
			// filtered out later. AddCantQuads ignores a null strip.
			var cantQuadStrips = new List<List<double[]>>();
			List<double[]> currentCantQuadStrip = null;
			var currentHeightSide = Side.None;
			LocalBSplineTrack trackLocal = track.LocalTrack;
			for (var i = 0; i < linearization.Length; i++)
			{
				ILocalTrackInfo trackInfo = trackLocal.EvaluateAtParametric(linearization[i]);

				// add parametric coordinates to the display list
				_points3D[0][i] = trackInfo.LeftRailAtInnerEdge.ToArray();
				_points3D[1][i] = trackInfo.TrackCenter.ToArray();
				_points3D[2][i] = trackInfo.RightRailAtInnerEdge.ToArray();

				// close segment and start a new quad strip if switching sides
				if (trackInfo.HeightReferenceRail != currentHeightSide)
				{
					currentHeightSide = trackInfo.HeightReferenceRail;
					cantQuadStrips.Add(currentCantQuadStrip);
					currentCantQuadStrip = new List<double[]>();
				}

				// append either left or right rail depending on HeightReferenceRail
				switch (currentHeightSide)
				{
					case Side.Right:
						AddCantQuads(_points3D[2][i], trackInfo.GetCant(), currentCantQuadStrip);
						break;
					case Side.Left:
						AddCantQuads(_points3D[0][i], trackInfo.GetCant(), currentCantQuadStrip);
						break;
					default:
						// do not render cant quads
						break;
				}
			}

			cantQuadStrips.Add(currentCantQuadStrip);
			// A strip needs at least two samples, which is four vertices, to form one quad.
			// Shorter strips are dropped.
			_cantQuadStrips = cantQuadStrips
				.Where(w => w != null && w.Count >= 4)
				.Select(s => s.ToArray())
				.ToArray();

			StationEquation[] stationEquations = track.ChainageLine.EnumerateStationEquations().ToArray();
			_ambiguousRegionPoints = CreateAmbiguousRegionAnnotation(track, stationEquations);
			_stationEquations = CreateStationEquationAnnotations(track, stationEquations).ToArray();
		}

		private static double[] ComputeOpenGlSafeLinearization(BSplineTrack track)
		{
			// this may not be the cleanest way to do this, but GL only allows indices up to ~65,000
			// note that getCenterControlLine computes in station coordinates, while this method works in the actual parametric wave numbers in systems units
			double start = track.EvaluateAtLocalStation(track.LocalBeginStation).ParametricSplineLocation;
			double end = track.EvaluateAtLocalStation(track.LocalEndStation).ParametricSplineLocation;
			LocalBSplineTrack trackLocal = track.LocalTrack;
			var linearization = new List<double>(trackLocal.ComputeLinearizedKnotValues(LinearizationMode.Parametric, start, end));

			// make sure segments between knot values are no longer than 100 system units long
			for (var i = 0; i < linearization.Count - 1; i++)
			{
				Point3D p1 = trackLocal.EvaluateAtParametric(linearization[i]).TrackCenter;
				Point3D p2 = trackLocal.EvaluateAtParametric(linearization[i + 1]).TrackCenter;

				var distance = p1.Distance(p2);
				while (distance > 100) // 100 system units is about 328, the max line segment length we want to allow
				{
					// add a new linearizaiton value at the midpoint between the previous and next valuess
					double d = (linearization[i] + linearization[i + 1]) / 2;
					linearization.Insert(i + 1, d);
					p2 = trackLocal.EvaluateAtParametric(linearization[i + 1]).TrackCenter;
					distance = p1.Distance(p2);
				}
			}

			return linearization.ToArray();
		}

		private static void AddCantQuads(double[] rail, double cant, List<double[]> currentCantQuadLine)
		{
			if (currentCantQuadLine == null)
				return;
			// The edge point keeps the rail's x and y and lowers z by the cant. For example, a
			// rail at z 12.0 with cant 0.1 gives 11.9. The rail array itself is stored, shared
			// with _points3D.
			var cantEdgePoint = new[]
			{
				rail[0],
				rail[1],
				rail[2] - cant,
			};

			currentCantQuadLine.Add(rail);
			currentCantQuadLine.Add(cantEdgePoint);
		}

		private static double[][][] CreateAmbiguousRegionAnnotation(BSplineTrack track, StationEquation[] stationEquations)
		{
			if (!track.ChainageLine.HasOverlengthRegions)
			{
				return null;
			}

			LocalBSplineTrack trackLocal = track.LocalTrack;
			var ambiguousRegions = new List<double[][]>();
			var overLengthEqs = stationEquations.Where(w => w.IsOverLength);
			foreach (StationEquation overLengthEq in overLengthEqs)
			{
				// Both ends are clamped into the track's internal station range, so a region that
				// reaches past either end is cut there.
				var startStation = Math.Clamp(overLengthEq.InternalStartStation, track.InternalBeginStation, track.InternalEndStation);
				var endStation = Math.Clamp(overLengthEq.InternalEquationStation, track.InternalBeginStation, track.InternalEndStation);

				// note, if the begin equals the ahead station, this means the entire alignment is ambiguous, so we don't draw anything
				if (track.TryEvaluateAtInternalStation(startStation, out ITrackInfo start) 
					&& track.TryEvaluateAtInternalStation(endStation, out ITrackInfo end) 
					&& start.ParametricSplineLocation < end.ParametricSplineLocation)
				{
					const LinearizationMode arbitraryGeometric = LinearizationMode.Geometric;
					double[] linearizedKnotValues = trackLocal.ComputeLinearizedKnotValues(arbitraryGeometric, start.ParametricSplineLocation, end.ParametricSplineLocation);
					var points = new double[linearizedKnotValues.Length][];
					// The first and last points are the exact start and end centers; only the
					// interior knot values are evaluated.
					points[0] = start.TrackCenter.ToArray();
					points[^1] = end.TrackCenter.ToArray();
					for (var i = 1; i < linearizedKnotValues.Length - 1; i++)
					{
						points[i] = trackLocal.EvaluateAtParametric(linearizedKnotValues[i]).TrackCenter.ToArray();
					}

					ambiguousRegions.Add(points);
				}
			}

			return ambiguousRegions.ToArray();
		}

		private static IEnumerable<OpenGlOrientedText> CreateStationEquationAnnotations(BSplineTrack track, StationEquation[] stationEquations)
		{
			// Format, unit style and UI culture are read once. Because the constructor
			// materializes this sequence, the labels use the settings at construction time. An
			// equation whose station does not evaluate on the track gets no label.
			GlobalStationFormat fmt = WpfCoreSettings.Default.GlobalStationFormat;
			Brimeto.Rw.Core.Units.UnitDisplayStyle style = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, Brimeto.Rw.Core.Units.UnitType.Length);
			IFormatProvider provider = System.Globalization.CultureInfo.CurrentUICulture;
			foreach (StationEquation eq in stationEquations)
			{
				if (track.TryEvaluateAtInternalStation(eq.InternalEquationStation, out ITrackInfo ti))
				{
					yield return CreateStationEquationAnnotation(eq, ti, fmt, style, provider);
				}
			}
		}

		public static OpenGlOrientedText CreateStationEquationAnnotation(StationEquation eq, ITrackInfo ti, GlobalStationFormat fmt, Brimeto.Rw.Core.Units.UnitDisplayStyle style, IFormatProvider provider)
		{
			(string internalStation, string globalStation) = eq.ToString(fmt, style, provider);
			// Zero and positive deltas get an explicit plus sign, and negative ones keep the
			// formatter's own sign. A delta of 1.5 becomes "+" followed by the style's text for
			// 1.5.
			string delta = eq.Delta < 0 ? style.Format(eq.Delta, provider) : "+" + style.Format(eq.Delta, provider);

			var stationLines = new[]
			{
				$@"{internalStation} =", // From
				$@"{globalStation}", // To
				$@"({delta})" // Delta
			};

			var stationEqColor = StationEquationColor;

			// The label is anchored at the right rail inner edge and oriented by the track's right
			// and forward directions at the equation. Only the first three color bytes are passed,
			// and OptionalLineExtent is the negative gauge at that point.
			return new OpenGlOrientedText(ti.RightRailAtInnerEdge, ti.DirectionRight, ti.DirectionForward, stationLines, StationEquationFontSize,
					stationEqColor[0], stationEqColor[1], stationEqColor[2]) {
				OptionalLineExtent = -ti.Gauge
			};
		}

		public bool IsDisplayed { get; set; }

		public bool IsPrimaryTrack { get; set; }

		/// <summary>
		/// Draw the MutableTrack
		/// </summary>
		public void Draw(SharpGL.OpenGL gl, Point3D cameraOffset)
		{
			// only draw if displayed
			if (!IsDisplayed || gl is null)
				return;

			var dx = cameraOffset.X;
			var dy = cameraOffset.Y;
			var dz = cameraOffset.Z;

			// Cant strips draw first and set their own half-alpha color, then leave polygon mode
			// filled. The line color is set after them for that reason.
			if (IsPrimaryTrack)
			{
				DrawCantQuadStrips(gl, _cantQuadStrips, dx, dy, dz, PrimaryTrackColor);
				gl.Color((SharpGLColor)PrimaryTrackColor);
			}
			else
			{
				gl.Color((SharpGLColor)_secondaryTrackColor);
			}

			gl.LineWidth(LineWidth);

			// draw the track lines, with breaks rendering as zero lines
			foreach (var line in _points3D)
			{
				gl.Begin(SharpGL.Enumerations.BeginMode.LineStrip);
				foreach (var point in line)
				{
					gl.Vertex(point[0] - dx, point[1] - dy, point[2] - dz);
				}

				gl.End();
			}

			// Labels and region paths draw only for the primary track. The region paths use the
			// equation color, with its fourth byte as alpha.
			if (IsPrimaryTrack)
			{
				foreach (OpenGlOrientedText sta in _stationEquations)
				{
					sta.Draw(gl, cameraOffset);
				}

				double[][][] ambiguousRegions = _ambiguousRegionPoints;
				if (ambiguousRegions == null)
					return;

				byte[] color = StationEquationColor;
				gl.Color(color[0], color[1], color[2], color[3]);
				foreach (double[][] region in ambiguousRegions)
				{
					gl.Begin(SharpGL.Enumerations.BeginMode.LineStrip);
					foreach (var point in region)
					{
						gl.Vertex(point[0] - dx, point[1] - dy, point[2] - dz);
					}

					gl.End();
				}
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void DrawCantQuadStrips(SharpGL.OpenGL gl, double[][][] cantQuadStrips, double dx, double dy, double dz, System.Drawing.Color color)
		{
			gl.PolygonMode(SharpGL.Enumerations.FaceMode.FrontAndBack, SharpGL.Enumerations.PolygonMode.Filled);
			// Alpha is halved with integer division, so 255 gives 127 and 1 gives 0.
			var alpha = (byte)(color.A / 2); // use a partially transparent version of the track color
			gl.Color(color.R, color.G, color.B, alpha);
			foreach (var quadStrip in cantQuadStrips)
			{
				gl.Begin(SharpGL.Enumerations.BeginMode.QuadStrip);
				foreach (var point in quadStrip)
				{
					gl.Vertex(point[0] - dx, point[1] - dy, point[2] - dz);
				}

				gl.End();
			}
		}
	}
}
