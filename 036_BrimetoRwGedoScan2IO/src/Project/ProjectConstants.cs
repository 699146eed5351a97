namespace Brimeto.Rw.GedoScan2.IO.Project
{
    /// <summary>
    /// Category: 190 - Project IO (library)<br/>
    /// Constants, which are used across multiple projects.
    /// </summary>
    public static class ProjectConstants
    {
        #region Constants

        /// <summary>
        /// The file description, which is printed by the file explorer.
        /// </summary>
        public const string FileDescription = "GEDO Scan 2 Office Project";

        /// <summary>
        /// The filter string for file dialogs.
        /// </summary>
        public const string FileDialogFilter = FileDescription + "|*" + Extension;

        /// <summary>
        /// The extension for ZIP files containing complete Tachyscan projects.
        /// </summary>
        public const string Extension = ".gs2";

        /// <summary>
        /// The namespace for GEDO Scan 2, used by data services.
        /// (the GEDO Scan 1 namespace was "urn:Brimeto.Rw.TachyscanPDA").
        /// </summary>
        public const string Namespace = "urn:Brimeto.Rw.GedoScan2";

        #endregion Constants

        /// <summary>
        /// The constant names for all subdirectories of a project.
        /// </summary>
        public static class Directories
        {
            #region Constants

            /// <summary>
            /// The name of the directory containing the scan-data (.scn files).
            /// </summary>
            public const string ScanData = "1_ScanData";

            /// <summary>
            /// The name of the directory containing the preprocessed data
            /// (such as LAS files), exported from the scan data.
            /// </summary>
            public const string Preprocessed = "2_Preprocessed";

            /// <summary>
            /// The name of the directory containing all tracks (.tdx, .las)
            /// </summary>
            public const string Tracks = "3_Tracks";

            /// <summary>
            /// The name of the directory containing database files. Currently there is only
            /// the SDE database [<see cref="FileNames.SdeDatabase"/> = "sde.sdb"].
            /// </summary>
            public const string Database = "4_Database";

            /// <summary>
            /// The name of the directory containing imported images.
            /// </summary>
            public const string Images = "4_Images";

            /// <summary>
            /// The name of the directory containing clearance profiles.
            /// </summary>
            public const string Profiles = "5_Profiles";

            /// <summary>
            /// The name of the directory containing reference point measurements.
            /// </summary>
            public const string ReferencePoints = "6_ReferencePoints";

            /// <summary>
            /// The name of the directory containing calibration files.
            /// </summary>
            public const string Calibrations = "7_Calibrations";

            /// <summary>
            /// The name of the directory containing overhead line data.
            /// </summary>
            public const string OverheadLines = "7_OverheadLines";

            /// <summary>
            /// The name of the directory containing exported profiles (PDF, DXF).
            /// </summary>
            public const string Export = "8_Export";

            /// <summary>
            /// The name of the directory containing exported objects (.gsbin).
            /// </summary>
            public const string Objects = "9_Objects";

            /// <summary>
            /// The name of the directory containing templates.
            /// </summary>
            public const string Templates = "10_Templates";

            #endregion Constants
        }

        /// <summary>
        /// The file names for project-level files.
        /// </summary>
        public static class FileNames
        {
            /// <summary>
            /// The name of the SDE database.
            /// </summary>
            public const string SdeDatabase = "sde.sdb";

            /// <summary>
            /// The name of the SQL database.
            /// </summary>
            public const string SqlDatabase = "GedoScanOffice2.db";
        }
    }
}
