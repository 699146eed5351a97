/*
 * Describes one named drawing-export set: the static clearance profile file, the DXF template,
 * dimension options and an optional dynamic clearance profile. The static profile is read from its
 * DXF file each time Profile is accessed. GetDynamicProfile builds on that static profile and the
 * track. With four stored extension values it creates an offset-based profile; otherwise it picks
 * a loader by the extension of DynamicClearanceFilename, and several formats require a licence
 * check to pass. Custom-function formats go through a helper that turns two track-data mismatches
 * into an error dialog and a null result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using ValraVan.License;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.CustomFunction;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Csv;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.IO.ClearanceProfiles;
using Brimeto.Rw.IO.CsvFiles.ClearanceProfiles;
using Brimeto.Rw.IO.Scripting;

namespace ValraVan
{
	[Serializable]
	public class AnalysisParameterDxf
	{
		public string Name = "Standard";
		public string Description = "";
		public string ClearanceProfile = "";

		[SuppressMessage("ReSharper", "SA1401")] // file format compatibility
		public string DxfTemplate = "";

		public int CoordSystem = 0;

		/// <summary>
		/// The dynamic clearance fields are optional, so older binary streams still load; there
		/// they stay null, or 0 for DynamicClearanceType.
		/// </summary>
		[OptionalField(VersionAdded = 2)]
		public string DynamicClearanceFilename;

		[OptionalField(VersionAdded = 2)]
		public string DynamicClearanceName;

		/// <summary>
		/// GetDynamicProfile uses this only when it holds exactly four values; null or any other
		/// length makes it load DynamicClearanceFilename instead.
		/// </summary>
		[OptionalField(VersionAdded = 2)]
		public double[] DynamicClearanceExtension;

		/// <summary>
		/// Selects the reader for .csv files in GetDynamicProfile: 0 and 1 pick different loaders,
		/// and any other value yields no profile.
		/// </summary>
		[OptionalField(VersionAdded = 3)]
		public int DynamicClearanceType;

		#region Drawing Options

		public int ColorValueDimText = System.Drawing.Color.White.ToArgb();

		[System.Xml.Serialization.XmlIgnore]
		public System.Drawing.Color ColorDimText
		{
			get => System.Drawing.Color.FromArgb(ColorValueDimText);
			set => ColorValueDimText = value.ToArgb();
		}

		public List<int> DimensionOperations = new List<int>();

		#endregion

		#region Dimension Options

		public double ConstDistance = 0.4;

		/// <summary>
		/// Angles are kept in radians; this default of 5 degrees is about 0.0873 rad.
		/// </summary>
		public double ConstDistanceMinAngle = SiReferences.SiAngle.RadFromDeg(5);

		public double RadialCenterHeight = 2.5;

		public double RadialAngle = SiReferences.SiAngle.RadFromDeg(10);

        public int PixelWidthCollision = 3;

        public string DxfTemplateClient = "";

        /// <summary>
        /// These fields are left out of XML, so they are not saved there, though Clone copies them
        /// and IsEqual compares them.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore] public string DxfTemplateProject = "";
        [System.Xml.Serialization.XmlIgnore] public string DxfTemplateScanName = "";
        [System.Xml.Serialization.XmlIgnore] public string DxfTemplateMeasureDate = "";
        [System.Xml.Serialization.XmlIgnore] public string DxfTemplateDate = "";

        #endregion

        /// <summary>
        /// Reads the DXF file on every access and returns null when the file does not exist.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
		public ZalvaVia.SiGeoObjectList ProfileObjects
		{
			get
			{
				if (!System.IO.File.Exists(ClearanceProfile))
					return null;
				return Core.ClearanceDxfReader.ReadObjListClearance(ClearanceProfile);
			}
		}
		/// <summary>
		/// Converts the objects read by ProfileObjects into a clearance profile, reading the file
		/// again on each access; null when the file is missing.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore] public IClearanceProfile Profile
		{
			get
			{
				var list = ProfileObjects;
				return (list == null)
					? null
					: Core.ClearanceDxfReader.ToClearanceProfile(ClearanceProfile, list);
			}
		}

		public AnalysisParameterDxf()
		{
		}

		public AnalysisParameterDxf(string name) => Name = name;

		/// <summary>
		/// After binary loading, passes both non-empty paths through Ensure64BitPath; empty or null
		/// paths are left as they are.
		/// </summary>
		[OnDeserialized]
		[SuppressMessage("ReSharper", "UnusedMember.Local")]
		private void SetValuesOnDeserialized(StreamingContext context)
		{
			if (!string.IsNullOrEmpty(ClearanceProfile))
			{
				ClearanceProfile = Core.Fix64BitPaths.PathHelper.Ensure64BitPath(ClearanceProfile);
			}

			if (!string.IsNullOrEmpty(DxfTemplate))
			{
				DxfTemplate = Core.Fix64BitPaths.PathHelper.Ensure64BitPath(DxfTemplate);
			}
		}

		/// <summary>
		/// Copies every field. The extension array and the operation list get new storage, so
		/// changing the clone does not affect this instance. Both file paths pass through
		/// Ensure64BitPath, a null DxfTemplate becomes empty, and null template text fields become
		/// empty strings.
		/// </summary>
		public AnalysisParameterDxf Clone()
		{
			var apd = new AnalysisParameterDxf
			{
				Name = Name,
				Description = Description,
				ClearanceProfile = Core.Fix64BitPaths.PathHelper.Ensure64BitPath(ClearanceProfile),
				DxfTemplate = DxfTemplate != null ? Core.Fix64BitPaths.PathHelper.Ensure64BitPath(DxfTemplate) : "",
				DynamicClearanceFilename = DynamicClearanceFilename,
				DynamicClearanceName = DynamicClearanceName,
				DynamicClearanceType = DynamicClearanceType
			};
			if (DynamicClearanceExtension != null)
			{
				var length = DynamicClearanceExtension.Length;
				apd.DynamicClearanceExtension = new double[length];
				Array.Copy(DynamicClearanceExtension, apd.DynamicClearanceExtension, length);
			}
			apd.ColorValueDimText = ColorValueDimText;
			foreach (var dimOp in DimensionOperations)
				apd.DimensionOperations.Add(dimOp);
			apd.ConstDistance = ConstDistance;
			apd.ConstDistanceMinAngle = ConstDistanceMinAngle;
			apd.RadialCenterHeight = RadialCenterHeight;
			apd.RadialAngle = RadialAngle;
			apd.PixelWidthCollision = PixelWidthCollision;
			apd.DxfTemplateClient = DxfTemplateClient ?? "";
			apd.DxfTemplateProject = DxfTemplateProject ?? "";
			apd.DxfTemplateScanName = DxfTemplateScanName ?? "";
			apd.DxfTemplateMeasureDate = DxfTemplateMeasureDate ?? "";
			apd.DxfTemplateDate = DxfTemplateDate ?? "";
			apd.CoordSystem = CoordSystem;
			return apd;
		}

		/// <summary>
		/// Stops at the first difference. Names, descriptions and paths ignore case; template text
		/// fields, numbers, arrays and lists are compared exactly, with arrays and lists compared
		/// element by element in order.
		/// </summary>
		public bool IsEqual(AnalysisParameterDxf a)
		{
			if (!string.Equals(a.Name, Name, StringComparison.OrdinalIgnoreCase)) return false;
			if (!string.Equals(a.Description, Description, StringComparison.OrdinalIgnoreCase)) return false;
			if (!string.Equals(a.ClearanceProfile, ClearanceProfile, StringComparison.OrdinalIgnoreCase)) return false;
			if (!string.Equals(a.DxfTemplate, DxfTemplate, StringComparison.OrdinalIgnoreCase)) return false;

			if (!string.Equals(a.DynamicClearanceFilename, DynamicClearanceFilename, StringComparison.OrdinalIgnoreCase)
				|| !string.Equals(a.DynamicClearanceName, DynamicClearanceName, StringComparison.OrdinalIgnoreCase)
				|| a.DynamicClearanceType != DynamicClearanceType)
			{
				return false;
			}

			// Exactly one side null counts as different; both null counts as equal.
			if (a.DynamicClearanceExtension != null && DynamicClearanceExtension == null
				|| a.DynamicClearanceExtension == null && DynamicClearanceExtension != null)
			{
				return false;
			}

			if (a.DynamicClearanceExtension != null
				&& DynamicClearanceExtension != null)
			{
				var aext = a.DynamicClearanceExtension;
				var thisExt = DynamicClearanceExtension;
				if (aext.Length != thisExt.Length)
					return false;
				for (var i = 0; i < aext.Length; i++)
				{
					if (aext[i] != thisExt[i])
						return false;
				}
			}


			if (a.ColorValueDimText != ColorValueDimText) return false;
			if (a.DimensionOperations.Count != DimensionOperations.Count) return false;
			for (var n = 0; n < DimensionOperations.Count; n++)
				if (a.DimensionOperations[n] != DimensionOperations[n]) return false;
			if (!a.ConstDistance.Equals(ConstDistance)) return false;
			if (!a.ConstDistanceMinAngle.Equals(ConstDistanceMinAngle)) return false;
			if (!a.RadialCenterHeight.Equals(RadialCenterHeight)) return false;
			if (!a.RadialAngle.Equals(RadialAngle)) return false;
            if (a.PixelWidthCollision != PixelWidthCollision) return false;
            if (a.DxfTemplateClient != DxfTemplateClient) return false;
            if (a.DxfTemplateProject != DxfTemplateProject) return false;
            if (a.DxfTemplateScanName != DxfTemplateScanName) return false;
            if (a.DxfTemplateMeasureDate != DxfTemplateMeasureDate) return false;
            if (a.DxfTemplateDate != DxfTemplateDate) return false;
            if (a.CoordSystem != CoordSystem) return false;
            return true;
		}

		/// <summary>
		/// Returns null when track or track info is missing, when DynamicClearanceName is empty, or
		/// when the static profile cannot be read. Every branch builds on that static profile.
		/// </summary>
		public IDynamicClearanceProfile GetDynamicProfile(BSplineTrack track, ITrackInfo trackInfo)
		{
			if (track == null || trackInfo == null)
				return null;

			var filename = DynamicClearanceFilename;
			var name = DynamicClearanceName;
			var profile = Profile;
			if (string.IsNullOrEmpty(name) || profile == null)
				return null;

			var dynamicClearanceExtension = DynamicClearanceExtension;
			var station = trackInfo.LocalStation;
			// Without exactly four extension values, the profile comes from a file chosen by its
			// case-insensitive extension; a missing file gives null.
			if (dynamicClearanceExtension == null || dynamicClearanceExtension.Length != 4)
			{
				if (string.IsNullOrEmpty(filename))
					return null;
				var fi = new FileInfo(filename);
				if (!fi.Exists)
					return null;

				if (string.Equals(fi.Extension, ".wagcmp", StringComparison.OrdinalIgnoreCase))
				{
					// A .wagcmp file already holds a wagon composition and is used as read.
					var wagCmp = new Brimeto.Rw.IO.ClearanceProfiles.Dynamic.Composition.WagonCompositionSerializer().Read(fi.FullName);
					return SimpleDynamicClearanceProfile.Create(filename, wagCmp, profile, track, station);
				}
				else if (string.Equals(fi.Extension, ".wagon3d", StringComparison.OrdinalIgnoreCase))
				{
					// A .wagon3d file holds one wagon, which is wrapped into a one-wagon
					// composition named after DynamicClearanceName.
					var wagon = new Wagon(
						Core.Wagon3DParameterReader.Load(filename));
					var wagCmp = new WagonComposition(new[] { wagon }, name);
					return SimpleDynamicClearanceProfile.Create(filename, wagCmp, profile, track, station);
				}
				else if (string.Equals(fi.Extension, ".csv", StringComparison.OrdinalIgnoreCase))
				{
					// Type 0 uses the CSV reader directly.
					switch (DynamicClearanceType)
					{
						case 0:
							return CsvDynamicClearanceReader.Load(filename, profile, track);
						case 1:
							// Type 1 needs a passing licence check and a successful TryLoad;
							// otherwise null. Other types leave the switch and reach the final
							// return null.
							if (AppArmor.Check(211))
							{
								if (RadiusBasedDynamicClearanceProfile.TryLoad(filename, track, out var clearanceProfile))
									return clearanceProfile;
							}
							return null;
					}
				}
				else if (string.Equals(fi.Extension, ".norravia", StringComparison.OrdinalIgnoreCase) &&
						 AppArmor.Check(207))
				{
					var parameters = Core.NorraviaWagonParameterService.Load(filename);
					return NorraviaDynamicClearanceProfile2.CreateShort(track, station, parameters, profile);
				}
				else if ( string.Equals(fi.Extension, ".sbb", StringComparison.OrdinalIgnoreCase) && AppArmor.Check(208))
				{
					// .sbb, .cis and .nouvlr files all go through the custom-function loader, each
					// behind its own licence check.
					return GetCustomFunctionClearanceProfile(fi, filename, name, track);
				}
				else if (string.Equals(fi.Extension, ".cis", StringComparison.OrdinalIgnoreCase) && AppArmor.Check(209))
				{
					return GetCustomFunctionClearanceProfile(fi, filename, name, track);
				} else if (string.Equals(fi.Extension, ".nouvlr", StringComparison.OrdinalIgnoreCase) && AppArmor.Check(211)) {
					return GetCustomFunctionClearanceProfile(fi, filename, name, track);
				}
				// Reached when no extension matched, or when a matching extension failed its
				// licence check; in that case the chain moves on to tests that cannot match.
				return null;
			}
			// The four values go to DynamicClearanceOffset in stored order together with the
			// station; the filename may be empty in this path.
			var offset = new DynamicClearanceOffset(station,
				dynamicClearanceExtension[0], dynamicClearanceExtension[1],
				dynamicClearanceExtension[2], dynamicClearanceExtension[3]);
			return SimpleDynamicClearanceProfile.Create(filename, name, offset, profile, track);
		}

		/// <summary>
		/// Blocks the calling thread until the asynchronous load finishes; errors from the load
		/// itself are not caught. Any InvalidOperationException outside the two filtered cases
		/// propagates to the caller.
		/// </summary>
		private static IDynamicClearanceProfile GetCustomFunctionClearanceProfile(FileInfo fi,
			string filename, string name, BSplineTrack track)
		{
			var getPosition =
				CustomFunctionReader.LoadAsync(filename, CancellationToken.None)
					.ConfigureAwait(false)
					.GetAwaiter()
					.GetResult();
			// The catch filters are tested in order, so a .nouvlr error that fits both cases shows
			// the pantograph message. Each handled case shows an error dialog owned by the first
			// open form, and then the method returns null.
			try
			{

				return CustomFunctionClearanceProfile.Create(filename, name, getPosition, track, new Progress<int>(),
					CancellationToken.None);
			}
			catch (InvalidOperationException e) when (IsNouvlrPantographException(e, fi, track))
			{
				System.Windows.Forms.MessageBox.Show(System.Windows.Forms.Application.OpenForms[0],
					"The section(s) are not based on the pantograph-enabled alignment. Please re-create the sections using the pantograph alignment.",
					"Error", System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Error);
			}
			catch (InvalidOperationException e) when (IsDesignMetaDataException(e, fi, track)) {
				System.Windows.Forms.MessageBox.Show(System.Windows.Forms.Application.OpenForms[0],
					"The section(s) are not based on the design alignment. Please re-create the sections using design alignment.",
					"Error", System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Error);
			}

			return null;
		}

		/// <summary>
		/// True only for a file whose extension is .nouvlr in any case, whose track has no
		/// PantographHeightElement interval item, and whose error message mentions "pantograph" in
		/// any case.
		/// </summary>
		private static bool IsNouvlrPantographException(InvalidOperationException e, FileInfo fi, BSplineTrack track)
		{
			if (!fi.Extension.Equals(".nouvlr", StringComparison.OrdinalIgnoreCase))
				return false;
			var hasPantograph = (track.Metadata.IntervalItems
				.OfType<PantographHeightElement>()).Any();
			return e.Message.ToLowerInvariant().Contains("pantograph") && !hasPantograph;
		}

		/// <summary>
		/// True only for .cis or .nouvlr files, when the message contains lowercase "metadata" and
		/// the track reports no metadata.
		/// </summary>
		private static bool IsDesignMetaDataException(InvalidOperationException e, FileInfo fi, BSplineTrack track) {
			var extension = fi.Extension;
			if ((string.Equals(extension, ".cis", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".nouvlr", StringComparison.OrdinalIgnoreCase)) == false)
				return false;
			return e.Message.Contains("metadata") && track.Metadata.HasMetadata == false;
		}
	}
		
}
