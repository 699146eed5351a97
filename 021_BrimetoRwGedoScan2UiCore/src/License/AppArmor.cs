/*
 * Gates the program's feature modules by numeric id, using a local enable list and a dongle-based
 * permission client. Initialize must run first: it requires the permission service, starts it
 * through a helper program if it is stopped, narrows Modules from the per-user license.config
 * file, creates the client once and records which modules still have update warranty. Until that
 * client exists, Check, IsDemo and ModuleInfos answer false or empty. A saved enable list only
 * takes effect at the next Initialize.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using Microsoft.Extensions.Logging;
using Brimeto.Rw.Permission;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Core.License;

/// <summary>
///     Limit availability of Service Modules.
/// </summary>
/// <remarks>
///     - checks only once per session
///     - no "cheat registers" in-memory
/// </remarks>
public static class AppArmor
{
    private const uint ScanPreprocess = 201;
    private const uint ScanPointCloud = 202;
    private const uint ScanWinLue = 203;
    private const uint ScanClearRoute = 204;
    private const uint ScanBallast = 205;
    private const uint ScanElronor = 206;
    private const uint ScanNorravia = 207;
    private const uint ScanZenmetor = 208;
    private const uint ScanCis = 209;
    private const uint ScanNouvlr = 211;
    private const uint ScanSwedenPlatformReport = 212;
    private const uint ScanImages = 213;
    private const uint ScanGroundCoil = 214;

    /// <summary>The 2D profile functions belong to the point cloud module.</summary>
    public const uint FEATURE_2D_PROFILE = ScanPointCloud;

    /// <summary>Licence ids of track data, image and clearance plug-in functions by their module.</summary>
    public static class License
    {
        public const uint Track5 = ScanPreprocess;
        public const uint GS2Smu = ScanImages;
        public const uint GS2Ems = ScanImages;
        public const uint Plugin_NORRAVIA_Measurement = ScanNorravia;
        // 021 ClearanceProfileSelectionViewModel loads the SBB functions under module 208.
        public const uint Plugin_SBB_Measurement = ScanZenmetor;
        public const uint Plugin_CIS_Measurement = ScanCis;
        public const uint Plugin_NOUVLR_Measurement = ScanNouvlr;
    }

    internal static readonly uint[] AllModules =
    {
        ScanPreprocess,
        ScanPointCloud,
        ScanWinLue,
        ScanClearRoute,
        ScanBallast,
        ScanElronor,
        ScanNorravia,
        ScanZenmetor,
        ScanCis,
        ScanNouvlr,
        ScanSwedenPlatformReport,
        ScanImages,
        ScanGroundCoil
    };

    /// <summary>
    /// Starts as the very AllModules array and is replaced only when Initialize finds the modules
    /// file, so a missing file means every module is enabled.
    /// </summary>
    internal static uint[] Modules = AllModules;
    /// <summary>
    /// Stays empty before Initialize and in demo mode, because the demo path returns before it is
    /// filled.
    /// </summary>
    public static uint[] WarrantyContracts { get; private set; } = Array.Empty<uint>();
    private static IPermissionClient? _client;

    internal static string ModulesFile =>
        Path.Combine(Appdata.UserDirectory, "license.config");

    /// <summary>
    ///     <exception cref="InvalidProgramException">permission service is not installed</exception>
    /// </summary>
    public static void Initialize(ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(logger);

        if (!PermissionService.IsInstalled)
        {
            throw new InvalidProgramException("Permission service is not installed");
        }

        if (!PermissionService.IsRunning)
        {
            // A failed start throws, so Initialize stops before any client is created.
            StartServiceAsAdmin(logger);
        }

        var activeModulesFile = ModulesFile;
        if (File.Exists(activeModulesFile))
        {
            Modules = LoadActiveModules(activeModulesFile, logger);

            logger.LogInformation(
                "Disabled modules: {disabled}",
                string.Join(',', AllModules.Where(w => !Modules.Contains(w)))
            );
        }

        // The client is built only once; a later call still reloads Modules, but the client keeps
        // the list it was created with and warranty is not recomputed.
        if (_client == null)
        {
            var path = AppContext.BaseDirectory;
            _client = new LivePermissionClient(
                AssemblyLicense.BuildDateUtc, path, @"C:\temp\GedoScanOffice2", Modules
            );
            Wpf.Core.Commands.CommandBase.RaiseAppArmorChanged();

            logger.LogInformation(
                "PID {pid} (build {date:s}) {path}", _client.PID, _client.BuildDateUtc, path
            );

            var modules = ModuleInfos;
            if (!modules.Any())
            {
                logger.LogWarning("  DEMO mode");

                return;
            }

            var valid = modules.Count(c => c.IsValid);
            logger.LogInformation("  with {n}/{m} valid modules", valid, modules.Length);

            // A module counts as under warranty while its UpdatesUntil is not earlier than the
            // current local time, so updates until next month keep its id and updates until
            // yesterday drop it.
            WarrantyContracts = modules.Where(m => m.UpdatesUntil >= DateTime.Now).Select(m => m.Id).ToArray();
        }
    }

    /// <summary>
    ///     load activte modules from 'activeModulesFile'.
    ///     each line is a module id
    /// </summary>
    private static uint[] LoadActiveModules(string activeModulesFile, ILogger logger)
    {
        try
        {
            // The set drops duplicate lines and the result is sorted, so 205, 201, 205 yields 201
            // and 205.
            var modules = new HashSet<uint>();
            var com = NumberFormatInfo.InvariantInfo;
            foreach (var line in File.ReadAllLines(activeModulesFile))
            {
                // Integer style allows surrounding whitespace and a sign, so ' 203 ' parses, while
                // empty lines, negatives and text are logged and skipped.
                if (!uint.TryParse(line, NumberStyles.Integer, com, out var module))
                {
                    logger.LogError("ignore invalid module '{line}'", line);
                    continue;
                }

                if (!AllModules.Contains(module))
                {
                    logger.LogError("ignore undefined module {module}", module);
                    continue;
                }

                modules.Add(module);
            }

            return modules.OrderBy(o => o).ToArray();
        }
        catch (Exception ex)
        {
            // Any read failure enables every module rather than none.
            logger.LogError(ex, "failed to read modules file, fallback: activate all modules");

            return AllModules;
        }
    }

    public static void StoreEnabledModulesForNextApplicationStart(IList<uint> enabledModules)
    {
        // A list that matches all modules in any order removes the file, so the next start falls
        // back to enabling everything; File.Delete does nothing when the file is absent.
        if (AllModules.Length == enabledModules.Count &&
            AllModules.OrderBy(o => o).SequenceEqual(enabledModules.OrderBy(o => o)))
        {
            File.Delete(ModulesFile);
            return;
        }

        ArgumentNullException.ThrowIfNull(enabledModules);

        // Ids are written in caller order, one per line; LoadActiveModules sorts and de-duplicates
        // them when it reads them.
        var lines = string.Join('\n', enabledModules); // keep unsorted
        File.WriteAllText(ModulesFile, lines);
    }

    public static IEnumerable<AppArmorModule> AvailableModules
    {
        get
        {
            // Lazily yields every known id in AllModules order, flagged by the current session's
            // list rather than the stored file.
            var enabledModules = Modules ?? Array.Empty<uint>();
            foreach (var id in AllModules)
            {
                var isEnabled = enabledModules.Contains(id);
                yield return new AppArmorModule(id, isEnabled);
            }
        }
    }

    public static void Release()
    {
        _client?.Dispose();
        Wpf.Core.Commands.CommandBase.RaiseAppArmorChanged();
    }

    public static bool Check(uint id)
    {
        //! avoid flickering (if attribute is bound to properties)

        if (_client == null)
        {
            // Every module is denied before Initialize has built a client.
            return false;
        }

        // limit access to modules
        if (!Modules.Contains(id))
        {
            // A module disabled locally is denied without asking the client.
            return false;
        }

        var access = _client.CheckAccess(id);
        switch (access)
        {
            case AccessMode.Granted:
                return true;
            case AccessMode.Denied:
                return false;
            case AccessMode.DeniedRevoked:
                // A revoked grant shows a blocking message and requests shutdown with exit code
                // -7; the caller still receives false.
                MessageBox.Show("Dongle unplugged", "License Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown(-7);
                return false;
            default:
                throw new ArgumentOutOfRangeException(access.ToString());
        }
    }

    /// <summary>
    /// Maps each known id to its localized display name; the ground coil module uses another
    /// resource key, and unknown ids give null.
    /// </summary>
    public static string NameOf(uint id) => id switch
    {
        ScanPreprocess => Localizer.Get("Modules/ScanPreprocess"),
        ScanPointCloud => Localizer.Get("Modules/ScanPointCloud"),
        ScanWinLue => Localizer.Get("Modules/ScanWinLue"),
        ScanClearRoute => Localizer.Get("Modules/ScanClearroute"),
        ScanElronor => Localizer.Get("Modules/ScanElronor"),
        ScanBallast => Localizer.Get("Modules/ScanBallast"),
        ScanNorravia => Localizer.Get("Modules/ScanNORRAVIA"),
        ScanZenmetor => Localizer.Get("Modules/ScanZENMETOR"),
        ScanCis => Localizer.Get("Modules/ScanCIS"),
        ScanNouvlr => Localizer.Get("Modules/ScanNouvlr"),
        ScanSwedenPlatformReport => Localizer.Get("Modules/ScanSwedenPlatformReport"),
        ScanImages => Localizer.Get("Modules/ScanImages"),
        ScanGroundCoil => Localizer.Get("GroundCoilTool/Header"),
        _ => null
    };

    /// <summary>
    /// Cached by the first call that finds a client, so later changes in the module list are never
    /// seen.
    /// </summary>
    private static bool? _isDemo;

    public static bool IsDemo()
    {
        if (_client == null)
        {
            return false;
        }

        _isDemo ??= ModuleInfos.Length == 0;

        return _isDemo.Value;
    }

    /// <summary>
    /// Asks the client again on every access; without a client it is empty.
    /// </summary>
    public static ModuleInfo[] ModuleInfos => _client?.GetModules() ?? Array.Empty<ModuleInfo>();

    private static void StartServiceAsAdmin(ILogger logger)
    {
        logger.LogWarning(
            "{svc} v{version} is {status} - trying to recover...",
            "Brimeto.Rw.PermissionService", PermissionService.Version, PermissionService.Status
        );
        // The helper is looked for in a Permission subfolder next to the assembly that defines
        // PermissionService, or relative to the current directory when that location has no
        // directory part.
        var permissionServiceExecutable = new FileInfo(Path.Combine(
            Path.GetDirectoryName(typeof(PermissionService).Assembly.Location) ?? ".",
            "Permission\\StartPermissionService.exe"));
        if (!permissionServiceExecutable.Exists)
        {
            throw new FileNotFoundException(permissionServiceExecutable.FullName);
        }

        // The user is told before the helper starts; DefaultDesktopOnly shows the box on the
        // default desktop.
        MessageBox.Show(
            "A required service is not running. Administrative Privileges may be required to start it now.",
            "Windows Service not Running",
            MessageBoxButton.OK,
            MessageBoxImage.Warning,
            MessageBoxResult.OK,
            MessageBoxOptions.DefaultDesktopOnly
        );

        var info = new ProcessStartInfo(permissionServiceExecutable.FullName)
        {
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden
        };
        // Waits for the helper to finish; success is judged only by exit code 0, and any other
        // code is logged and thrown.
        using var process = Process.Start(info) ?? throw new InvalidProgramException("Process.Start returned null");
        process.WaitForExit();
        var exitCode = process.ExitCode;
        if (exitCode != 0)
        {
            logger.LogError("failed with exitcode {exitCode}", exitCode);
            throw new InvalidProgramException("Failed to start service");
        }

        logger.LogInformation("recovery success");
    }
}
