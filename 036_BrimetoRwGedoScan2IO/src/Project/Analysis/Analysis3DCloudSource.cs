using System.Runtime.Serialization;


namespace Brimeto.Rw.GedoScan2.IO.Project.Analysis
{
    /// <summary>
    /// Source of a 3D cloud data.
    /// </summary>
    [DataContract(Namespace = ProjectConstants.Namespace)]
    public enum Analysis3DCloudSource
    {
        #region Local types

        /// <summary>
        /// Unknown source.
        /// </summary>
        [EnumMember]
        Unknown = -1,

        /// <summary>
        /// 3D cloud data are a result from a collision test.
        /// </summary>
        [EnumMember]
        CollisionTest = 0,

        /// <summary>
        /// 3D cloud data are a cut-out from another 3D cloud data.
        /// </summary>
        [EnumMember]
        CutOut = 1,

        /// <summary>
        /// 3D cloud data are a result of replacing analysis objects after partial deletion.
        /// </summary>
        [EnumMember]
        ReplacementAfterPartialDeletion = 2,

        /// <summary>
        /// 3D cloud data are scan points.
        /// </summary>
        [EnumMember]
        CloudAsScanPoints = 3,

        /// <summary>
        /// 3D cloud data come from a terrestrial scanner.
        /// </summary>
        [EnumMember]
        TerrestrialScanner = 4,

        // From 20 to 29 - point classification results

        /// <summary>
        /// Result of point classification (Residue only).
        /// </summary>
        [EnumMember]
        ClassificationResidue = 20,

        /// <summary>
        /// Result of point classification (Ground only).
        /// </summary>
        [EnumMember]
        ClassificationGround = 21,

        /// <summary>
        /// Result of point classification (Building only).
        /// </summary>
        [EnumMember]
        ClassificationBuilding = 22,

        /// <summary>
        /// Result of point classification (Poles only).
        /// </summary>
        [EnumMember]
        ClassificationPoles = 23,

        /// <summary>
        /// Result of point classification (Vegetation only).
        /// </summary>
        [EnumMember]
        ClassificationVegetation = 24,

        /// <summary>
        /// Result of point classification (Wires only).
        /// </summary>
        [EnumMember]
        ClassificationWires = 25,

        /// <summary>
        /// Result of point classification (Signs only).
        /// </summary>
        [EnumMember]
        ClassificationSigns = 26,

        // From 30 to 39 - point classification results for rail tracks (can be combined
        // with builtin categories from 20 to 29)

        /// <summary>
        /// Result of point classification (Rails only).
        /// </summary>
        [EnumMember]
        ClassificationRails = 30,

        /// <summary>
        /// Result of point classification (Sleepers only).
        /// </summary>
        [EnumMember]
        ClassificationSleepers = 31,

        /// <summary>
        /// Result of point classification (Steel sleepers only).
        /// </summary>
        [EnumMember]
        ClassifiedSleeperSteel = 32,

        /// <summary>
        /// Result of point classification (Ballast only).
        /// </summary>
        [EnumMember]
        ClassifiedBallastCo = 33,

        /// <summary>
        /// Result of point classification (Ballast fouling only).
        /// </summary>
        [EnumMember]
        ClassifiedBallastFouling = 34,

        /// <summary>
        /// Result of point classification (Other trackbed only).
        /// </summary>
        [EnumMember]
        ClassifiedTrackbedOthers = 35,

        #endregion Local types

        // other spellings used by callers (not serialized under these names)
        Analysis = CollisionTest,
        UserExtracted = CutOut,
        Modeled = ReplacementAfterPartialDeletion,
        Scans = CloudAsScanPoints,
        FromScan = CloudAsScanPoints,
        ClassifiedBuilding = ClassificationBuilding,
        ClassifiedVegetation = ClassificationVegetation,
        ClassifiedWireConductor = ClassificationWires,
        ClassifiedSleeperConcrete = ClassificationSleepers,
    }
}
