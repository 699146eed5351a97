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
		return displayStyle.FormatWithUnit(TrackProjectionResult.OriginalPoint.Distance(ReferencePoint));
	}

	public ClearanceMeasurementViewModel(ITrackProjectionResult trackProjectionResult, IClearanceProfile clearanceProfile)
	{
		TrackProjectionResult = trackProjectionResult;
		ReferencePoint = CalculateIntersectionPoint(clearanceProfile, trackProjectionResult);
	}

	public void Draw(OpenGL gl, Point3D cameraOffset)
	{
		Point3D originalPoint = TrackProjectionResult.OriginalPoint;
		Point3D reference = ReferencePoint - cameraOffset;
		Point3D scanned = originalPoint - cameraOffset;
		// This corner point has the scanned point's X and Y and the reference point's Z. With the
		// line, it forms a right triangle with a horizontal leg, a, and a vertical leg, v2.
		Point3D corner = new Point3D(scanned.X, scanned.Y, reference.Z);
		gl.LineWidth(1f);
		gl.Color(byte.MaxValue, (byte)127, (byte)0, byte.MaxValue);
		gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Lines);
		gl.Begin(BeginMode.Lines);
		gl.Vertex(scanned.X, scanned.Y, scanned.Z);
		gl.Vertex(reference.X, reference.Y, reference.Z);
		gl.End();
		Vector3D a = new Vector3D(reference, corner);
		Vector3D v = new Vector3D(scanned, reference);
		Vector3D v2 = ((scanned.Z < corner.Z) ? new Vector3D(scanned, corner) : new Vector3D(corner, scanned));
		// The label is skipped when the line or either leg has zero length, for example when the
		// scanned point lies directly above the profile point.
		if (!(v.SquaredLength() * v2.SquaredLength() * a.SquaredLength() <= 0.0))
		{
			// labelNormal is horizontal and perpendicular to the horizontal leg; it is compared below with
			// the view direction taken from the model-view matrix.
			Vector3D labelNormal = Vector3D.CrossProduct(-a, Vector3D.ZAxis);
			SharpGL.SceneGraph.Matrix modelViewMatrix = gl.GetModelViewMatrix();
			Vector3D viewDirection = new Vector3D(0f - modelViewMatrix[0, 2], 0f - modelViewMatrix[1, 2], 0f - modelViewMatrix[2, 2]);
			double facing = Vector3D.DotProductNormalized(viewDirection, labelNormal);
			// When the normalized dot product lies between -0.5 and 0.5, the view is nearly
			// edge-on to the label's plane and no text is drawn.
			if (facing > -0.5 && facing < 0.5)
			{
				return;
			}
			// Viewed from the other side, both vectors are reversed and the label is anchored at
			// the reference point, so the text does not appear mirrored.
			if (facing < 0.0)
			{
				a = new Vector3D(corner, reference);
				v = new Vector3D(reference, scanned);
			}
			Point3D labelAnchor = ((facing > 0.0) ? scanned : reference);
			double horizontalAngle = a.HorizontalAngle() * 180.0 / Math.PI;
			double verticalAngle = v.VerticalAngle() * 180.0 / Math.PI;
			gl.PushMatrix();
			string distance = GetDistance();
			double fontHeight = GetFontHeight(v);
			double charWidth = fontHeight * 0.55;
			// Each character is assumed to be 0.55 font heights wide. For example, "1.234 m" at
			// height 0.25 is 7 × 0.1375 = 0.9625 wide.
			double textWidth = distance.Length * charWidth;
			// The label starts at the middle of the line and is shifted forward along it by half
			// the text width.
			Point3D labelPosition = labelAnchor + 0.5 * v + v.ScaleToLength(textWidth / 2.0);
			gl.Translate(labelPosition.X, labelPosition.Y, labelPosition.Z);
			// The rotations turn the text to the horizontal direction, stand it upright, and tilt
			// it by the line's vertical angle so that it follows the line.
			gl.Rotate(90.0 - horizontalAngle, 0.0, 0.0, 1.0);
			gl.Rotate(90f, 1f, 0f, 0f);
			gl.Rotate(0.0 - verticalAngle, 0.0, 0.0, 1.0);
			// The text is moved off the line, 0.25 font heights one way or 0.8 the other,
			// depending on which point is higher.
			if (scanned.Z > reference.Z)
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
		double height = line.Length() / 5.0;
		if (!(height < 0.25))
		{
			if (!(height > 1.0))
			{
				return height;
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
			segments = dynamicClearanceProfile.GetDynamicSegments(projectionResult.LocalStation).ToArray();
		}
		else
		{
			segments = clearanceProfile.GetStaticSegments().ToArray();
		}
		Point2D planePoint = CoordinateSystem3D.Project3DPointToPlane(projectionResult.TrackCenter, projectionResult.DirectionRight, projectionResult.DirectionUpwards, projectionResult.OriginalPoint);
		double minDistance = double.MaxValue;
		Point2D closest = Point2D.Undefined;
		foreach (ISegment2D segment in segments)
		{
			Point2D closestPoint = segment.GetClosestPoint(planePoint);
			double distance = Point2D.Distance(planePoint, closestPoint);
			// The comparison is strict, so among segments at equal distance the first one found is
			// kept.
			if (distance < minDistance)
			{
				minDistance = distance;
				closest = closestPoint;
			}
		}
		return CoordinateSystem3D.ProjectPlanePointTo3D(projectionResult.TrackCenter, projectionResult.DirectionRight, projectionResult.DirectionUpwards, closest);
	}
}
