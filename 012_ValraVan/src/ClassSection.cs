/*
 * Holds one scanned railway cross section and turns it into drawing objects. Points come from a
 * text scan file or a binary scan section file; they are optionally thinned and cached beside the
 * source, tilted by the cant angle and decorated with rail figures. RunBorderlines keeps the
 * nearest point per angular wedge around the scanner, then splits and straightens those points
 * into boundary polylines. The parameter update methods load the clearance profiles, mark boundary
 * parts lying inside them as collisions and add dimensions. All drawing objects share one list and
 * are told apart by layer names from the shared parameters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;

using Veldemex.Units;

using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.IO.BinaryStreams.Sections;

using ZalvaVia;
using SiGraphic;
using SiReferences;

namespace ValraVan
{
	/// <summary>
	/// Serialized as a whole except the unit manager and the track model references in the track
	/// sets. After deserialization those are null: StationStr falls back to plain formatting, and
	/// PostDeserializationFixes has to restore the tracks.
	/// </summary>
	[Serializable]
	public class ClassSection
	{
		private string name = "";
		private string fileName = "";
		private string scanBaseName = "";
		/// <summary>
		/// NaN means no station has been read yet. StationStr then returns an empty string, so Name
		/// also becomes empty after reading.
		/// </summary>
		private double station = Double.NaN;
		int stationLfdNr;
		private DateTime lastModifiedDate = DateTime.Now;
		/// <summary>
		/// Index 0 is the main track and 1 to 3 are side tracks. The array always has four entries,
		/// created by the constructor and reused by Set.
		/// </summary>
		private SectionTrackSet[] trackSet = new SectionTrackSet[4];
		/// <summary>
		/// All analysis starts from these points. Rotations for the coordinate system are applied
		/// to this list in place, so its contents depend on the current CoordSystem.
		/// </summary>
		private PointXYZCList orgFullPliste = new PointXYZCList();
		/// <summary>
		/// Holds the nearest boundary point per angular wedge; ExtractMinPoints rebuilds it on
		/// every RunBorderlines.
		/// </summary>
		private PointXYZCList cutMinPliste = new PointXYZCList();
		/// <summary>
		/// In this class this list is only cloned, copied and rotated; no method here fills it.
		/// </summary>
		private PointXYZCList addedPliste = new PointXYZCList();
		/// <summary>
		/// Every drawing object of the section. Methods replace one kind of object by removing its
		/// layer first and then adding new objects, so layer names must stay distinct.
		/// </summary>
		private SiGeoObjectList objectList = new SiGeoObjectList();
		AnalysisDataPanel.EvaluationType evaluationType;
		AnalysisParameters parameters;
		SiLayerList layerList;
		/// <summary>
		/// Data serialized without this field comes back with 0 here. ReadClrFile sets NaN, and
		/// ReadScanSectionFile copies the file's value.
		/// </summary>
		[OptionalField(VersionAdded = 2)]
		private double _halfSectionThickness;
		/// <summary>
		/// Not serialized, so it is null after deserialization until someone assigns UnitManager.
		/// </summary>
		[NonSerialized]
		private Veldemex.Units.UnitManager unitManager;

		/// <summary>
		/// Parameters are cloned so later edits to this section never reach the caller's object.
		/// The layer list is built from those parameters, with its first layer made current.
		/// </summary>
		public ClassSection(Veldemex.Units.UnitManager um, AnalysisParameters pars)
		{
			unitManager = um;
			parameters = pars.Clone();
			for (int i = 0; i < 4; i++)
				trackSet[i] = new SectionTrackSet();
			layerList = parameters.Common.SiLayerList();
			layerList.CurrentLayer = layerList[0];
		}
		/// <summary>
		/// Create a clone of this section.
		/// </summary>
		public ClassSection Clone()
		{
			// The constructor already clones the parameters and creates fresh track sets and a
			// fresh layer list. Lists are cloned so the copy can be edited alone, while the track
			// model references inside the track sets stay shared.
			ClassSection returnValue = new ClassSection(unitManager, parameters);
			returnValue.name = name;
			returnValue.fileName = fileName;
			returnValue.scanBaseName = scanBaseName;
			returnValue.station = station;
			returnValue.stationLfdNr = stationLfdNr;
			returnValue.lastModifiedDate = lastModifiedDate;
			returnValue.evaluationType = evaluationType;

			returnValue._halfSectionThickness = this.HalfSectionThickness;

			// trackSet
			for (int i = 0; i < 4; i++)
				returnValue.trackSet[i] = trackSet[i].Clone();
			// orgFullPliste
			returnValue.orgFullPliste = orgFullPliste.Clone();
			// minPliste
			returnValue.cutMinPliste = cutMinPliste.Clone();
			// addedPliste
			returnValue.addedPliste = addedPliste.Clone();
			// Liste
			returnValue.objectList = objectList.Clone();
			// ebenenListe
			returnValue.layerList = layerList.Clone();
			return returnValue;
		}
		/// <summary>
		/// Copy all from cs.
		/// </summary>
		public ClassSection Set(ClassSection cs)
		{
			// Unlike Clone, this keeps this object's lastModifiedDate, HalfSectionThickness and
			// unit manager. It copies into the existing track set instances instead of replacing
			// them.
			name = cs.name;
			scanBaseName = cs.scanBaseName;
			fileName = cs.fileName;
			station = cs.station;
			stationLfdNr = cs.stationLfdNr;
			for (int i = 0; i < 4; i++)
				trackSet[i].Set(cs.trackSet[i]);

			evaluationType = cs.evaluationType;
			parameters = cs.parameters.Clone();
			orgFullPliste = cs.orgFullPliste.Clone();
			cutMinPliste = cs.cutMinPliste.Clone();
			addedPliste = cs.addedPliste.Clone();
			objectList = cs.objectList.Clone();
			layerList = cs.layerList.Clone();
			return this;
		}
		/// <summary>
		/// Public access for name (string)
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}		
		public double Station
		{
			get { return station; }
			set { station = value; }
		}
		/// <summary>
		/// Public access for station: identical with name (string)
		/// </summary>
		public string StationStr
		{
			get
			{
				// An unread station gives an empty string instead of the text NaN.
				if (Double.IsNaN(station))
					return "";
				// Commas are replaced by dots so the text looks the same in every culture;
				// ReadClrFile and ReadScanSectionFile also use it as Name.
				if (this.UnitManager != null)
					return this.UnitManager.BigDistanceUnit
						.GetValueAsString(station, 3)
						.Replace(",", ".");
				return Format.decPlaces(station, 3).Replace(",", ".");
			}
		}
		/// <summary>
		/// Public access for stationLfdNr
		/// </summary>
		public int StationLfdNr
		{
			get { return stationLfdNr; }
			set { stationLfdNr = value; }
		}
		/// <summary>
		/// Public access for orgFullPliste
		/// </summary>
		public PointXYZCList OrgFullPliste
		{
			get { return orgFullPliste; }
			set { orgFullPliste = value; }
		}
		/// <summary>
		/// Public access for cutMinPliste
		/// </summary>
		public PointXYZCList CutMinPliste
		{
			get { return cutMinPliste; }
			set { cutMinPliste = value; }
		}
		/// <summary>
		/// Public access for addedPliste
		/// </summary>
		public PointXYZCList AddedPliste
		{
			get { return addedPliste; }
			set { addedPliste = value; }
		}
		/// <summary>
		/// Public access for Liste
		/// </summary>
		public SiGeoObjectList ObjectList
		{
			get { return objectList; }
			set { objectList = value; }
		}
		/// <summary>
		/// Public access for ebenenListe
		/// </summary>
		public SiLayerList LayerList
		{
			get { return layerList; }
			set { layerList = value; }
		}
		/// <summary>
		/// Public access for scanBaseName
		/// </summary>
		public string ScanBaseName
		{
			get { return scanBaseName; }
			set { scanBaseName = value; }
		}
		/// <summary>
		/// Public access for trackSet
		/// </summary>
		public SectionTrackSet[] TrackSet
		{
			get { return trackSet; }
			set { trackSet = value; }
		}
		/// <summary>
		/// Public access for parameters
		/// </summary>
		public AnalysisParameters Parameters
		{
			get { return parameters; }
			set { parameters = value; }
		}
		/// <summary>
		/// Public access for evaluationType
		/// </summary>
		public AnalysisDataPanel.EvaluationType EvaluationType
		{
			get { return evaluationType; }
			set { evaluationType = value; }
		}
		/// <summary>
		/// Public access for fileName
		/// </summary>
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}
		/// <summary>
		/// Public access for lastModifiedDate
		/// </summary>
		public DateTime LastModifiedDate
		{
			get { return lastModifiedDate; }
			set { lastModifiedDate = value; }
		}
		public Veldemex.Units.UnitManager UnitManager
		{
			get { return this.unitManager; }
			set { this.unitManager = value; }
		}

		public string DxfTemplateClient
		{
			get
			{
				if (parameters != null)
				{
					return parameters.DxfList[0].DxfTemplateClient;
				}
				return "";
			}
		}
		public string DxfTemplateProject
		{
			get
			{
				// Without a configured value, the name of the scan file's grandparent folder is
				// used. For example, root\ProjectA\Scans\s1.clr gives ProjectA; an exception from
				// the path parsing yields an empty string.
				if (parameters == null || parameters.DxfList[0].DxfTemplateProject.Length == 0)
					try
					{
						return Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(fileName)));
					}
					catch
					{
						return "";
					}
				return parameters.DxfList[0].DxfTemplateProject;
			}
		}
		public string DxfTemplateScanName
		{
			get
			{
				if (parameters == null || parameters.DxfList[0].DxfTemplateScanName.Length == 0)
					return Path.GetFileNameWithoutExtension(fileName);
				return parameters.DxfList[0].DxfTemplateScanName;
			}
		}
		public string DxfTemplateMeasureDate
		{
			get
			{
				if (parameters == null || parameters.DxfList[0].DxfTemplateMeasureDate.Length == 0)
					return "";
				return parameters.DxfList[0].DxfTemplateMeasureDate;
			}
		}
		public string DxfTemplateDate
		{
			get
			{
				// Without a configured value, today's date in the current culture's short format
				// is returned, so the text changes from day to day.
				if (parameters == null || parameters.DxfList[0].DxfTemplateDate.Length == 0)
					return DateTime.Now.ToShortDateString();
				return parameters.DxfList[0].DxfTemplateDate;
			}
		}

		/// <summary>
		/// NaN after reading a text scan file, or the stored value after reading a binary section
		/// file.
		/// </summary>
		public double HalfSectionThickness { get { return _halfSectionThickness; } }

		/// <summary>
		/// Null for text scan files, because ReadClr fills only numeric fields. It is set by
		/// LoadFromSection or restored by PostDeserializationFixes.
		/// </summary>
		public Brimeto.Rw.Core.Track.BSplineTrack MainTrack { get { return this.trackSet[0].Track; } }

		public ITrackInfo MainTrackInfo { get { return this.trackSet[0].TrackInfo; } }

		/// <summary>
		/// Both the track references and the points are taken from the section as read from file,
		/// because the deserialized copy lacks the non-serialized track fields.
		/// </summary>
		public void PostDeserializationFixes(ClassSection originalSectionFromFile, AnalysisDataPanel.EvaluationType type)
		{
			if (originalSectionFromFile==null)
			{
				return;
			}
			
			// Copies only as many entries as both arrays hold, so a shorter array on either side
			// leaves the rest untouched.
			for (int ix = 0; ix < Math.Min(this.TrackSet.Length,originalSectionFromFile.TrackSet.Length); ix++)
			{
				// restore reference to the BSplineTrack
				this.TrackSet[ix].Track = originalSectionFromFile.TrackSet[ix].Track;
				// restore reference to the ITrackInfo
				this.TrackSet[ix].TrackInfo = originalSectionFromFile.TrackSet[ix].TrackInfo;
			}

			// Any point edits in the deserialized copy are discarded and replaced by a fresh clone
			// of the file's points.
			this.OrgFullPliste = originalSectionFromFile.OrgFullPliste.Clone();
			switch (type)
			{
				case AnalysisDataPanel.EvaluationType.WinLUE:
				case AnalysisDataPanel.EvaluationType.Banedanmark:
					// restore axis direction
					PointXYZC org = new PointXYZC(0, 0, 0, Color.Aquamarine);
					// For WinLUE and Elronor the copied points are turned by the negative
					// main-track cant angle, the opposite direction of the rotation applied when
					// reading in coordinate system 0.
					double angle = CantAngle(0);
					this.OrgFullPliste.RotateXY(org, -angle);
					break;
				default:
					// Types not listed here raise an exception. Filter, Dxf, ClearRoute, Pdf and
					// OverHeadLines keep the copied points as they are.
					throw new InvalidOperationException("post deserialization fix invalid for type="+EvaluationType);
				
				case AnalysisDataPanel.EvaluationType.Filter:
				case AnalysisDataPanel.EvaluationType.Dxf:
				case AnalysisDataPanel.EvaluationType.ClearRoute:
				case AnalysisDataPanel.EvaluationType.Pdf:
				case AnalysisDataPanel.EvaluationType.OverHeadLines:
					break;
			}
		}

		/// <summary>
		/// Read a clr file from Scanline.
		/// </summary>
		public void ReadClrFile(string filename, int nth)
		{
			// A missing file returns silently and leaves every field unchanged, including
			// fileName.
			if (!File.Exists(filename)) return;
			fileName = filename;
			lastModifiedDate = File.GetLastWriteTime(filename);
			string useName = filename;
			string ext = Path.GetExtension(filename);
			// The cache name carries the point limit, so changing MaxPointsPerSection leads to a
			// new cache file. For example, scan.clr with a limit of 20000 gives scan_20000.cld.
			string dilutedName = filename.Substring(0, filename.Length - ext.Length) + "_" + parameters.Common.MaxPointsPerSection.ToString() + ".cld";
			// The cache is read only in the fast mode with a negative nth and only when it is
			// newer than the source. An edited source therefore makes the cache stale.
			if (nth < 0 && File.Exists(dilutedName) && System.IO.File.GetLastWriteTime(dilutedName) > lastModifiedDate)
				//nth wird Parameter für den Reduzierungsschritt, d.h. nur jeder nth Punkt wird übernommen
				//Damit wird Speicherplatz gespart
				useName = dilutedName; // The existing .cld is newer. Read it.
			string[] arr = File.ReadAllLines(useName);
			//trackSet, evtl. Radius u. Überhöhung
			//Überspringe den **********HEADER**********-Bereich
			int iLine;
			// Lines before the first [HEADER] or [SCAN] are skipped. If neither is present, no
			// header or points are read and the point list ends up empty.
			for (iLine = 0; iLine < arr.Length; iLine++)
				if (arr[iLine] == "[HEADER]" || arr[iLine] == "[SCAN]") break;
			int scanStart = 0;
			//Suche jetzt die Schlüsselwörter im **********HEADER**********-Bereich
			while (iLine < arr.Length)
			{
				if (arr[iLine] == "[SCAN]")
				{
					scanStart = iLine;
					break;
				}
				// Header lines have the form key=value; lines without an equals sign are skipped.
				// Keys are compared trimmed and in lower case.
				string[] sarr = arr[iLine].Split(new char[] { '=' });
				if (sarr.Length < 2)
				{
					iLine++;
					continue;
				}
				//Schlüsselwörter
				if (sarr[0].Trim().ToLower() == "scanbasename")
				{
					scanBaseName = sarr[1].Trim();
				}
				if (sarr[0].Trim().ToLower() == "station")
				{
					//per definition without decplaces
					station = SiBase.StringToDouble(sarr[1].Trim());
				}
				int ix = 0;
				// Each track set scans the whole header again for keys carrying its own index
				// suffix.
				for (ix = 0; ix < 4; ix++)
					//suche evtl. track, trackComplete...
					trackSet[ix].ReadClr(ix, arr);
				iLine++;
			}
			// Set only after the header loop, so Name follows the station value found last.
			name = this.StationStr;
			// new: we no longer use sectionradius in analysis
			_halfSectionThickness = Double.NaN;
			PointXYZCList ur = new PointXYZCList();
			orgFullPliste.Clear();
			//evtl. Scan, lesen
			iLine++;
			// Starts after the [SCAN] line, while scanStart still points at it. This lets
			// SaveDilutedList copy the header up to and including that line.
			while (iLine < arr.Length)
			{
				string[] sarr = arr[iLine].Split(new char[] { ';' });
				//We skip some lines
				if (nth > 0)
				{
					iLine += nth;
				}
				else
				{
					iLine++;
				}
				//x,y Punkte
				SiPoint p = new SiPoint();
				try
				{
					p.X = SiBase.StringToDouble(sarr[0]);
					p.Y = SiBase.StringToDouble(sarr[1]);
				}
				catch (Exception)
				{
					// Lines whose x or y cannot be parsed, or that have fewer than two fields, are
					// dropped without a message.
					continue;
				}
				int col;
				try
				{
					col = Convert.ToInt32(sarr[2]);
				}
				catch (Exception)
				{
					// A missing or unparsable intensity becomes 255, the brightest grey.
					col = 255;
				}
				// The intensity becomes a grey colour in 0..255; a value outside that range throws
				// from Color.FromArgb.
				Color pcol = Color.FromArgb(col, col, col);
				// Non-negative nth adds straight to the point list. Negative nth collects into a
				// separate list that may be thinned and cached below.
				if (nth >= 0)	// Langsame Variante (Scanzeile)
					orgFullPliste.Add(new PointXYZC((float)p.Xf, (float)p.Yf, 0, pcol));
				else if (nth < 0)	// Schnelle Variante (PointXYZC)
				{
					PointXYZC sp = new PointXYZC((float)p.Xf, (float)p.Yf, 0, pcol);
					ur.Add(sp);
				}
			}
			if (nth < 0) // use ur instead orgFullPliste (speed!)
			{
				orgFullPliste = ur;
				// Thins only when the points came from the source file. Reading scan_20000.cld
				// gives a base name different from scan, so a cache is never thinned and rewritten
				// again.
				if (Path.GetFileNameWithoutExtension(useName) == Path.GetFileNameWithoutExtension(filename))
					if (orgFullPliste.Count > parameters.Common.MaxPointsPerSection)
					{
						double scanOffX = parameters.Common.ScannerDq - parameters.Common.NormGauge / 2d;
						double scanOffY = parameters.Common.ScannerDh;
						// The wedge count passed here is capped at maxpoints inside
						// DiluteToInnerPointsSub, so the effective count is the smaller of the
						// two.
						orgFullPliste = DiluteToInnerPoints(ur, parameters.Common.MaxPointsPerSection, (int)(5 * SiAngle.Rad360 / 0.001), scanOffX, scanOffY);
						// Saved before the colours are overwritten below, so the cache keeps each
						// point's intensity in the red channel.
						SaveDilutedList(dilutedName, arr, scanStart, orgFullPliste);
					}
			}
			// Every point takes the point-layer colour, so the file's intensity is not kept in
			// memory.
			foreach (PointXYZC p in orgFullPliste)
			{
				p.C = parameters.Common.LayerPoints.Color;
			}
			//x-Achse 
			if (parameters.Common.CoordSystem == 0)
			{
				// In coordinate system 0 the points are turned by the main-track cant angle.
				// AddSchienen and UpdateParametersDxf apply the same angle so that figures and
				// profiles match the points.
				double ca = CantAngle(0);
				orgFullPliste.RotateXY(new PointXYZC(0, 0, 0, System.Drawing.Color.Black), ca);
			}
			//trackSet[0].LeftRail bestimmen, Schienenlage
			AddSchienen();
		}
		/// <summary>
		/// Read a scan section file.
		/// </summary>
		public void ReadScanSectionFile(string filename, int nth)
		{
			if (!File.Exists(filename)) return;
			fileName = filename;
			lastModifiedDate = File.GetLastWriteTime(filename);
			string useName = filename;
			string ext = Path.GetExtension(filename);
			string dilutedName = filename.Substring(0, filename.Length - ext.Length) + "_" + parameters.Common.MaxPointsPerSection.ToString() + ".secd";
			bool existNewer = false;
			// Same cache rule as for text files, with a .secd extension. existNewer later stops a
			// cached file from being thinned and rewritten.
			if (nth < 0 && File.Exists(dilutedName) && System.IO.File.GetLastWriteTime(dilutedName) > lastModifiedDate)
			{
				//nth wird Parameter für den Reduzierungsschritt, d.h. nur jeder nth Punkt wird übernommen
				//Damit wird Speicherplatz gespart
				useName = dilutedName; // The existing .secd is newer. Read it.
				existNewer = true;
			}

			ScanSection section = null;
			using (FileStream useFile = File.OpenRead(useName))
			using (ScanSectionReader sr = new ScanSectionReader(useFile))
			{
				// Reads synchronously with a throwaway progress reporter and without cancellation.
				section = sr.ReadScanSection(new Progress<int>(), System.Threading.CancellationToken.None);
			}

			scanBaseName = section.Analysis3DName;
			// The main track's global station becomes Name. LoadFromSection fills the four track
			// sets from the main track and the side tracks.
			station = section.TrackInfo.GlobalStation.Value;
			for (int ix = 0; ix < 4; ix++)
			{
				this.trackSet[ix].LoadFromSection(ix, section);
			}

			name = this.StationStr;
			_halfSectionThickness = section.HalfSectionThickness;

			PointXYZCList ur = new PointXYZCList();
			orgFullPliste.Clear();

			//evtl. Scan, lesen
			var points = section.Points;
			// Steps by nth for positive values and by one otherwise, so zero or negative nth keeps
			// every point.
			for (int i = 0; i < points.Length; )
			{
				var p = points[i];
				Color pcol = parameters.Common.LayerPoints.Color;
				// Lateral offset and height become X and Y, and the chainage offset is kept in Z.
				// The colour is the point-layer colour from the start.
				PointXYZC sp = new PointXYZC(p.Lateral, p.Height, p.DeltaChainage, pcol);
				if (nth >= 0)	// Langsame Variante (Scanzeile)
				{
					orgFullPliste.Add(sp);
				}
				else if (nth < 0)	// Schnelle Variante (PointXYZC)
				{
					ur.Add(sp);
				}
				if (nth > 0)
					i += nth;
				else
					i++;
			}
			if (nth < 0) // use ur instead orgFullPliste (speed!)
			{
				orgFullPliste = ur;
				if (!existNewer)
					if (orgFullPliste.Count > parameters.Common.MaxPointsPerSection)
					{
						double scanOffX = parameters.Common.ScannerDq - parameters.Common.NormGauge / 2d;
						double scanOffY = parameters.Common.ScannerDh;
						orgFullPliste = DiluteToInnerPoints(ur, parameters.Common.MaxPointsPerSection, (int)(5 * SiAngle.Rad360 / 0.001), scanOffX, scanOffY);

						// this is overly simple, leaving off sensor information, as here we store only points

						using (FileStream scanFile = System.IO.File.Create(dilutedName))
						using (ScanSectionWriter w = new ScanSectionWriter(scanFile, section))
						{
							foreach (var p in OrgFullPliste)
							{
								// The stored value is the red channel of the point colour shifted
								// into the high byte. Here that colour is always the point-layer
								// colour set above.
								var ushortValue = (ushort)((p.C.R << 8));
								var newPoint = new ScanSectionPoint(p.X, p.Y, p.Z, ushortValue);
								w.Write(newPoint);
							}
						}
					}
			}
			//x-Achse 
			if (parameters.Common.CoordSystem == 0)
			{
				double angle = CantAngle(0);
				orgFullPliste.RotateXY(new PointXYZC(0, 0, 0, System.Drawing.Color.Black), angle);
			}
			//trackSet[0].LeftRail bestimmen, Schienenlage
			AddSchienen();
		}

		public void AddSchienen()
		{
			SiGeoObjectList railFigure = new SiGeoObjectList();
			// A missing rail figure file gives an empty list, and a null result from the reader is
			// replaced by one. The cross at the origin is added in any case.
			if (System.IO.File.Exists(parameters.Common.RailFigure))
				railFigure = Core.RailFigureDxfReader.ReadObjListRailFigure(parameters.Common.RailFigure);
			if (railFigure == null)
				railFigure = new SiGeoObjectList();
			//Rote Linien
			railFigure.SetLayerProperties(parameters.Common.LayerRailFigures);
			// The Id lets RemoveSchienen find these objects even if their layer changes.
			foreach (SiGeoObject o in railFigure)
				o.Id = "RailFigure";
			SiGeoObjectList leftRail = railFigure.Clone();
			SiGeoObjectList rightRail = railFigure.Clone();
			// Mirroring about the vertical axis through the origin turns the left rail figure into
			// the right one.
			rightRail.Mirror(new SiPoint(0,0), SiAngle.Rad90);
			double an = 0;
			// The cant angle is used only in coordinate system 0, matching how the points were
			// rotated when read.
			if (parameters.Common.CoordSystem == 0)
				an = CantAngle(0);
			leftRail.Rotate(new SiPoint(0, 0), an);
			rightRail.Rotate(new SiPoint(0, 0), an);
			// Both copies get the same angle an as their rotation, and their offsets are the main
			// track's LeftRail and RightRail.
			leftRail.Polar(an, trackSet[0].LeftRail);
			rightRail.Polar(an, trackSet[0].RightRail);
			objectList.AddRange(leftRail).AddRange(rightRail);
			//Gleisunterteil
			SiGeoObjectList trackBase = CreateTrackBase();
			trackBase.Rotate(new SiPoint(0, 0), an);
			trackBase.SetLayerProperties(parameters.Common.LayerRailFigures);
			objectList.AddRange(trackBase);
		}
		/// <summary>
		/// Entferne die Schienen
		/// </summary>
		public void RemoveSchienen()
		{
			// Runs backwards so RemoveAt does not shift objects that have not been checked yet.
			for (int i = objectList.Count - 1; i >= 0; i--)
			{
				// Removes by rail Id or by the rail-figure layer, so other objects on that layer
				// go as well.
				if (objectList[i].Id == "RailFigure" || objectList[i].Layer == parameters.Common.LayerRailFigures.Name)
					objectList.RemoveAt(i);
			}
		}

		public void SaveDilutedList(string filename, string[] arr, int scanStart, PointXYZCList fullPliste)
		{
			List<string> list = new List<string>();
			//"[HEADER]
			for (int i = 0; i <= scanStart; i++)
				list.Add(arr[i]);
			//Jetzt die Daten
			foreach (PointXYZC p in fullPliste)
			{
				// Writes x;y;red with four decimals and dots, the same format ReadClrFile parses.
				// A failed write only shows a message box and leaves the caller unaware.
				string ss = Format.decPlaces(p.X, 4).Replace(',', '.') + ";" + Format.decPlaces(p.Y, 4).Replace(',', '.') + ";" + p.C.R.ToString();
				list.Add(ss);
			}
			//Am Schluss speichern
			try
			{
				File.WriteAllLines(filename, list.ToArray());
			}
			catch (Exception e)
			{
				MessageBox.Show(Path.GetFileName(filename) + ": " + e.Message);
			}
		}

		/// <summary>
		/// Berechne den Winkel der Überhöhung.
		/// </summary>
		public double CantAngle(int trackNr)
		{
			// Converts cant into an angle over the cant base; for example, cant 0.15 with base 1.5
			// gives asin(0.1) ≈ 0.1002 rad. A NaN cant or a cant larger than the base yields NaN.
			return Math.Asin(trackSet[trackNr].Cant / parameters.Common.CantBase);
		}
		/// <summary>
		/// Alle Punkte um die Achse drehen.
		/// </summary>
		public void RotateAboutAxis(double angle)
		{
			// Everything turns about the origin by the same angle, so the points, boundary points
			// and drawing objects stay aligned.
			PointXYZC org = new PointXYZC(0, 0, 0, Color.Black);
			orgFullPliste.RotateXY(org, angle);
			cutMinPliste.RotateXY(org, angle);
			addedPliste.RotateXY(org, angle);
			objectList.Rotate(new SiPoint(0, 0), angle);
		}
		/// <summary>
		/// Take all points in orgFullPliste, that are between Gauge/2 und fg, but reduce to about pointsFion to reduce to manageable amount.
		/// </summary>
		PointXYZCList DiluteToInnerPoints(PointXYZCList org, int maxpoints, int wteile, double scanOffX, double scanOffY)
		{
			//das ganze zweimal
			//1. Schaetze, ob die Anzahl der Punkte passt
			//2. Wenn nicht, korrigiere die Anzahl der Wedges und nochmal neu berechnen, dann passen die Punkte dann besser
			if (org.Count <= maxpoints)
				return org.Clone();
			// The first pass measures how many points the requested limit actually yields. Short
			// returns a clone when the input already fits.
			PointXYZCList dil = DiluteToInnerPointsSub(org, maxpoints, wteile, scanOffX, scanOffY);
			//Multiplikatorfaktor:
			int n = (int)((long)maxpoints * (long)maxpoints / (long)dil.Count);
			// The limit is scaled by the shortfall; the long arithmetic keeps maxpoints squared
			// from overflowing int. Example: limit 20000 with 10000 points from the first pass
			// gives n = 20000 × 20000 / 10000 = 40000.
			dil = DiluteToInnerPointsSub(org, n, wteile, scanOffX, scanOffY);
			// If the second pass still yields fewer than half the limit, a third pass runs with
			// twice n. The result is not checked again.
			if (dil.Count < maxpoints / 2)
				dil = DiluteToInnerPointsSub(org, n * 2, wteile, scanOffX, scanOffY);
			return dil;
		}

		/// <summary>
		/// Uses polar coordinates around the scanner to keep, for each angular wedge, a number of
		/// its nearest points that grows with their distance. Near walls are thinned harder than
		/// far ones.
		/// </summary>
		PointXYZCList DiluteToInnerPointsSub(PointXYZCList orgUr, int maxpoints, int wteile, double scanOffX, double scanOffY)
		{
			// Never more wedges than points allowed, so each wedge can be given at least one
			// point.
			wteile = Math.Min(maxpoints, wteile);
			PointXYZCList ur = new PointXYZCList();
			// Works on a clone shifted so that the scanner sits at the origin; the original list
			// is not changed.
			PointXYZCList org = orgUr.Clone().MoveXY(-scanOffX, -scanOffY);
			PointXYZC org0 = new PointXYZC(0, 0, 0, Color.Black);
			// Z temporarily holds each point's polar angle around the scanner, so that sorting by
			// Z orders the points by angle.
			foreach (PointXYZC p in org)
				p.Z = (float)org0.AngleXYTo(p);
			org.SortZ();
			//Alle Punkte durchgehen
			int i = 0;
			int maxi = org.Count;
			// Each wedge covers 360 degrees divided by wteile. Because the points are sorted, one
			// pass with a moving index i fills all wedges.
			double dw = SiAngle.Rad360 / wteile;
			//Nach dem Winkel sortiert
			for (int w = 0; w < wteile; w++)
			{
				double angle = (w + 1) * dw;
				PointXYZCList gleich = new PointXYZCList();
				//Über die Winkel durchschaufeln
				while (i < maxi && org[i].Z < angle)
				{
					PointXYZC pnt = new PointXYZC(org[i]);
					// Within a wedge, Z is reused for the distance from the scanner so the points
					// can be sorted from nearest outward.
					pnt.Z = (float)org0.DistanceXYTo(pnt);
					//Liste planen nach Abstand sortieren
					gleich.Add(pnt);
					i++;
				}
				if (gleich.Count > 0)
				{
					// The count passed to AddRange is maxpoints × nearest distance / 2 / wteile,
					// at least 1. Example: 20000 points, 20000 wedges and nearest distance 4 give
					// 2.
					gleich.SortZ();
					//Es dürfen maxpoints/wteile Punkte je Winkel dabei sein
					ur.AddRange(gleich, Math.Max(1, (int)((maxpoints * gleich[0].Z / 2d) / wteile)));
				}
			}
			foreach (PointXYZC p in ur)
			{
				// Z is cleared and the points are moved back to section coordinates, so the
				// temporary angle and distance values never leave this method.
				p.Z = 0;
				p.MoveXY(scanOffX, scanOffY);
			}
			return ur;
		}

		/// <summary>
		/// Create a DateTime from scanbasename.
		/// </summary>
		public DateTime DateFromScanBaseName(string sbname)
		{
			// The timestamp must sit 23 to 10 characters from the end as four year digits followed
			// by two digits each for month, day, hour, minute and second. The prefix may be
			// anything.
			if (sbname.Length > 23)
			{
				try
				{
					//Zeitangabe im Namen enthalten, Präfix ist beliebig
					var l = sbname.Length;
					string s = sbname.Substring(l - 23, 14);
					DateTime date = new DateTime
						(Convert.ToInt32(s.Substring(0, 4)),
						Convert.ToInt32(s.Substring(4, 2)),
						Convert.ToInt32(s.Substring(6, 2)),
						Convert.ToInt32(s.Substring(8, 2)),
						Convert.ToInt32(s.Substring(10, 2)),
						Convert.ToInt32(s.Substring(12, 2)));
					return date;
				}
				catch (Exception)
				{
					// Unparsable digits or an impossible date return DateTime(0) instead of
					// throwing, as do names of 23 characters or fewer.
					return new DateTime(0);
				}
			}
			else
				return new DateTime(0);
		}

		/// <summary>
		/// Set the static and dynamic clearance profiles.
		/// </summary>
		/// <param name="staticClearance"></param>
		/// <param name="dynamicClearance">for second polyline.</param>
		public void SetClearanceProfile(SiGeoObjectList staticClearance, SiGeoObjectList dynamicClearance)
		{
			SiLayer layer1 = parameters.Common.LayerClearance;
			SiLayer layer2 = parameters.Common.LayerClearance2;

			// Both clearance layers are cleared first, so calling again replaces the profiles
			// instead of adding more.
			ObjectList.RemoveObjectsOfLayer(layer1.Name);
			ObjectList.RemoveObjectsOfLayer(layer2.Name);
			// With no dynamic profile, the static profile goes on the main clearance layer, which
			// CheckAboutCollisions tests.
			if (dynamicClearance == null)
			{
				staticClearance.SetLayerProperties(layer1);
				ObjectList.AddRange(staticClearance);
				return;
			}

			// With a dynamic profile, the static one moves to the second layer and the dynamic one
			// takes the main layer, so collisions are checked against the dynamic profile.
			staticClearance.SetLayerProperties(layer2);
			dynamicClearance.SetLayerProperties(layer1);
			ObjectList.AddRange(staticClearance);
			ObjectList.AddRange(dynamicClearance);
		}
		/// <summary>
		/// Calculate the polyline in X-Zero-position and straighten it.
		/// </summary>
		public bool RunBorderlines()
		{
			//Take minimum points in sections of dilPoints
			cutMinPliste.Clear();
			//Reset
			ObjectList.RemoveObjectsOfLayer(parameters.Common.LayerPolylineStraight.Name);
			// Old straight polylines and their vertex objects are removed before any early return,
			// so a failed run leaves no stale boundary.
			ObjectList.RemoveObjectsOfLayer(parameters.Common.LayerPolylineStraightVerteces.Name);
			// Needs at least two points and two wedge minima; a false result means no boundary was
			// drawn.
			if (orgFullPliste.Count < 2)
				return false;

			// Fills cutMinPliste with the nearest point per angular wedge around the scanner
			// position.
			ExtractMinPoints();
			if (cutMinPliste.Count < 2)
				return false;

			//Create a polyline from the minimum points
			SiGeoObjectList sGOL1 = CreatePolylinesFirst();
			// Gaps larger than MaxDistFirst split the points into several polylines; single points
			// are dropped, so the result can be empty.
			if (sGOL1.Count == 0)
				return false;

			//Make this polyline straight (nearly straight) (and only the same angle).
			SiGeoObjectList sGOL2 = CreatePolylinesStraight(sGOL1);
			sGOL2.SetLayerProperties(parameters.Common.LayerPolylineStraight);
			// Only the straightened polylines are kept in the drawing, on the straight-polyline
			// layer that CheckAboutCollisions and UpdateVertexObjects read.
			objectList.AddRange(sGOL2);
			return true;
		}
		/// <summary>
		/// Create a dimension line.
		/// </summary>
		public void RunAutoDimensions(SiBlock dimensionArrow)
		{
			// Each configured operation number is cast to a GraphControl.MyMode, and its dimension
			// objects are appended to the object list.
			foreach (int dOp in parameters.DxfList[0].DimensionOperations)
			{
				ClassCreateDimension ccd = new ClassCreateDimension(this, dimensionArrow, unitManager);
				SiGeoObjectList sGOL3 = ccd.ExecuteAuto((GraphControl.MyMode)dOp);
				ObjectList.AddRange(sGOL3);
			}
		}
		/// <summary>
		/// Extract the points minimum width to the axis for every polar angle distance.
		/// </summary>
		private void ExtractMinPoints()
		{
			// Filter parameters control the wedge width and the scanner position here, while
			// dilution uses the scanner offsets from the common parameters.
			double dw = parameters.FilterList[0].AngleRange;
			double ScannerDq = parameters.FilterList[0].ScannerDq;
			double ScannerDh = parameters.FilterList[0].ScannerDh;
			//Original Points
			PointXYZCList org = orgFullPliste.Clone();
			//Transform points and return Matrix
			RenlaRex.Matrix matrix = TransformToScannerPosition(ref org, ScannerDq, ScannerDh);
			cutMinPliste = new PointXYZCList();
			PointXYZC pCenter = new PointXYZC(0, 0, 0, Color.Black);
			//Alle Punkte durchgehen
			foreach (PointXYZC p in org)
			//Winkel zur x-Achse, um 90grad gedreht; die Punkte werden nach Winkeln eingeteilt.
				p.Z = (float)SiAngle.AddAngle(pCenter.AngleXYTo(p), SiAngle.Rad90);
			// Z holds each point's angle plus 90 degrees, so sorting by Z groups the points into
			// angular wedges.
			org.SortZ();
			//Alle Punkte durchgehen
			int i = 0;
			int maxi = org.Count;
			//Aufteilung in wedges
			int wteile = (int)(SiAngle.Rad360 / dw + 1);
			double dWedge = SiAngle.Rad360 / wteile;

			//Nach dem Winkel sortiert
			for (int w = 0; w < wteile; w++)
			{
				double angle = (w + 1) * dWedge;
				PointXYZCList same = new PointXYZCList();
				//Über die Winkel durchschaufeln
				while (i < maxi && org[i].Z < angle)
				{
					//Skip colors that are deactivated
					if (org[i].C != parameters.Common.ColorDeactivated)
					{
						//Distance to Rotation center
						PointXYZC pnt = new PointXYZC(org[i]);
						// Deactivated points are never placed in a wedge, so they cannot form the
						// boundary. Z becomes the distance to the scanner for sorting.
						pnt.Z = (float)pCenter.DistanceXYTo(pnt);
						//Liste planen nach Abstand sortieren
						same.Add(pnt);
					}
					i++;
				}
				if (same.Count > 0)
				{
					// Only the nearest point of each non-empty wedge is kept; empty wedges add
					// nothing.
					same.SortZ();
					//Take the first point
					cutMinPliste.Add(same[0]);
				}
			}
			//Repair 
			foreach (PointXYZC p in cutMinPliste)
				p.Z = 0;
			// Z is cleared before CalcMinMax so the extent reflects plain XY points.
			cutMinPliste.CalcMinMax();
			//Make very short polylines and kick out too short parts
			//take double of normal distance for deviation
			PointXYZC startP = new PointXYZC();
			// Removes single spikes: when the points before and after a point are nearly the same
			// distance from the origin and the middle point differs a lot, the middle point goes.
			for (int i1 = 0; i1 < cutMinPliste.Count - 3; i1++)
			{
				PointXYZC p0 = cutMinPliste[i1];
				PointXYZC p1 = cutMinPliste[i1 + 1];
				PointXYZC p2 = cutMinPliste[i1 + 2];
				double d0 = startP.DistanceXYTo(p0);
				//nahe 0
				double d1 = startP.DistanceXYTo(p1);
				//größer weg von 0
				double d2 = startP.DistanceXYTo(p2);
				//wieder nahe 0
				double dw1 = d0 * dw;
				// Example with AngleRange 0.01 and d0 = 3: dw1 = 0.03, so d2 = 3.02 and d1 = 3.5
				// pass both tests and p1 is removed. Stepping i1 back then checks the new triple
				// at the same start.
				if (Math.Abs(d2 - d0) < dw1 && Math.Abs(d1 - d0) > 10d * dw1)
				{
					//Zwei Punkte sind nahezu bei Null, der dritte ist weit weg
					//Entferne den dritten gebogenen Punkt
					//also einen Punkt wieder löschen
					cutMinPliste.RemoveAt(i1 + 1);
					//wir müssen den letzten Wert nochmal überprüfen
					//(vorher i = i + 1, also i1--)
					i1--;
				}
			}
			//Back transform: now the polyline is again at the given scanner position
			RenlaRex.Matrix matrix1 = matrix.Invert();
			//Transform matrix to result points
			foreach (PointXYZC p in cutMinPliste)
			{
				// The inverted matrix moves the boundary points back into section coordinates, the
				// same frame as orgFullPliste.
				PointXYZC n = PointTransform(p, matrix1);
				p.X = n.X;
				p.Y = n.Y;
			}
		}

		/// <summary>
		/// Verschiebe Punkte nach Matrix.
		/// Punkte müssen um die halbe Spurweite nach links verschoben werden.
		/// Punkte müssen um die halbe Neigung verschoben werden (neigt sich dann um den Betrag der halben Neigung auf die Gleisachse).
		/// Punkte müssen um die halbe Fg verschoben werden.
		/// </summary>
		/// <returns>Depends on current coordSystem</returns>
		private RenlaRex.Matrix TransformToScannerPosition(ref PointXYZCList list, double scannerDq, double scannerDh)
		{
			// Moves the main track's left rail onto the origin and tilts the points back by the
			// cant angle. The scanner offsets are applied after the rotation.
			double lr = -trackSet[0].LeftRail;
			double angle = -CantAngle(0);
			RenlaRex.Matrix matrix = new RenlaRex.Matrix(4, 4);
			//Überhöhungsrotation
			matrix[0, 0] = Math.Cos(angle);
			matrix[0, 1] = -Math.Sin(angle);
			matrix[1, 0] = Math.Sin(angle);
			matrix[1, 1] = Math.Cos(angle);
			matrix[2, 2] = 1;
			// The translation column holds the left-rail and scanner offsets; x' = cos·x − sin·y +
			// (lr − dq) and y' = sin·x + cos·y − dh.
			matrix[0, 3] = lr - scannerDq;
			matrix[1, 3] = -scannerDh;
			matrix[3, 3] = 1;
			foreach (PointXYZC p in list)
			{
				PointXYZC n = PointTransform(p, matrix);
				p.X = n.X;
				p.Y = n.Y;
			}
			return matrix;
		}
		/// <summary>
		/// 3D-Matrix Trafo
		/// </summary>
		private static PointXYZC PointTransform(PointXYZC p, RenlaRex.Matrix matrix)
		{
			// Applies the upper three rows of the 4×4 matrix to (x, y, z, 1), so the fourth column
			// works as a translation. The point colour is kept.
			float x0 = (float)(matrix[0, 0] * p.X + matrix[0, 1] * p.Y + matrix[0, 2] * p.Z + matrix[0, 3]);
			float y0 = (float)(matrix[1, 0] * p.X + matrix[1, 1] * p.Y + matrix[1, 2] * p.Z + matrix[1, 3]);
			float z0 = (float)(matrix[2, 0] * p.X + matrix[2, 1] * p.Y + matrix[2, 2] * p.Z + matrix[2, 3]);
			return new PointXYZC(x0, y0, z0, p.C);
		}
		/// <summary>
		/// Creates a Polyline from the calculated minimum-border points 
		/// or several polylines if points are nondiffenced)
		/// </summary>
		private SiGeoObjectList CreatePolylinesFirst()
		{
			double MaxDistFirst = parameters.FilterList[0].MaxDistFirst;
			//Resultat
			SiGeoObjectList list = new SiGeoObjectList();
			SiGeoPolyline p = new SiGeoPolyline();
			//Erster Punkt
			int i = 0;
			// Assumes at least one boundary point; RunBorderlines checks for two before calling.
			p.Add(new SiPoint(cutMinPliste[0].X, cutMinPliste[0].Y));
			i++;
			//Restliche Punkte
			for (; i < cutMinPliste.Count; i++)
			{
				// A gap wider than MaxDistFirst ends the current polyline. Example: gaps 0.05,
				// 0.05, 0.8 and 0.05 with a limit of 0.5 give polylines of three and two vertices.
				if (new PointXYZC(cutMinPliste[i]).DistanceXYTo(cutMinPliste[i - 1]) > MaxDistFirst)
				{
					if (p.NumVerts > 1)
						list.Add(p);
					p = new SiGeoPolyline();
				}
				p.Add(new SiPoint(cutMinPliste[i].X, cutMinPliste[i].Y));
			}
			if (p.NumVerts > 1)
				list.Add(p);
			return list;
		}
		/// <summary>
		/// Make one or even more polylines straight (nearly straight) in the given angle of this polylines
		/// </summary>
		private SiGeoObjectList CreatePolylinesStraight(SiGeoObjectList objList)
		{
			//Resultat
			SiGeoObjectList list = new SiGeoObjectList();
			//Make polylines straight or at least straighter: kick out verteces
			foreach (SiGeoObject go in objList)
			{
				if (go.GeoType == SiGeoObject.ObjType.Polyline)
					list.Add(StraightenPolyline((SiGeoPolyline)go, parameters.FilterList[0].MaxDistStraight));
			}
			//Join polylines
			if (list.Count > 1)
			{
				// The wedges run once around the circle, so the first and last pieces are
				// neighbours across the start angle. They are joined when the first start lies
				// within MaxDistFirst of the last end.
				SiGeoPolyline first = (SiGeoPolyline)list[0];
				SiGeoPolyline last = (SiGeoPolyline)list[list.Count - 1];
				if (!first.IsClosed && !last.IsClosed)
					if (first.PStart.DistanceTo(last.PEnd) < parameters.FilterList[0].MaxDistFirst)
					{
						//Join the first and last:
						list.RemoveAt(0);
						last.Append(first);
					}
			}
			return list;
		}
		/// <summary>
		/// Make one polyline straight.
		/// </summary>
		private static SiGeoPolyline StraightenPolyline(SiGeoPolyline poly, double maxabw)
		{
			SiGeoPolyline ls = new SiGeoPolyline();
			// The straightened line gets a Z 0.1 lower than its source polyline.
			ls.Z = poly.Z - 0.1;
			ls.Add(poly.Point(0));
			SiPoint p11 = new SiPoint();
			//Take one point after the other and check if we have curved points
			for (int i = 0; i < poly.NumVerts - 2; i++)
			{
				//Alle folgenden Punkte + Linie zwischen ganz vorne und irgendeinem
				for (int j = i + 2; j < poly.NumVerts; j++)
				{
					// Greedy reduction: the chord from anchor i to j grows until some vertex
					// between them lies at least maxabw from it.
					SiGeoLine line = new SiGeoLine(poly.Point(i), poly.Point(j));
					//Alle dazwischen
					bool found = false;
					for (int k = i + 1; k < j; k++)
					{
						//Wenn es einen Punkt gibt, der von der Strecke weiter als maxabw weg ist,
						//ist das ein Biegung.
						double d = line.NearestPoint(poly.Point(k), ref p11);
						// Example with maxabw 0.02: a vertex 0.01 from the chord is skipped, while
						// one 0.03 away keeps the previous end vertex j−1 as a corner.
						if (d < maxabw)
							continue;
						//Diesen Punkt grad noch übernehmen, dann die Strecke von danach an wieder
						//Polylinie weitermachen.
						ls.Add(poly.Point(j - 1));
						// Setting i to j−2 makes the outer loop's increment start the next search
						// at the corner j−1 just added.
						i = j - 2;
						found = true;
						break;
					}
					if (found) break;
				}
			}
			// The last vertex is always kept, so the result has at least the two end points of the
			// source.
			ls.Add(poly.Point(poly.NumVerts - 1));
			return ls;
		}

		/// <summary>
		/// Check about collisions of gabarit oject and object 'others'.
		/// </summary>
		public void CheckAboutCollisions()
		{
			//Objekte löschen die im Kollisionslayer: Sind bei Neuberechnung überflüssig
			ObjectList.RemoveObjectsOfLayer(parameters.Common.LayerCollision.Name);
			//Gabarit um die aktuelle x-Achse
        	SiGeoObjectList cla = objectList.SelectObjectsOfLayer(parameters.Common.LayerClearance.Name);
			// Nothing is checked without a clearance profile or a straight boundary; old collision
			// marks are removed before these checks either way.
			if (cla.Count == 0)
				return;
			//andere Polylinie
			SiGeoObjectList others = objectList.SelectObjectsOfLayer(parameters.Common.LayerPolylineStraight.Name);
			if (others.Count == 0)
				return;
			string layer = parameters.Common.LayerCollision.Name;
			Color col = parameters.Common.LayerCollision.Color;
			DashStyle ds = parameters.Common.LayerCollision.LineType;
			//Einige geschlossene Polylinien?
			//Nur Gabarit wird anders angesehen.
			if (cla[0].GeoType != SiGeoObject.ObjType.Polyline)
				return;
			// Only the first clearance object's type gates the check; from there on only its
			// polylines are tested.
			IEnumerable<SiGeoPolyline> polys = cla.OfType<SiGeoPolyline>();
			//Alle 'others' prüfen
			foreach (SiGeoPolyline poly in polys)
			{
				//Die eine Polylinie (Profil) in Teile zerlegen und folgendes pro Teil machen:
				//	1. Mitte bestimmen
				//	2. Punkt Mitte im Gabarit --> Kollision
				foreach (SiGeoObject go in others)
				{
					if (go.GeoType == SiGeoObject.ObjType.Polyline
						|| go.GeoType == SiGeoObject.ObjType.BezierLine
						|| go.GeoType == SiGeoObject.ObjType.Line
						|| go.GeoType == SiGeoObject.ObjType.Box)
					{
						// Polylines, Bezier lines, lines and boxes are all turned into polylines
						// so the same intersection test fits every kind.
						SiGeoPolyline sGP = new SiGeoPolyline(go);
						CheckCollisions(poly, sGP, col, layer, ds);
					}
				}
			}
		}
		/// <summary>
		/// Find Part of polyS (inside polyC) and create a new polyline in the given color.
		/// </summary>
		private void CheckCollisions(SiGeoPolyline polyC, SiGeoPolyline polyS, Color col, string layer, DashStyle dashstyle)
		{
			//Schnittpunkte
			SiPointList p = new SiPointList();
			// The intersections plus both end points of polyS split it into stretches that are
			// each entirely inside or entirely outside the profile.
			polyC.IntersectWithPolyline(polyS, ref p);
			p.Insert(0, new SiPoint(polyS.PStart));
			p.Add(new SiPoint(polyS.PEnd));
			p.Purge(SiBase.MPrec);

			// The points become distances along polyS, sorted, and values within MPrec of each
			// other count once. Example: length 10 with crossings at 3 and 6 gives stretches 0–3,
			// 3–6 and 6–10.
			List<double> dvL = p.Select(polyS.DistanceAtPoint).ToList();
			dvL.Sort();
			//Unterste Punkt bleibt drin, alle anderen nach unten wegsortieren
			for (int i = dvL.Count - 1; i > 0; i--)
				if (dvL[i] - dvL[i - 1] <= SiBase.MPrec)
					dvL.RemoveAt(i);
			//Alle Paare prüfen
			for (int i = 0; i < dvL.Count - 1; i++)
			{
				double w0 = dvL[i];
				double w1 = dvL[i + 1];
				//Mittelpunkt
				double wM = (w0 + w1) / 2;
				// Testing the midpoint of each stretch decides whether the whole stretch lies
				// inside the clearance; in the example, the midpoint 4.5 stands for the stretch
				// 3–6.
				SiPoint pM = polyS.PointAtDistance(wM);
				//Liegt dieser Punkt im Gabarit?
				if (polyC.PointInside(pM, SiBase.MPrec) > 0)
				{
					//Teil ist eine Kollision
					SiGeoPolyline polyT = polyS.ExtractPortion(w0, w1);
					// Stretches shorter than two vertices are skipped.
					if (polyT.NumVerts < 2)
						continue;
					polyT.PixelWidth = parameters.DxfList[0].PixelWidthCollision;
					// The pen width is derived from the pixel width at a ratio of 1 to 100.
					polyT.PenWidth = polyT.PixelWidth/100.0;
					polyT.Color = col;
					polyT.Layer = layer;
					polyT.DashStyle = dashstyle;
					ObjectList.Add(polyT);
				}
			}
		}
		/// <summary>
		/// Projects may have created layers in separate mapping, the central mapping will be overwritten with the
		/// current parameter values. To restore the isOn and isLocked states, we copy this over the right names.
		/// Note that we might resurrect some obsolete layers, but who's gonna check.
		/// </summary>
		public void UpdateLayerTable()
		{
			// store the existing layer list
			SiLayerList newList = layerList.Clone();

			// get current layer name
			string currentLayerName = newList.CurrentLayer.Name;
			// get standard layer list
			SiLayerList stdList = parameters.Common.SiLayerList();     
		
			// clone std list
			layerList = stdList.Clone();
			// copy colors from new list
			foreach (SiLayer l in layerList)
			{
				// Layers are matched by name; visibility, lock state and colour survive the
				// rebuild, while layers missing from the standard list are dropped.
				SiLayer ol = newList.GetByName(l.Name);
				if (ol != null)
				{
					l.IsOn = ol.IsOn;
					l.IsLocked = ol.IsLocked;
					l.AcadColor = ol.AcadColor;
				}
			}
			// The previous current layer stays current if its name still exists; otherwise the
			// first layer takes over.
			layerList.CurrentLayer = layerList.GetByName(currentLayerName) ?? layerList[0];

			// refresh drawing colors
			foreach (SiGeoObject o in objectList)
			{
				// Objects on layers that no longer exist keep their old colour and line style.
				SiLayer l = LayerList.GetByName(o.Layer);
				if (l != null)
				{
					o.Color = l.Color;
					o.DashStyle = l.LineType;
				}
			}			
		}
		/// <summary>
		/// Is a layer like this layer in use by an ObjectList Element.
		/// </summary>
		public bool LayerInUse(string lname)
		{
			// Layer names are compared case-insensitively, so "Points" and "POINTS" match.
			foreach (SiGeoObject obj in objectList)
				if (String.Equals(lname, obj.Layer, StringComparison.InvariantCultureIgnoreCase))
					return true;
			return false;
		}

		/// <summary>
		/// Fill objList with Vertex Objects.
		/// Remove Vertex Objects before.
		/// </summary>
		public SiGeoObjectList UpdateVertexObjects(SiGeoObjectList db)
		{
			//Alle Objekte die Layer Polylinien-Eck haben entfernen
			SiGeoObjectList sgol0 = db.SelectObjectsOfLayer(parameters.Common.LayerPolylineStraightVerteces.Name);
			// The list db is updated in place and returned. It is filled from this section's
			// ObjectList, which need not be the same list.
			db.RemoveObjectList(sgol0);
			//geradliegende Objekte durchgehen und die Ecken aufzeichnen
			foreach (SiGeoObject go in ObjectList)
			{
				// Only straight boundary polylines get vertex markers, and only if they have at
				// least one vertex.
				if (go.Layer != parameters.Common.LayerPolylineStraight.Name)
					continue;
				SiGeoVertexList vl = new SiGeoVertexList(go);
				if (vl.VertexList.Count > 0)
				{
					vl.Layer = parameters.Common.LayerPolylineStraightVerteces.Name;
					vl.Color = parameters.Common.LayerPolylineStraightVerteces.Color; 
					vl.DashStyle = parameters.Common.LayerPolylineStraightVerteces.LineType;
					db.Add(vl);
				}
			}
			return db;
		}

		/// <summary>
		/// Replace colors in possibly everything containing PointXYZC.
		/// </summary>
		private static PointXYZCList UpdatePointXYZListColor(PointXYZCList list, Color ocol, Color ncol)
		{
			// Recolours in place and returns the same list, so callers may either use the return
			// value or ignore it.
			if (ocol == ncol)
				return list;
			foreach (PointXYZC p in list)
				if (p.C == ocol)
					p.C = ncol;
			return list;
		}

		/// <summary>
		/// Neue Daten übernehmen.
		/// </summary>
		public void UpdateParametersCommon(AnalysisParameterCommon parsC)
		{
			// prepare update: keep old parameters
			AnalysisParameterCommon oldPars = parameters.Common.Clone();
				
			// A change of coordinate system re-tilts all data, except for WinLUE and Elronor,
			// whose coordinate system is handled separately.
			if (oldPars.CoordSystem != parsC.CoordSystem
				&& this.EvaluationType != AnalysisDataPanel.EvaluationType.WinLUE
				&& this.EvaluationType != AnalysisDataPanel.EvaluationType.Banedanmark)
			{
				// Hier sind die alten Winkel der Überhöhung eingegangen:
				// überall hier muss also der neue Winkel eingerechnet werden
				double ang = oldPars.CoordSystem == 1 ? 1 : -1;
				// The sign follows the old system: leaving system 1 turns by +cant to match the
				// read-time rotation of system 0, and leaving system 0 turns back by −cant.
				double ca = CantAngle(0) * ang;
				RotateAboutAxis(ca);
			}
			// eventuell Punktfarben ändern
			orgFullPliste = UpdatePointXYZListColor(orgFullPliste, oldPars.ColorDeactivated, parsC.ColorDeactivated);
			// Deactivated points are recoloured before the normal point colour changes.
			orgFullPliste = UpdatePointXYZListColor(orgFullPliste, oldPars.LayerPoints.Color, parsC.LayerPoints.Color);
			cutMinPliste = UpdatePointXYZListColor(cutMinPliste, oldPars.LayerPoints.Color, parsC.LayerPoints.Color);
			// new parameters 
			parameters.Common = parsC.Clone();
			// WinLUE sollte immer Bahningenieur-Sicht sein...
			if (this.evaluationType == AnalysisDataPanel.EvaluationType.WinLUE)
				parameters.Common.CoordSystem = 1;
			// Runs after the new common parameters are stored, so the standard layer list reflects
			// them.
			UpdateLayerTable();
			// make sure we don't mess up the old lichtraum profile path
			if (parameters.Common.RailFigure == null)
				parameters.Common.RailFigure = "";
		}
		/// <summary>
		/// Pass FilterPars into Analysis.
		/// </summary>
		public void UpdateParametersFiltered(AnalysisParameterFilter pars)
		{
			// Stores a copy; the next RunBorderlines uses it.
			parameters.FilterList[0] = pars.Clone();
		}
		/// <summary>
		/// Pass DxfPars into Analysis.
		/// </summary>
		public void UpdateParametersDxf(AnalysisParameterDxf pars, SiBlock dimensionsArrow)
		{
			AnalysisParameterDxf dxfPars = pars.Clone();
			parameters.DxfList[0] = dxfPars;
			// Built before the static profile is read; a null result means there is no track model
			// or the profile could not be created.
			SiGeoObjectList dynamicClearanceProfile = this.GetDynamicClearanceProfile(dxfPars);
			//Lichtraumprofil dieses Sections einladen
			SiGeoObjectList clearance = Core.ClearanceDxfReader.ReadObjListClearance(dxfPars.ClearanceProfile);
			// rotate if we are after overhead lines coords
			if (parameters.Common.CoordSystem == 0)
			{
				// In coordinate system 0 both profiles are tilted by the same cant angle as the
				// points, so the collision tests compare like with like.
				double angle = CantAngle(0);

				var rotationPoint = new SiPoint(0,0);
				clearance.Rotate(rotationPoint,  angle);
				if (dynamicClearanceProfile != null)
				{
					dynamicClearanceProfile.Rotate(rotationPoint, angle);
				}
			}
			SetClearanceProfile(clearance, dynamicClearanceProfile);
			// Collisions and dimensions run after the profiles are set, because both read objects
			// the previous steps placed in the list.
			CheckAboutCollisions();
			RunAutoDimensions(dimensionsArrow);
		}

		private SiGeoObjectList GetDynamicClearanceProfile(AnalysisParameterDxf par)
		{

			// Section files read from text have no track model, so they never get a dynamic
			// profile.
			if (this.MainTrack == null || this.MainTrackInfo == null)
				return null;

			IDynamicClearanceProfile profile = null;
			try
			{
				profile = par.GetDynamicProfile(this.MainTrack, this.MainTrackInfo);
			}
			catch (Exception e)
			{
				// A failure is shown to the user and then treated like a missing profile, so the
				// static profile is used alone.
				MessageBox.Show(e.Message, e.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if (profile == null)
				return null;

			double localStation = this.MainTrackInfo.LocalStation;
			// Segments are taken at the main track's local station and grouped into closed shapes,
			// each becoming one closed polyline.
			List<ISegment2D> isegments = profile.GetDynamicSegments(localStation).ToList();
			SiGeoObjectList returnValue = new SiGeoObjectList();

			foreach (ISegment2D[] shape in isegments.EnumerateClosedShapes())
			{
				// Each segment adds its start point with the segment's bulge, so arcs carry over
				// into the polyline.
				SiGeoPolyline p = new SiGeoPolyline() { IsClosed = true };

				foreach (var segment in shape)
					p.Add(segment.StartPoint.X, segment.StartPoint.Y, segment.Bulge);

				returnValue.Add(p);
			}
			return returnValue;
		}

		/// <summary>
		/// Pass WinLuePars into Analysis.
		/// </summary>
		public void UpdateParametersWinLue(AnalysisParameterWinlue par)
		{
			parameters.WinlueList[0] = par.Clone();

			// neu: Hole Lichtraumprofil aus ClearRoute.
			//read and pack it fully
			if (par.FileClearance != null && File.Exists(par.FileClearance))
			{
				// Only a file that exists replaces the profile. It always goes on the main
				// clearance layer without tilting, and collisions are rechecked.
				SiGeoObjectList sgol = Core.ClearanceDxfReader.ReadObjListClearance(par.FileClearance);
				SetClearanceProfile(sgol, null);
				CheckAboutCollisions();
			}
		}
		/// <summary>
		/// Pass LaR-Pars into Analysis.
		/// </summary>
		public void UpdateParametersBanedanmark(Forms.Analysis.Banedanmark.AnalysisParameterBanedanmark par)
		{
			parameters.ElronorList[0] = par.Clone();
		}
		/// <summary>
		/// Create a simple track base, which is drawn as a red line.
		/// If we have a track bed polyline this function is in fact deprecated because we draw the
		/// right polyline.
		/// </summary>
		private SiGeoObjectList CreateTrackBase()
		{
			SiGeoObjectList list = new SiGeoObjectList();
			// A circle of radius 0.05 with a cross of half-length 0.1 marks the origin.
			SiGeoCircle circ = new SiGeoCircle(new SiPoint(0, 0), 0.05);
			list.Add(circ);
			SiGeoLine lh = new SiGeoLine(new SiPoint(-0.1, 0), new SiPoint(0.1, 0));
			list.Add(lh);
			SiGeoLine lv = new SiGeoLine(new SiPoint(0, -0.1), new SiPoint(0, 0.1));
			list.Add(lv);
			return list;
		}

		public int IndexOfLastTrackInfo()
		{
			// Counts consecutive track sets that have both a track and track info from index 0 on.
			// Example: entries 0 and 1 set and 2 empty give 1; −1 means even the main track is
			// missing.
			int result = -1;
			for (int i = 0; i < 4; i++)
			{
				if (TrackSet[i].Track == null || TrackSet[i].TrackInfo == null)
				{
					break;
				}
				result = i;
			}
			return result;
		}

		/// <summary>
		/// Section information for different track axis
		/// </summary>
		[Serializable]
		public class SectionTrackSet
		{
			/// <summary>
			/// Every measure starts as NaN and CenterLine has NaN X and Y, so values the file does
			/// not provide stay NaN.
			/// </summary>
			public SectionTrackSet()
			{
			}
			/// <summary>
			/// Create a clone of this trackset.
			/// </summary>
			public SectionTrackSet Clone()
			{
				// CenterLine is copied, while Track and TrackInfo stay shared references.
				SectionTrackSet tS = new SectionTrackSet();
				tS.CenterLine = this.CenterLine.Clone();
				tS.AzimuthAngle = this.AzimuthAngle;
				tS.VerticalAngle = this.VerticalAngle;
				tS.LeftRail = this.LeftRail;
				tS.RightRail = this.RightRail;
				tS.Cant = this.Cant;
				tS.Radius = this.Radius;
				tS.RmJ = this.RmJ;
				tS.RpJ = this.RpJ;
				tS.CmJ = this.CmJ;
				tS.CpJ = this.CpJ;
				tS.VRA = this.VRA;
				tS.Track = this.Track;
				tS.TrackInfo = this.TrackInfo;
				return tS;
			}

			/// <summary>
			/// Do a deepcopy of tS.
			/// </summary>
			public SectionTrackSet Set(SectionTrackSet tS)
			{
				// Sinpac coord system
				this.CenterLine = tS.CenterLine.Clone();
				this.AzimuthAngle = tS.AzimuthAngle;
				this.VerticalAngle = tS.VerticalAngle;
				// Absolute measures, not dependent on coord system
				this.LeftRail = tS.LeftRail;
				this.RightRail = tS.RightRail;
				this.Cant = tS.Cant;
				this.Radius = tS.Radius;
				this.RmJ = tS.RmJ;
				this.RpJ = tS.RpJ;
				this.CmJ = tS.CmJ;
				this.CpJ = tS.CpJ;
				this.VRA = tS.VRA;
				        
				this.Track = tS.Track;
				this.TrackInfo = tS.TrackInfo;
				return this;
			}
			/// <summary>
			/// Find trackdata from arr and store into trackset class.
			/// </summary>
			/// <param name="ix">Funktion wird für trackSet[ix] aufgerufen: Beziehe damit Unter-Axen ein (mehrere Schienenprofile)</param>
			/// <param name="arr">vom Lasertracker kommend (Formatierung muß vorhanden sein.)</param>
			public void ReadClr(int ix, string[] arr)
			{
				//ix == 0 wird abgefangen, das erste Element dann mit "" bezeichnet, "1", "2", "3" werden für die anderen verwendet
				string ms = "";
				// Index 0 reads plain keys such as cant, and index 2 reads suffixed ones such as
				// cant2.
				if (ix > 0)
					ms = ix.ToString();
				//Überspringe den **********HEADER**********-Bereich
				int iLine = 0;
				for (; iLine < arr.Length; iLine++)
					if (arr[iLine] == "[HEADER]" || arr[iLine] == "[SCAN]") break;
				//Suche jetzt die Schlüsselwörter im **********HEADER**********-Bereich
				while (iLine < arr.Length)
				{
					if (arr[iLine] == "[SCAN]") break;
					string[] sarr = arr[iLine].Split(new char[] { '=' });
					if (sarr.Length < 2)
					{
						iLine++;
						continue;
					}
					//Schlüsselwörter
					if (sarr[0].Trim().ToLower() == "centerline" + ms)
					{
						// A centre line needs at least three ';'-separated values; shorter entries
						// are ignored.
						string[] sarr1 = sarr[1].Trim().Split(new char[] { ';' });
						if (sarr1.Length >= 3)
						{
							this.CenterLine.X = SiBase.StringToDouble(sarr1[0]);
							this.CenterLine.Y = SiBase.StringToDouble(sarr1[1]);
							this.CenterLine.Z = SiBase.StringToDouble(sarr1[2]);
						}
					}
					// Each key is matched exactly, so radius, radius-j and radius+j never
					// overwrite one another.
					if (sarr[0].Trim().ToLower() == "azimuthangle" + ms)
						this.AzimuthAngle = SiBase.StringToDouble(sarr[1].Trim());
					if (sarr[0].Trim().ToLower() == "verticalangle" + ms)
						this.VerticalAngle = SiBase.StringToDouble(sarr[1].Trim());
					if (sarr[0].Trim().ToLower() == "leftrail" + ms)
						this.LeftRail = SiBase.StringToDouble(sarr[1].Trim());
					if (sarr[0].Trim().ToLower() == "rightrail" + ms)
						this.RightRail = SiBase.StringToDouble(sarr[1].Trim());
					if (sarr[0].Trim().ToLower() == "cant" + ms)
						this.Cant = SiBase.StringToDouble(sarr[1].Trim());
					if (sarr[0].Trim().ToLower() == "radius" + ms)
						this.Radius = SiBase.StringToDouble(sarr[1].Trim());
					if (sarr[0].Trim().ToLower() == "radius-j" + ms)
						this.RmJ = SiBase.StringToDouble(sarr[1].Trim());
					if (sarr[0].Trim().ToLower() == "radius+j" + ms)
						this.RpJ = SiBase.StringToDouble(sarr[1].Trim());
					if (sarr[0].Trim().ToLower() == "cant-j" + ms)
						this.CmJ = SiBase.StringToDouble(sarr[1].Trim());
					if (sarr[0].Trim().ToLower() == "cant+j" + ms)
						this.CpJ = SiBase.StringToDouble(sarr[1].Trim());
					if (sarr[0].Trim().ToLower() == "vra" + ms)
						this.VRA = SiBase.StringToDouble(sarr[1].Trim());
					iLine++;
				}
			}

			/// <summary>
			/// Read a section
			/// </summary>
			public void LoadFromSection(int ix, ScanSection section)
			{
				if (ix == 0)
				{
					this.Track = section.Track;
					this.TrackInfo = section.TrackInfo;
				}
				else if (ix - 1 < section.SideTracks.Length)
				{
					// we have to search for the associated track info on an outer track.
					// Idea is to intersect the plane through the track center of the main track
					// with the respective outer track
					Plane3D gaugeLine = new Plane3D(section.TrackInfo.TrackCenter, section.TrackInfo.DirectionForward);
					BSplineTrack otherTrack = section.SideTracks[ix - 1];
					// The success result is not used; the out value becomes TrackInfo either way.
					otherTrack.TryIntersect(gaugeLine, RailReferencePoint.RailCenterLine, out ITrackInfo otherTrackInfo);
					this.Track = otherTrack;
					this.TrackInfo = otherTrackInfo;
				}

				// Without track info, such as a side track not present in the section, the
				// remaining fields keep their previous values.
				if (this.TrackInfo == null)
					return;

				// CenterLine
				var a = TrackInfo.GetTrackAxis3D();
				this.CenterLine.X = a.X; this.CenterLine.Y = a.Y; this.CenterLine.Z = a.Z;

				// Angles [gon]
				this.AzimuthAngle = TrackInfo.BearingAngle * 200 / Math.PI;
				this.VerticalAngle = TrackInfo.GradientAngle * 200 / Math.PI;
				if (this.AzimuthAngle < 0) this.AzimuthAngle += 400;
				if (this.VerticalAngle < 0) this.VerticalAngle += 400;

				// Left rail distances are negative and right rail distances positive, measured
				// from the track axis to each rail's inner edge.
				this.LeftRail = -Point3D.Distance(TrackInfo.LeftRailAtInnerEdge, a);
				this.RightRail = Point3D.Distance(TrackInfo.RightRailAtInnerEdge, a);
				this.Cant = TrackInfo.GetSignedCant();
				double localStation = TrackInfo.LocalStation;
				// The radii and cant are sampled 10 m before and after the local station for the
				// −J and +J fields.
				this.Radius = ClearRouteHorRadius(localStation, Track);
				this.RmJ = ClearRouteHorRadius(localStation - 10, Track);
				this.RpJ = ClearRouteHorRadius(localStation + 10, Track);
				this.CmJ = ClearRouteCant(localStation - 10, Track);
				this.CpJ = ClearRouteCant(localStation + 10, Track);
				this.VRA = ClearRouteVerRadius(localStation, Track);
			}

			/// <summary>
			/// Horizontal radius directly calculated from the track at the given position.
			/// </summary>
			/// <param name="localChainage"></param>
			/// <param name="track"></param>
			/// <returns></returns>
			private static double ClearRouteHorRadius(double localChainage, BSplineTrack track)
			{
				if (track == null || Double.IsNaN(localChainage))
					return Double.NaN;

				double result;
				// Interpolated track metadata is preferred; otherwise the radius comes from the
				// versine over a 10 m chord.
				if (track.Metadata.TryInterpolateHorizontalRadius(localChainage, out result))
					return result;

				if (!track.TryEvaluateAtLocalStation(localChainage, out var trackInfo))
					return Double.NaN;

				var calculator = new TrackChordCalculator(track, 10, false);
				if (!calculator.TryGetVersines(trackInfo.TrackCenter, TrackChordPosition.Horizontal, out var versines))
					return Double.NaN;

				// The sign is flipped to match this program's convention; straight track and radii
				// of 50000 m or more become 0.
				result = -RadiusFromChordSagitta(versines.Horizontal, 10, 50000);
				return result;
			}
			
			/// <summary>
			/// Vertical radius directly calculated from the track at the given position.
			/// </summary>
			/// <param name="localChainage"></param>
			/// <param name="track"></param>
			/// <returns></returns>
			private static double ClearRouteVerRadius(double localChainage, BSplineTrack track)
			{
				if (track == null)
					return Double.NaN;

				double result;
				// Metadata radii are returned with their sign flipped, like the computed ones.
				if (track.Metadata.TryGetVerticalRadius(localChainage, out result))
					return -result;

				if (!track.TryEvaluateAtLocalStation(localChainage, out var trackInfo))
					return Double.NaN;

				var calculator = new TrackChordCalculator(track, 10, false);
				if (!calculator.TryGetVersines(trackInfo.TrackCenter, TrackChordPosition.Vertical, out var versines))
					return Double.NaN;
				result = -RadiusFromChordSagitta(versines.Vertical, 10, 50000);
				return result;
			}
			
			/// <summary>
			/// Cant directly calculated from the track at the given position.
			/// </summary>
			/// <param name="localChainage"></param>
			/// <param name="track"></param>
			/// <returns></returns>
			private static double ClearRouteCant(double localChainage, BSplineTrack track)
			{
				if (track == null)
					return Double.NaN;

				if (!track.TryEvaluateAtLocalStation(localChainage, out var trackInfo))
					return Double.NaN;

				// The cant sign is flipped as well, matching the flipped radii.
				return -trackInfo.GetSignedCant();
			}
			
			/// <summary>
			/// Get Radius from Chordlength and sagitta.
			/// </summary>
			/// <param name="h">Sagitta</param>
			/// <param name="s">Chordlength</param>
			/// <param name="maxRadius">Radii at or above this value are returned as 0</param>
			private static double RadiusFromChordSagitta(double h, double s, double maxRadius)
			{
				// From (s/2)² + (R − h)² = R² follows R = (4h² + s²) / (8h). For example, h =
				// 0.0125 and s = 10 give about 1000 m; the sign of h carries into R.
				if (Math.Abs(h) < 1e-10)
					return 0;

				// Using Pythagoras given half the chord length (s/2), sagitta depth (h) and radius (Rc):
				//    Rc^2 = (s/2)^2 + (Rc - h)^2
				// Solving for Rc gives:
				double radius = (4 * h * h + s * s) / (8 * h);
				//error for huge radii
				if (Math.Abs(radius) >= maxRadius)
					return 0;
				return radius;
			}



			/// <summary>
			/// Center Line of the middle rail (might be inner rail)
			/// </summary>
			public SiPoint3d CenterLine = new SiPoint3d(Double.NaN, Double.NaN, 0.0);

			/// <summary>
			/// Not serialized, so PostDeserializationFixes or LoadFromSection must set it before
			/// MainTrack can be used.
			/// </summary>
			[NonSerialized]
			public BSplineTrack Track;	// track model

			[NonSerialized]
			public ITrackInfo TrackInfo;	// track info

			/// <summary>
			/// Azimuth angle [gon]
			/// </summary>
			public double AzimuthAngle = Double.NaN;
			/// <summary>
			/// Vertical angle [gon]
			/// </summary>
			public double VerticalAngle = Double.NaN;
			/// <summary>
			/// Left rail side: distance to CenterLine
			/// </summary>
			public double LeftRail = Double.NaN;
			/// <summary>
			/// Right rail side: distance to CenterLine
			/// </summary>
			public double RightRail = Double.NaN;
			/// <summary>
			/// Cant: between right and left rail
			/// </summary>
			public double Cant = Double.NaN;
			/// <summary>
			/// Radius at this position [m]
			/// </summary>
			public double Radius = Double.NaN;
			/// <summary>
			/// Radius 10m before [m]
			/// </summary>
			public double RmJ = Double.NaN;
			/// <summary>
			/// Radius 10m after [m]
			/// </summary>
			public double RpJ = Double.NaN;
			/// <summary>
			/// Cant 10m before
			/// </summary>
			public double CmJ = Double.NaN;
			/// <summary>
			/// Cant 10m after
			/// </summary>
			public double CpJ = Double.NaN;
			/// <summary>
			/// Vertical radius [m]
			/// </summary>
			public double VRA = Double.NaN;
		}
	}
}
