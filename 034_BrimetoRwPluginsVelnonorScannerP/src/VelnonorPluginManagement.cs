/*
 * Checks whether the VELNONOR SDK is usable by reading its library version through COM, and runs the
 * vendor setup when it is not. All COM work runs on one static STA dispatcher thread that is
 * created lazily. Creating that thread also creates a manifest activation context on it. After a
 * successful setup, the thread and context are discarded so the next check builds them again.
 * Disposing the class releases the context on its own thread before stopping that thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Plugins.VelnonorScannerPlugin.DispatcherThread;
using Brimeto.Rw.Plugins.VelnonorScannerPlugin.Impl;
using Brimeto.Rw.Plugins.VelnonorScannerPlugin.Impl.RegFreeCom;
using Brimeto.Rw.Plugins.ScannerPlugins;

namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin
{
    public abstract class VelnonorPluginManagement : IScannerPluginManagement, IDisposable
    {
        private const string VelnonorSetupFileGlob = "VELNONOR*Setup.exe";

        /// <summary>
        /// Static and shared by every instance. Thread-safe lazy creation means only one dispatcher
        /// is started. Install replaces this field after a successful setup.
        /// </summary>
        internal static Lazy<DispatcherThread.DispatcherThread> LazyDispatcher =
            new Lazy<DispatcherThread.DispatcherThread>(CreateVelnonorStaThread, true);

        /// <summary>
        /// Set as a side effect of CreateVelnonorStaThread. Null means the context could not be created
        /// or has been disposed.
        /// </summary>
        private static ManifestActivationContext _activationContext;

        /// <summary>
        /// Only a positive result is cached. A failed check is retried on every read of
        /// IsProperlyInstalled.
        /// </summary>
        private bool _isProperlyInstalled;

        private string _installedVersion;

        public abstract ScannerType Type { get; }

        public string InstalledVersion
        {
            get
            {
                if (!IsProperlyInstalled)
                {
                    return null;
                }
                return _installedVersion;
            }
        }

        public bool IsProperlyInstalled
        {
            get
            {
                if (!_isProperlyInstalled)
                {
                    try
                    {
                        // Reading Value starts the thread and builds the activation context on
                        // first use, which is why the context check comes after it.
                        var staThread = LazyDispatcher.Value;

                        if (_activationContext == null)
                        {
                            Logger.Warning("VELNONOR SDK is not properly installed (failed to create Win32 ACTCTX).");
                            return false;
                        }

                        // The COM object is created and disposed on the dispatcher thread. A null
                        // or empty version counts as not installed.
                        var version = staThread.DispatchAndWait(() =>
                        {
                            using (var context = new VelnonorOpenContext(staThread))
                            {
                                return context.LibraryVersion;
                            }
                        });
                        _isProperlyInstalled = !string.IsNullOrEmpty(version);
                        _installedVersion = version;
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including failure to start the dispatcher, ends up here and
                        // reports not installed.
                        Logger.Warning("VELNONOR SDK is not properly installed. {0} {1}", ex.GetType().Name, ex.Message);
                        _isProperlyInstalled = false;
                    }
                }
                return _isProperlyInstalled;
            }
        }

        public void EnsureProperlyInstalled()
        {
            if (IsProperlyInstalled)
            {
                return;
            }

            // The bool returned by Install is ignored. Exceptions from finding the setup file
            // reach the caller.
            Install();
        }

        public bool Install()
        {
            var setupFiles = Directory.GetFiles(ManifestActivationContext.PlatformDependentPath, VelnonorSetupFileGlob);

            // Pick the one matching the installed SDK version
            var installationFile = SelectSetupFile(setupFiles);

            // Shell execution with the "runas" verb requests elevation. If no process is returned,
            // Process.Start gives null, which is handled below.
            var startInfo = new ProcessStartInfo(installationFile)
            {
                UseShellExecute = true,
                Verb = "runas",
            };
            Logger.Info("Process.Start: '{0}'", installationFile);
            bool result;
            using (var velnonorLsSetupInstaller = Process.Start(startInfo))
            {
                if (velnonorLsSetupInstaller == null)
                {
                    return false;
                }
                velnonorLsSetupInstaller.WaitForExit();
                var returnCode = velnonorLsSetupInstaller.ExitCode;
                if (returnCode != 0)
                {
                    Logger.Error("Process '{0}' returned code {1}", installationFile, returnCode);
                }
                else
                {
                    Logger.Info("Process '{0}' returned code {1}", installationFile, returnCode);
                }

                result = returnCode == 0;
            }

            if (result)
            {
                // The old dispatcher and context were bound to the SDK as it was before setup.
                // Replacing the Lazy makes the next check build both again.
                var originalThread = LazyDispatcher;
                if (originalThread.IsValueCreated)
                {
                    if (_activationContext != null)
                    {
                        originalThread.Value.DispatchAndWait(_activationContext.Dispose);
                    }
                    originalThread.Value.Dispose();
                }

                _activationContext = null;

                LazyDispatcher = new Lazy<DispatcherThread.DispatcherThread>(CreateVelnonorStaThread, true);
            }

            return result;
        }

        /// <summary>
        /// The thread must be started before DispatchAndWait can run work on it. A constructor
        /// failure is logged and leaves the context null, while the thread is still returned.
        /// </summary>
        private static DispatcherThread.DispatcherThread CreateVelnonorStaThread()
        {
            var lazyDispatcher = new DispatcherThread.DispatcherThread
            {
                Name = "VELNONOR-COM-Dispatcher",
                ApartmentState = ApartmentState.STA,
                IsBackground = true,
            };
            lazyDispatcher.Start();
            _activationContext = lazyDispatcher.DispatchAndWait<ManifestActivationContext>(
                () =>
                {
                    try
                    {
                        return new ManifestActivationContext();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Failed to load Win32 ACTCTX for VELNONOR SDK, message '" + ex.Message + "'");
                        return null;
                    }
                });
            return lazyDispatcher;
        }

        /// <summary>
        /// No files throws, and a single file is used whatever its version. With several files, the
        /// first path that contains the installed version, ignoring case, wins; for example, with
        /// VELNONOR_A_Setup.exe and VELNONOR_B_Setup.exe and installed version "B", the second is chosen.
        /// Otherwise an exception lists every candidate.
        /// </summary>
        private string SelectSetupFile(string[] files)
        {
            if (files.Length == 0)
            {
                throw new FileNotFoundException(
                    "Could not find " + VelnonorSetupFileGlob + " in " + ManifestActivationContext.PlatformDependentPath
                );
            }
            if (files.Length == 1)
            {
                return files[0];
            }
            // This is null whenever the SDK check fails, so several setup files then lead straight
            // to the exception.
            var expectedVersion = InstalledVersion;
            if (!string.IsNullOrEmpty(expectedVersion))
            {
                var preferred = System.Linq.Enumerable.FirstOrDefault(
                     files,
                     f => f.Contains(expectedVersion, StringComparison.OrdinalIgnoreCase)
                );
                if (preferred != null)
                {
                    return preferred;
                }
            }
            var error = "Found multiple VELNONOR LS setup files! Delete old setup files.";
            foreach (var file in files)
            {
                error += "\n " + file;
            }
            throw new InvalidOperationException(error);
        }

        /// <summary>
        /// Passes false, so the finalizer leaves the shared managed objects alone.
        /// </summary>
        ~VelnonorPluginManagement()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The dispatcher and context are static, so disposing any one instance releases them for
        /// all instances.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                var old = _activationContext;
                // Cleared first so later installation checks see no context and report not
                // installed.
                _activationContext = null;
                var lazyDispatcher = LazyDispatcher;
                if (lazyDispatcher.IsValueCreated)
                {
                    var dispatcher = lazyDispatcher.Value;
                    using (dispatcher)
                    {
                        Logger.Info("Disposing the VELNONOR manifest activation context");
                        if (old != null)
                        {
                            // Runs on the dispatcher thread that created the context, before the
                            // using block disposes that thread.
                            dispatcher.DispatchAndWait(old.Dispose);
                        }

                        Logger.Info("Disposing the VELNONOR dispatcher thread");
                    }
                }
            }
        }
    }
}
