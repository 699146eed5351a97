using System.Runtime.Serialization;

namespace Brimeto.Rw.GedoScan2.IO.Project.Measurement
{

    /// <summary>
    /// Source of a data for <see cref="MeasurementTrack"/> instance.
    /// </summary>
    [DataContract(Namespace = ProjectConstants.Namespace)]
    public enum MeasurementSource
    {
        #region Local types

        /// <summary>
        /// Unknown source (internal use only).
        /// </summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>
        /// Track was imported from SCN file.
        /// </summary>
        [EnumMember]
        ImportedFromScn = 1,

        /// <summary>
        /// Track was imported from LAS file.
        /// </summary>
        [EnumMember]
        ImportedFromLas = 2,

        /// <summary>
        /// Track was imported from TDX file (TDX files were created by export
        /// from GEDO App (iOS) or synchronization with scan data in project).
        /// </summary>
        [EnumMember]
        ImportedFromTdx = 3,

        /// <summary>
        /// Track synchronized with scan data, the single scan data file is associated
        /// with track. Scale, reference and cant are ignored during synchronization.
        /// </summary>
        [EnumMember]
        SynchronizedLocal = 4,

        /// <summary>
        /// Track synchronized with scan data, track is using absolute coordinate system.
        /// </summary>
        [EnumMember]
        SynchronizedAbsolute = 5,

        /// <summary>
        /// Track synchronized with design data only (design data are used as "scan data" replacement).
        /// </summary>
        [EnumMember]
        SynchronizedWithDesignData = 6,

        /// <summary>
        /// Track synchronized with IMU data without reference to single scan.
        /// </summary>
        [EnumMember]
        SynchronizedIMU = 7,

        /// <summary>
        /// Track with artificial coordinates created as a subset from real scan.
        /// </summary>
        [EnumMember]
        Pseudoabsolute = 8,

        /// <summary>
        /// Track imported from ASCII file.
        /// </summary>
        [EnumMember]
        ImportedFromAscii = 9,

        /// <summary>
        /// Track imported from E57 file.
        /// </summary>
        [EnumMember]
        ImportedFromE57 = 10,

        /// <summary>
        /// Scan data from an external source.
        /// </summary>
        [EnumMember]
        External = 11,

        /// <summary>
        /// Imported scan data.
        /// </summary>
        [EnumMember]
        Import = 12,

        /// <summary>
        /// 3D geodata measured with the trolley.
        /// </summary>
        [EnumMember]
        Trolley3DGeodata = 13,

        #endregion Local types

        // other spellings used by callers (not serialized under these names)
        Geo = ImportedFromScn,
        LaserScanner = ImportedFromLas,
        BrimetoDataExchange = ImportedFromTdx,
        Ascii = ImportedFromAscii,
        E57 = ImportedFromE57,
    }
}
