/*
 * Represents one clearance measurement: a scanned point and the nearest point on a track clearance
 * profile. The constructor projects the scanned point into the track's cross-section plane and
 * finds the closest point over all profile segments. It then converts that point back to 3D as
 * ReferencePoint, which stays fixed afterwards. Draw renders an orange line between the two points
 * and, when the view is not edge-on, a 3D text label with their formatted distance laid along that
 * line.
 */
using System;
using System.Linq;
using SharpGL;
using SharpGL.Enumerations;
using SharpGL.SceneGraph;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;

public class ClearanceMeasurementViewModel : IOpenGlObject
{
	public ITrackProjectionResult TrackProjectionResult { get; }

	public Point3D ReferencePoint { get; }

	public string GetDistance()
	{
		UnitDisplayStyle displayStyle = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance);
		// The distance is the straight 3D distance between the scanned point and the profile
		// point, formatted in the current distance unit system.
		double num = TrackProjectionResult.OriginalPoint.Distance(ReferencePoint);
		return displayStyle.FormatWithUnit(num);
	}

	public ClearanceMeasurementViewModel(ITrackProjectionResult trackProjectionResult, IClearanceProfile clearanceProfile)
	{
		TrackProjectionResult = trackProjectionResult;
		ReferencePoint = CalculateIntersectionPoint(clearanceProfile, trackProjectionResult);
	}

	public void Draw(OpenGL gl, Point3D cameraOffset)
	{
		Point3D originalPoint = TrackProjectionResult.OriginalPoint;
		Point3D referencePoint = ReferencePoint;
		Point3D p = referencePoint - cameraOffset;
		Point3D point3D = originalPoint - cameraOffset;
		// This corner point has the scanned point's X and Y and the reference point's Z. With the
		// line, it forms a right triangle with a horizontal leg, a, and a vertical leg, v2.
		Point3D point3D2 = new Point3D(point3D.X, point3D.Y, p.Z);
		gl.LineWidth(1f);
		gl.Color(byte.MaxValue, (byte)127, (byte)0, byte.MaxValue);
		gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);
		gl.Begin(BeginMode.Lines);
		gl.Vertex(point3D.X, point3D.Y, point3D.Z);
		gl.Vertex(p.X, p.Y, p.Z);
		gl.End();
		Vector3D a = new Vector3D(p, point3D2);
		Vector3D v = new Vector3D(point3D, p);
		Vector3D v2 = ((point3D.Z < point3D2.Z) ? new Vector3D(point3D, point3D2) : new Vector3D(point3D2, point3D));
		// The label is skipped when the line or either leg has zero length, for example when the
		// scanned point lies directly above the profile point.
		if (!(v.SquaredLength() * v2.SquaredLength() * a.SquaredLength() <= 0.0))
		{
			// a2 is horizontal and perpendicular to the horizontal leg; it is compared below with
			// the view direction taken from the model-view matrix.
			Vector3D a2 = Vector3D.CrossProduct(-a, Vector3D.ZAxis);
			SharpGL.SceneGraph.Matrix modelViewMatrix = gl.GetModelViewMatrix();
			Vector3D vector3D = new Vector3D(0f - modelViewMatrix[0, 2], 0f - modelViewMatrix[1, 2], 0f - modelViewMatrix[2, 2]);
			double num = Vector3D.DotProductNormalized(vector3D, a2);
			// When the normalized dot product lies between -0.5 and 0.5, the view is nearly
			// edge-on to the label's plane and no text is drawn.
			if (num > -0.5 && num < 0.5)
			{
				return;
			}
			// Viewed from the other side, both vectors are reversed and the label is anchored at
			// the reference point, so the text does not appear mirrored.
			if (num < 0.0)
			{
				a = new Vector3D(point3D2, p);
				v = new Vector3D(p, point3D);
			}
			Point3D point3D3 = ((num > 0.0) ? point3D : p);
			double num3 = a.HorizontalAngle() * 180.0 / Math.PI;
			double num4 = v.VerticalAngle() * 180.0 / Math.PI;
			gl.PushMatrix();
			string distance = GetDistance();
			double fontHeight = GetFontHeight(v);
			double num5 = fontHeight * 0.55;
			// Each character is assumed to be 0.55 font heights wide. For example, "1.234 m" at
			// height 0.25 is 7 × 0.1375 = 0.9625 wide.
			double num6 = (double)distance.Length * num5;
			// The label starts at the middle of the line and is shifted forward along it by half
			// the text width.
			Point3D point3D4 = point3D3 + 0.5 * v + v.ScaleToLength(num6 / 2.0);
			gl.Translate(point3D4.X, point3D4.Y, point3D4.Z);
			// The rotations turn the text to the horizontal direction, stand it upright, and tilt
			// it by the line's vertical angle so that it follows the line.
			gl.Rotate(90.0 - num3, 0.0, 0.0, 1.0);
			gl.Rotate(90f, 1f, 0f, 0f);
			gl.Rotate(0.0 - num4, 0.0, 0.0, 1.0);
			// The text is moved off the line, 0.25 font heights one way or 0.8 the other,
			// depending on which point is higher.
			if (point3D.Z > p.Z)
			{
				gl.Translate(0.0, 0.25 * fontHeight, 0.0);
			}
			else
			{
				gl.Translate(0.0, -0.8 * fontHeight, 0.0);
			}
			gl.Scale(fontHeight, fontHeight, fontHeight);
			gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);
			gl.DrawText3D("Courier New", 1f, 0f, 0.01f, distance);
			gl.PopMatrix();
		}
	}

	private static double GetFontHeight(Vector3D line)
	{
		// The font height is one fifth of the line length, limited to between 0.25 and 1. For
		// example, lengths 2, 10 and 0.5 give 0.4, 1.0 and 0.25.
		double num = line.Length() / 5.0;
		if (!(num < 0.25))
		{
			if (!(num > 1.0))
			{
				return num;
			}
			return 1.0;
		}
		return 0.25;
	}

	private static Point3D CalculateIntersectionPoint(IClearanceProfile clearanceProfile, ITrackProjectionResult projectionResult)
	{
		ISegment2D[] segments;
		// Dynamic profiles return segments that depend on the local station, while static profiles
		// always use the same segments.
		if (clearanceProfile is IDynamicClearanceProfile dynamicClearanceProfile)
		{
			segments = dynamicClearanceProfile.GetDynamicSegments(((ILocalTrackInfo)projectionResult).LocalStation).ToArray();
		}
		else
		{
			segments = clearanceProfile.GetStaticSegments().ToArray();
		}
		Point2D project3DPointToPlane = CoordinateSystem3D.Project3DPointToPlane(((ILocalTrackInfo)projectionResult).TrackCenter, ((ILocalTrackInfo)projectionResult).DirectionRight, ((ILocalTrackInfo)projectionResult).DirectionUpwards, projectionResult.OriginalPoint);
		double num = double.MaxValue;
		Point2D undefined = Point2D.Undefined;
		foreach (ISegment2D item in segments)
		{
			Point2D closestPoint = item.GetClosestPoint(project3DPointToPlane);
			double num2 = Point2D.Distance(project3DPointToPlane, closestPoint);
			// The comparison is strict, so among segments at equal distance the first one found is
			// kept.
			if (num2 < num)
			{
				num = num2;
				undefined = closestPoint;
			}
		}
		return CoordinateSystem3D.ProjectPlanePointTo3D(((ILocalTrackInfo)projectionResult).TrackCenter, ((ILocalTrackInfo)projectionResult).DirectionRight, ((ILocalTrackInfo)projectionResult).DirectionUpwards, undefined);
	}
}
