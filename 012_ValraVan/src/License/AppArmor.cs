/*
 * Wraps one permission client that Initialize creates and stores in a static field, which Check,
 * IsDemo and ModuleInfos all read. Initialize picks the license folder and hands the build date,
 * that folder, a fixed working path and the module id list to LivePermissionClient. Check turns
 * the client's AccessMode into a bool, and on DeniedRevoked it also shows a message and asks the
 * application to exit. NameOf maps the same ids to display names for the error dialog and the
 * About box. Until Initialize runs, Check returns false and ModuleInfos is empty, so IsDemo
 * reports true.
 */
namespace ValraVan.License
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Brimeto.Rw.GedoScan2;
    using Brimeto.Rw.Permission;

    public static class AppArmor
    {
        /// <summary>
        /// Module ids used both in Modules and in NameOf, so a new id has to be added in both
        /// places.
        /// </summary>
        private const UInt32 ScanPointCloud = 202;
        private const UInt32 ScanWinLue = 203;
        private const UInt32 ScanClearroute = 204;
        private const UInt32 ScanBallast = 205;
        private const UInt32 ScanElronor = 206;
        private const UInt32 ScanNorravia = 207;
        private const UInt32 ScanZenmetor = 208;
        private const UInt32 ScanCis = 209;
        private const UInt32 GsaStandalone = 210;
        private const UInt32 ScanNouvlr = 211;
        private const UInt32 ScanImages = 213;

        /// <summary>
        /// Handed to the client in Initialize as the full set of ids it is asked about.
        /// </summary>
        private static readonly UInt32[] Modules = new[]
        {
            ScanPointCloud,
            ScanWinLue,
            ScanClearroute,
            ScanBallast,
            ScanElronor,
            ScanNorravia,
            ScanZenmetor,
            ScanCis,
            GsaStandalone,
            ScanNouvlr,
            ScanImages
        };

        /// <summary>
        /// Null until Initialize runs, and every reader checks for that. A second Initialize call
        /// replaces it.
        /// </summary>
        private static IPermissionClient _client;

        public static void Initialize()
        {
            var buildDate = AssemblyLicense.BuildDateUtc;
            var licensePath = AppContext.BaseDirectory;
            var componentDirectory = new DirectoryInfo(licensePath);
            // The parent directory wins only if it holds at least one .lic file. For example, if
            // the base directory is …\app\bin and …\app holds a.lic, then …\app is used. At a
            // drive root Parent is null, so the base directory stays.
            if (componentDirectory.Parent != null && componentDirectory.Parent.EnumerateFiles("*.lic").Any())
                licensePath = componentDirectory.Parent.FullName;

            _client = new LivePermissionClient(buildDate, licensePath, @"C:\temp\GedoScanOffice2", Modules);
        }

        public static bool Check(UInt32 id)
        {
            // Before Initialize, every module counts as not granted and no message is shown.
            if (_client == null)
                return false;

            var check = _client.CheckAccess(id);
            switch (check)
            {
                case AccessMode.Granted: return true;
                case AccessMode.Denied: return false;
                // Application.Exit only asks the message loop to close, so execution continues
                // here and false is still returned; callers must treat the module as denied.
                case AccessMode.DeniedRevoked:
                    MessageBox.Show("Dongle unplugged", "License Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    Application.Exit();
                    return false;
                default:
                    // Any other AccessMode value is not handled and surfaces as an exception
                    // carrying that value's name.
                    throw new ArgumentOutOfRangeException(check.ToString());
            }
        }

        /// <summary>
        /// Returns null for an id not listed. In String.Format or interpolation, that null becomes
        /// an empty string.
        /// </summary>
        public static String NameOf(UInt32 id)
        {
            switch (id)
            {
                case ScanPointCloud: return "Scan Point Cloud";
                case ScanWinLue: return "Scan WinLue";
                case ScanClearroute: return "Scan Clearroute";
                case ScanBallast: return "Scan Ballast";
                case ScanElronor: return "Scan Elronor";
                case ScanNorravia: return "Scan NORRAVIA";
                case ScanZenmetor: return "Scan ZENMETOR";
                case ScanCis: return "Scan CIS";
                case GsaStandalone: return "Scan Analysis (stand-alone)";
                case ScanNouvlr: return "Scan NouvLR";
                case ScanImages: return "Scan Images";
                default: return null;
            }
        }

        /// <summary>
        /// Calls the client again on every use through ModuleInfos, so a client that reports no
        /// modules counts the same as no client.
        /// </summary>
        public static Boolean IsDemo() => ModuleInfos.Length == 0;

        /// <summary>
        /// Computed on every read. A null client or a null result from GetModules both give an
        /// empty array, never null.
        /// </summary>
        public static ModuleInfo[] ModuleInfos => _client?.GetModules() ?? Array.Empty<ModuleInfo>();
    }
}
