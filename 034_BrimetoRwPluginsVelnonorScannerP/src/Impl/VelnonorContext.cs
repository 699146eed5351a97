/*
 * Creates the two VELNONOR COM SDK objects, IQOPEN for reading scans and LSSDK's ScanCtrlSDK, and
 * licenses each with its own runtime license string right after construction. It also offers a
 * guard that throws unless the calling thread is a single-threaded apartment.
 */
using System;
using System.Threading;
using IQOPENLib;
using LSSDKLib;

namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin.Impl {
    
    static class VelnonorContext {

        
        const string VelnonorOpenLicenseCode =
            "VELNONOR Open Runtime License\nKey:<VELNONOR_OPEN_LICENSE_KEY>\n\nThe software is the registered property of VELNONOR Scanner Production GmbH, Stuttgart, Germany.\nAll rights reserved.\nThis software may only be used with written permission of VELNONOR Scanner Production GmbH, Stuttgart, Germany.";

        const string VelnonorControlLicenseCode =
            "VELNONOR Open Runtime License\nKey:<VELNONOR_CONTROL_LICENSE_KEY>\n\nThe software is the registered property of VELNONOR Scanner Production GmbH, Stuttgart, Germany.\nAll rights reserved.\nThis software may only be used with written permission of VELNONOR Scanner Production GmbH, Stuttgart, Germany.";

        
        /// <summary>
        /// Throws InvalidOperationException whenever the caller is not STA, naming the thread id,
        /// its name when set, and the actual apartment state.
        /// </summary>
        internal static void EnsureSingleThreadAppartment() {
            var apt = Thread.CurrentThread.GetApartmentState();
            if (apt != ApartmentState.STA) {
                var t = Thread.CurrentThread;
                string thread = t.Name != null ? $"[{t.ManagedThreadId}] '{t.Name}'" : $"[{t.ManagedThreadId}]";
                throw new InvalidOperationException($"VELNONOR SDK requires a single-threaded Appartment (STA), but calling thread {thread} is {apt}!");
            }
        }

        internal static IiQLibIf CreateVelnonorOpenLib() {
            // IntPtr.Size*8 logs 32 or 64 for the process bitness.
            Logger.Info("VELNONOR create {0} bit IQOPENLib...", IntPtr.Size*8);
            // The license is set through IiQLicensedInterfaceIf before the object is used as
            // IiQLibIf and its version is queried.
            var sdk = new iQLibIfClass();
            ((IiQLicensedInterfaceIf) sdk).License = VelnonorContext.VelnonorOpenLicenseCode;
            var lib = (IiQLibIf) sdk;
            Logger.Info("VELNONOR IQOPENLib {0} ({1}) created", lib.getLibVersion(), lib.BuildType);
            return lib;
        }

        internal static IScanCtrlSDK CreateVelnonorControlLib() {
            Logger.Info("VELNONOR create {0} bit ScanCtrlSDK...", IntPtr.Size * 8);
            // The object initializer sets License before the object is logged and returned.
            var sdk = new ScanCtrlSDKClass() {
                License = VelnonorContext.VelnonorControlLicenseCode
            };
            Logger.Info("VELNONOR ScanCtrlSDK created");
            return sdk;
        }
    } // end of class VelnonorContext
} // end of namespace
