/*
 * Defines the records that describe a saved 3D analysis: the analysis node with its linked tracks,
 * scans, image collections and point clouds, plus per-cloud collision results. The data-contract
 * types fix the stored element names and order, so changing a Name value breaks reading existing
 * data. Collision results are stored separately, one System.Text.Json file per analysis and cloud.
 * Each file's path comes from the objects directory, the analysis name and the cloud id.
 */
using Brimeto.Rw.GedoScan2.IO.Project.ClearanceProfiles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Brimeto.Rw.GedoScan2.Core.CollisionTesting;

namespace Brimeto.Rw.GedoScan2.IO.Project.Analysis
{
    [DataContract(Namespace = "urn:Brimeto.Rw.GedoScan2", Name = "Analysis3DNode")]
    public class Analysis3DCloudEntry
    {
        public Analysis3DCloudEntry(string name, Analysis3DCloudSource source, Guid sdeId, Color color, string relatedTrackName, bool useDynamicColorization)
        {
            Name = name;
            Source = source;
            DatabaseId = sdeId;
            Color = color;
            RelatedTrackName = relatedTrackName;
            UseDynamicColorPalette = useDynamicColorization;
        }

        [DataMember(IsRequired = true, Order = 1, Name = "Name")]
        public string Name { get; private set; }

        [DataMember(IsRequired = true, Order = 2, Name = "Source")]
        public Analysis3DCloudSource Source { get; private set; }

        /// <summary>
        /// Stored under the element name CloudId, not under the property name.
        /// </summary>
        [DataMember(IsRequired = true, Order = 3, Name = "CloudId")]
        public Guid DatabaseId { get; private set; }

        [DataMember(IsRequired = true, Order = 4, Name = "Color")]
        public Color Color { get; private set; }

        /// <summary>
        /// Optional elements may be missing from stored data. A missing one leaves null, or false
        /// for the flag below.
        /// </summary>
        [DataMember(IsRequired = false, Order = 5, Name = "RelatedTrackName")]
        public string RelatedTrackName { get; private set; }

        [DataMember(IsRequired = false, Order = 6, Name = "UseDynamicColorPalette")]
        public bool UseDynamicColorPalette { get; private set; }
    }

    public class Analysis3DCollisionMetadataEntry
    {
        /// <summary>
        /// Returns true only if the file exists and holds at least one collision. A file with an
        /// empty or missing Collisions array still sets collisionMetadata but returns false. Empty
        /// directory or analysis names return false without touching the disk, while read and JSON
        /// errors propagate.
        /// </summary>
        public static bool TryLoad(string objectsDirectory, string analysisName, Guid cloudId, out Analysis3DCollisionMetadataEntry collisionMetadata)
        {
            collisionMetadata = null;
            if (string.IsNullOrEmpty(objectsDirectory) || string.IsNullOrEmpty(analysisName))
            {
                return false;
            }

            string fileName = GetFileNameFor(objectsDirectory, analysisName, cloudId);
            if (!File.Exists(fileName))
            {
                return false;
            }

            using (var stream = File.OpenRead(fileName))
            {
                // The type has no parameterless constructor, so System.Text.Json binds JSON
                // properties to the public constructor's parameters by name. Renaming either side
                // breaks loading.
                collisionMetadata = JsonSerializer.Deserialize<Analysis3DCollisionMetadataEntry>(stream);
                return collisionMetadata?.Collisions != null && collisionMetadata.Collisions.Length != 0;
            }
        }

        /// <summary>
        /// Skips silently when either name is empty. Otherwise it creates the analysis subfolder if
        /// needed and overwrites any earlier file for this cloud.
        /// </summary>
        public void Save(string objectsDirectory, string analysisName, Guid cloudId)
        {
            if (string.IsNullOrEmpty(objectsDirectory) || string.IsNullOrEmpty(analysisName))
            {
                return;
            }

            var file = new FileInfo(GetFileNameFor(objectsDirectory, analysisName, cloudId));
            if (file.Directory != null && !file.Directory.Exists)
            {
                Directory.CreateDirectory(file.Directory.FullName);
            }

            var jsonSerializerOptions = new JsonSerializerOptions() { WriteIndented = true };
            using (var stream = File.Create(file.FullName))
            {
                JsonSerializer.Serialize(stream, this, jsonSerializerOptions);
            }
        }

        /// <summary>
        /// Puts the file in a subfolder named after the analysis, e.g. objects/Run
        /// A/&lt;id&gt;.coll, where the id is in D format: 32 hex digits grouped 8-4-4-4-12 with
        /// hyphens.
        /// </summary>
        public static string GetFileNameFor(string objectsDirectory, string analysisName, Guid cloudId)
        {
            return Path.Combine(objectsDirectory, analysisName, $"{cloudId:D}.coll");
        }

        public Analysis3DCollisionMetadataEntry(DateTimeOffset timestamp, double internalStartStation, double internalEndStation, ClearanceProfileMetadata clearanceProfile, CollisionTestResultItem[] collisions)
        {
            Timestamp = timestamp;
            InternalStartStation = internalStartStation;
            InternalEndStation = internalEndStation;
            ClearanceProfile = clearanceProfile;
            Collisions = collisions;
        }

        /// <summary>
        /// Only Timestamp has a setter, but loading restores all five values through the
        /// constructor.
        /// </summary>
        public DateTimeOffset Timestamp { get; private set; }

        public double InternalStartStation { get; }

        public double InternalEndStation { get; }

        public ClearanceProfileMetadata ClearanceProfile { get; }

        public CollisionTestResultItem[] Collisions { get; }

        public override string ToString()
        {
            double startStation = InternalStartStation;
            double endStation = InternalEndStation;
            // For example, start 12.5 and end 48 with three collisions print as "from 12.500m to
            // 48.000m with <profile> => 3 collisions". Collisions must not be null here.
            return string.Format(NumberFormatInfo.InvariantInfo, "from {0:F3}m to {1:F3}m with {2} => {3} collisions",
                startStation, endStation, ClearanceProfile, Collisions.Length);
        }
    }

    [DataContract(Namespace = "urn:Brimeto.Rw.GedoScan2", Name = "Analysis3DLinkedTrack")]
    public class Analysis3DLinkedTrackEntry
    {
        public Analysis3DLinkedTrackEntry(string name, bool isPrimary)
        {
            Name = name;
            IsPrimary = isPrimary;
        }

        [DataMember(IsRequired = true, Order = 0, Name = "Name")]
        public string Name { get; private set; }

        [DataMember(IsRequired = false, Order = 1, Name = "IsPrimary")]
        public bool IsPrimary { get; private set; }
    }

    [DataContract(Namespace = "urn:Brimeto.Rw.GedoScan2", Name = "Analysis3DNode")]
    public class Analysis3DMetadataEntry
    {
        public Analysis3DMetadataEntry(string name, List<Analysis3DLinkedTrackEntry> linkedTracks, List<Guid> linkedScans, List<Analysis3DCloudEntry> clouds, List<string> linkedImageCollections)
        {
            Name = name;
            LinkedTracks = linkedTracks;
            LinkedScans = linkedScans;
            // A null cloud list becomes an empty one here. Data-contract deserialization skips
            // constructors and initializers, though, so Clouds and RegisteredPoints can still be
            // null after loading when their elements are absent.
            Clouds = clouds ?? new List<Analysis3DCloudEntry>();
            LinkedImageCollections = linkedImageCollections;
        }

        [DataMember(IsRequired = true, Order = 0, Name = "Name")]
        public string Name { get; private set; }

        [DataMember(IsRequired = true, Order = 1, Name = "LinkedTracks")]
        public List<Analysis3DLinkedTrackEntry> LinkedTracks { get; private set; }

        [DataMember(IsRequired = true, Order = 2, Name = "LinkedScans")]
        public List<Guid> LinkedScans { get; private set; }

        [DataMember(IsRequired = false, Order = 3, Name = "RegisteredPoints")]
        public List<object> RegisteredPoints { get; private set; } = new List<object>();

        [DataMember(IsRequired = false, Order = 4, Name = "Clouds")]
        public List<Analysis3DCloudEntry> Clouds { get; private set; }

        /// <summary>
        /// EmitDefaultValue = false leaves out the Images element when the list is null.
        /// </summary>
        [DataMember(IsRequired = false, Order = 5, Name = "Images", EmitDefaultValue = false)]
        public List<string> LinkedImageCollections { get; private set; }
    }

    [DataContract(Namespace = "urn:Brimeto.Rw.GedoScan2", Name = "Analysis3DLinkedTrack")]
    public class Analysis3DOverheadLineEntry
    {
        public Analysis3DOverheadLineEntry(string header, string trackHeader)
        {
            Header = header;
            TrackHeader = trackHeader;
        }

        [DataMember(IsRequired = true, Order = 0, Name = "Header")]
        public string Header { get; private set; }

        [DataMember(IsRequired = true, Order = 1, Name = "TrackHeader")]
        public string TrackHeader { get; private set; }
    }
}
