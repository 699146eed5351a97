/*
 * Loads a DXF drawing and builds a clearance profile from the first 2D polyline, or else the first
 * 3D polyline, or else all loose lines chained end to start. Polyline vertices are built with the
 * drawing's unit and passed through ClosePolylineAndConvert, which drops a repeated closing vertex
 * and pairs each vertex with its successor. Any arc vertex selects a PolyLineClearanceProfile;
 * otherwise a StraightLinesClearanceProfile is built. Loose lines are divided by the unit's
 * conversion factor and always give straight-line profiles. Unsupported versions, unreadable
 * files, too few vertices or a broken line chain raise InvalidDataException.
 */
namespace Brimeto.Rw.IO.Dxf.Internal.ClearanceProfiles
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using Brimeto.Rw.Core.ClearanceProfiles;
	using Brimeto.Rw.Core.Units;

	using netDxf;
	using netDxf.Entities;
	using netDxf.Header;

	internal class DxfClearanceProfileReader : ClearanceProfileReader
	{
		public override string FileFilter => "DXF File|*.dxf";
		public override string Extension => ".dxf";

		public override IClearanceProfile ReadFromFile(string filename)
		{

            var fileVersion = DxfDocument.CheckDxfFileVersion(filename);
			if (fileVersion < DxfVersion.AutoCad2000) //only AutoCad2000 (v15) and after can have Polyline2D, Polyline3D, Lines, etc in the dxf.
			{
				throw new InvalidDataException($"DXF format '{fileVersion}' is not supported '" + filename + "'");
			}

			var doc = DxfDocument.Load(filename) ?? throw new InvalidDataException("Failed to read dxf file '" + filename + "'");

			var unit = doc.GetDistanceUnit();
			// Only the loose-line path uses this factor; polyline vertices receive the unit
			// itself.
			var mul = unit.ConversionFactor();

			// Only the first polyline is used, and loose lines are read only when the drawing
			// contains no polyline of either kind.
			var polyline2D = doc.Entities.Polylines2D.FirstOrDefault();
			if (polyline2D != null)
			{
				return CreateProfile(filename, polyline2D, unit);
			}

			var polyline3D = doc.Entities.Polylines3D.FirstOrDefault();
			if (polyline3D != null)
			{
				return CreateProfile(filename, polyline3D, unit);
			}

			// ToList copies the lines, so the chaining can remove entries without changing the
			// document's entity collection.
			var lines = doc.Entities.Lines.ToList();
			if (lines.Count > 0)
			{
				return CreateProfile(filename, lines, mul);
			}

			throw new InvalidDataException("No polyline / connected lines found in '" + filename + "'");
		}

		private static IClearanceProfile CreateProfile(string filename, Polyline2D polyline, Unit unit)
		{
			var vertices = ClosePolylineAndConvert(polyline.Vertexes.Select(s => new Vertex(s.Position.X, s.Position.Y, s.Bulge, unit)).ToList(), out var hasArcs);

			if (hasArcs)
			{
				return PolyLineClearanceProfile.Create(filename, vertices);
			}

			return StraightLinesClearanceProfile.Create(filename, vertices);
		}

		private static IClearanceProfile CreateProfile(string filename, Polyline3D polyline, Unit unit)
		{
			// 3D polyline vertices carry no bulge, so the outline is always straight.
			var vertices = ClosePolylineAndConvert(polyline.Vertexes.Select(s => new Vertex(s.X, s.Y, 0, unit)).ToList(), out _);
			return StraightLinesClearanceProfile.Create(filename, vertices);
		}

		private static List<double[]> ClosePolylineAndConvert(IList<Vertex> vertices, out bool hasArcs)
		{
		    // This loop edits the caller's list in place. The modulo also compares the last vertex
		    // with the first. When the two lie closer than 1e-6 and the current vertex is an arc,
		    // the following vertex is dropped so the arc's own bulge is kept; otherwise the
		    // current vertex is dropped.
		    for (var i = 0; i < vertices.Count; i++)
			{
				//some tools produce a 'closed' polyline with a first and last vertex.
				//ignore these, as they are problematic for circles [where they are at the same location, but have different bulge factors]
				//and straight lines [as they become yz planes during corridor creation].
				var v1 = vertices[i];
				var n = (i + 1) % vertices.Count;
				var v2 = vertices[n];
				if (v1.Distance(v2) < 1e-6)
				{
					vertices.RemoveAt(v1.IsArc ? n : i);
					i--;
				}
			}

			var count = vertices.Count;

			if (count < 3)
			{
				throw new InvalidDataException("polyline with " + count + " vertices is invalid.");
			}

			var result = new List<double[]>(count);
			hasArcs = false;
			// Each entry combines a vertex with the next one, and the last wraps back to the
			// first, so the result holds exactly one entry per vertex.
			for (int i = 0; i < count; i++)
			{
				var v1 = vertices[i];
				var v2 = vertices[(i + 1) % count];
				result.Add(v1.ToArray(v2));
				hasArcs |= v1.IsArc;
			}
			return result;
		}

		private static IClearanceProfile CreateProfile(string filename, IList<Line> lines, double factor)
		{
			// For example, take lines (0,0)-(1,0), (1,0)-(1,1) and (0,0)-(1,1). The chain starts
			// at (1,0), then the second line's start gives (1,1), then the third line matches by
			// its end and gives (0,0). This yields three vertices, and the first line's start is
			// reached last.
			var vertices = new List<double[]>();
			var firstLine = lines[0];
			lines.Remove(firstLine);
			var coordinate = new[] { firstLine.EndPoint.X / factor, firstLine.EndPoint.Y / factor };
			vertices.Add(coordinate);
			while (lines.Count > 0)
			{
				var x = coordinate[0];
				var y = coordinate[1];
				coordinate = FindAndRemoveConnectingLine(lines, x, y, factor);
				vertices.Add(coordinate);
			}

			return StraightLinesClearanceProfile.Create(filename, vertices);
		}

		private static double[] FindAndRemoveConnectingLine(ICollection<Line> lines, double x, double y, double factor)
		{
			// The 0.0001 tolerance is applied after unit conversion.
			var line = lines.FirstOrDefault(line => Math.Abs(line.StartPoint.X / factor - x) < 0.0001
					&& Math.Abs(line.StartPoint.Y / factor - y) < 0.0001);
			if (line != null)
			{
				lines.Remove(line);
				return new[] { line.EndPoint.X / factor, line.EndPoint.Y / factor };
			}

			// This branch accepts lines drawn in the opposite direction by matching their end
			// point and continuing from their start point.
			line = lines.FirstOrDefault(line => Math.Abs(line.EndPoint.X / factor - x) < 0.0001
					&& Math.Abs(line.EndPoint.Y / factor - y) < 0.0001);
			if (line != null)
			{
				lines.Remove(line);
				return new[] { line.StartPoint.X / factor, line.StartPoint.Y / factor };
			}
			throw new InvalidDataException(string.Format(NumberFormatInfo.InvariantInfo, "No connecting line to [{0}, {1}] found", x, y));
		}

	}
}
