/*
 * Starts a native analysis engine and exposes it as managed calls: loading images, thematic
 * layers, camera frames and point clouds into a project, running rule sets, reading and writing
 * rule-set variables, and getting or creating vector layers. Most public methods forward their
 * arguments to a P/Invoke import and hand the returned status code to ErrorHandler. The
 * constructor has to point the Windows DLL search path at the engine directory before the first
 * native call, and Analyze points it there again for each run. Managed image buffers passed by
 * address stay pinned until the project is closed. Disposal closes the project and then shuts the
 * engine down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Sde;

namespace Brimeto.eCognition.Engine
{
    /// <summary>
    /// One instance owns one engine session, started in the constructor and ended in Dispose or the
    /// finalizer. Calls are expected in this order: create a project, add layers, load a rule set,
    /// analyze, read the variables, then close or save.
    /// </summary>
    public class ECognitionApiWrapper : IECognitionApiWrapper, IDisposable
    {
        #region Engine DLL imports

        /// <summary>
        /// Engine install directory, kept so that Analyze can restore the DLL search path on each
        /// run; the constructor fails early if the directory does not exist.
        /// </summary>
        private readonly string m_eCognitionLocation;

        // This Windows API sets DLL search path
        // See https://docs.microsoft.com/en-us/windows/desktop/api/winbase/nf-winbase-setdlldirectory
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int SetDllDirectoryW([MarshalAs(UnmanagedType.LPWStr)] string lpPathName);

        // This Windows API loads DLL in the specified path, with flags to ignore the default DLLs search order
        // NOTE: We are using the LoadLibraryExW to bypass the need of changing the DLL search order, however,
        // using the LoadWithAlteredSearchPath is required for this which enables the search path being a
        // parameter to this function and it is used when calling LoadLibraryEx.
        // See https://stackoverflow.com/questions/9890223/assembly-level-dllimport-with-runtime-directory.
        // See https://msdn.microsoft.com/en-us/library/windows/desktop/ms684179(v=vs.85).aspx.
        private const uint LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008;
        /// <summary>
        /// LOAD_WITH_ALTERED_SEARCH_PATH takes a full path, so the engine's dependent DLLs are
        /// resolved from the engine's own directory.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryExW([MarshalAs(UnmanagedType.LPWStr)] string lpFileName, IntPtr hFile, uint dwFlags);

        // This will remove the DLL
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int FreeLibrary(IntPtr hModule);

        /// <summary>
        /// File paths go through the custom UTF-8 marshaler, while the licence token, server, layer
        /// and map names use ANSI LPStr marshalling; a null string is passed as a null pointer.
        /// </summary>
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_StartUp(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Brimeto.eCognition.Engine.Utf8StringMarshaler")]
            string logFilePath,
            [MarshalAs(UnmanagedType.LPStr)] string licenseUserToken,
            [MarshalAs(UnmanagedType.LPStr)] string licenseServer);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern void eCog_ShutDown();

        /// <summary>
        /// The image is added under layerName, and mapName is passed as null unless the caller
        /// names a map.
        /// </summary>
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_AddImage(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Brimeto.eCognition.Engine.Utf8StringMarshaler")]
            string imgPath,
            [MarshalAs(UnmanagedType.LPStr)] string layerName,
            [MarshalAs(UnmanagedType.LPStr)] string mapName);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_AddThematic(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Brimeto.eCognition.Engine.Utf8StringMarshaler")]
            string thmPath,
            [MarshalAs(UnmanagedType.LPStr)] string attrPath,
            [MarshalAs(UnmanagedType.LPStr)] string layerName,
            [MarshalAs(UnmanagedType.LPStr)] string mapName);

        /// <summary>
        /// The struct is passed by value and holds only the raw address of the pixel buffer, which
        /// is why the caller must keep that buffer pinned.
        /// </summary>
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_AddMemoryImage(
            ECogMemoryImage inMemoryImage,
            [MarshalAs(UnmanagedType.LPStr)] string layerName,
            [MarshalAs(UnmanagedType.LPStr)] string mapName);
        
        /// <summary>
        /// The frames go in as a contiguous array of sequential structs, and count has to equal the
        /// array length.
        /// </summary>
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_AddMemoryCameraImage([MarshalAs(UnmanagedType.LPArray)] ECogMemoryCameraImage[] cameraImages, int count,
            CameraInformation cameraInfo,
            [MarshalAs(UnmanagedType.LPStr)] string layerName,
            [MarshalAs(UnmanagedType.LPStr)] string mapName);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_AddCameraImage([MarshalAs(UnmanagedType.LPArray)] CameraImage[] cameraImages, int count,
            CameraInformation cameraInfo,
            [MarshalAs(UnmanagedType.LPStr)] string layerName,
            [MarshalAs(UnmanagedType.LPStr)] string mapName);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_AddPointCloud(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Brimeto.eCognition.Engine.Utf8StringMarshaler")]
            string pcPath,
            [MarshalAs(UnmanagedType.LPStr)] string layerName,
            [MarshalAs(UnmanagedType.LPStr)] string mapName);

        /// <summary>
        /// sdeCloudHandles points to an unmanaged array of numClouds pointers, and each of those
        /// points to a 16-byte cloud handle; sdeDbId is the database handle bytes passed as an
        /// array.
        /// </summary>
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_AddSDEPointCloud(
            [MarshalAs(UnmanagedType.LPArray)] byte[] sdeDbId,
            IntPtr sdeCloudHandles,
            int numClouds,
            [MarshalAs(UnmanagedType.LPStr)] string layerName,
            [MarshalAs(UnmanagedType.LPStr)] string mapName);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_GetPointCloudNumberOfClasses(
            [MarshalAs(UnmanagedType.LPStr)] string cloudLayerName, out int numClasses,
            [MarshalAs(UnmanagedType.LPStr)] string mapName);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_GetTFCUDAInfo(out int cudaDriverVersion, out int requiredCudaDriverVersion);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_SetTFCPUOnly(int cpuOnly);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_GetPointCloudClass(
            [MarshalAs(UnmanagedType.LPStr)] string cloudLayerName, int cloudIndex, out int classId,
            [MarshalAs(UnmanagedType.LPStr)] string mapName);

        /// <summary>
        /// The handle is returned as a pointer to 16 opaque bytes; the bool is marshalled with the
        /// default 4-byte Win32 BOOL layout.
        /// </summary>
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_GetPointCloudClassSDEHandle(
            [MarshalAs(UnmanagedType.LPStr)] string cloudLayerName, int cloudIndex, out IntPtr classCloudHandle,
            [MarshalAs(UnmanagedType.LPStr)] string mapName, bool takeCloudOwnership);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_CreateProject();

        /// <summary>
        /// Sets the project origin at the lower-left coordinate, a pixel resolution and an extent
        /// in pixels, for example 1000 by 500 pixels at resolution 0.5.
        /// </summary>
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_CreateProjectSetSize(double cooLLX, double cooLLY, double pixelRes, int sizeXInPxl, int sizeYInPxl);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_AddMapSetSize(
            [MarshalAs(UnmanagedType.LPStr)] string mapName, double cooLLX, double cooLLY, double pixelRes, int sizeXInPxl, int sizeYInPxl);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern void eCog_CloseProject();

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_SaveProject(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Brimeto.eCognition.Engine.Utf8StringMarshaler")]
            string projectPath);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_LoadRuleSet(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Brimeto.eCognition.Engine.Utf8StringMarshaler")]
            string ruleSetPath);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_ResetRuleSet();

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_Analyze(
            [MarshalAs(UnmanagedType.LPStr)] string procId);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_SetCancelAnalyze();

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_GetVariableValDouble([MarshalAs(UnmanagedType.LPStr)] string valName, out double val);

        /// <summary>
        /// The string comes back as a native pointer, and the managed side only copies it with
        /// PtrToStringAnsi.
        /// </summary>
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_GetVariableValText([MarshalAs(UnmanagedType.LPStr)] string valName, out IntPtr val);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_SetVariableValDouble([MarshalAs(UnmanagedType.LPStr)] string valName, double val);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_SetVariableValText([MarshalAs(UnmanagedType.LPStr)] string valName, [MarshalAs(UnmanagedType.LPStr)] string val);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_GetArraySize([MarshalAs(UnmanagedType.LPStr)] string arrayName, out int arraySize);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_GetArrayValueDouble([MarshalAs(UnmanagedType.LPStr)] string arrayName, int idx, out double value);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_GetArrayValueText([MarshalAs(UnmanagedType.LPStr)] string arrayName, int idx, out IntPtr val);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_SetArrayDouble([MarshalAs(UnmanagedType.LPStr)] string arrayName, [MarshalAs(UnmanagedType.LPArray)] double[] values, int numVal);

        /// <summary>
        /// The string array is marshalled as an array of ANSI string pointers, and numVal has to
        /// match its length.
        /// </summary>
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_SetArrayText([MarshalAs(UnmanagedType.LPStr)] string arrayName, [MarshalAs(UnmanagedType.LPArray)] string[] values, int numVal);

        /// <summary>
        /// Returns a pointer to an ANSI string; Version copies it and does not free it.
        /// </summary>
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr eCog_Version();

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getLayer([MarshalAs(UnmanagedType.LPStr)] string layerName, out IntPtr layerPtr,
            [MarshalAs(UnmanagedType.LPStr)] string mapName);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_getType(IntPtr layerPtr, out VectorType vectorType);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_vector_createLayer([MarshalAs(UnmanagedType.LPStr)] string layerName, VectorType vectorType,
            out IntPtr layerPtr, [MarshalAs(UnmanagedType.LPStr)] string mapName);

        #endregion Engine DLL imports

        /// <summary>
        /// Pinned GCHandles for every managed pixel buffer handed to the engine. They are released
        /// only in CloseProject, so the addresses stay valid while the project that uses them is
        /// open.
        /// </summary>
        private readonly List<GCHandle> m_memoryImageHandles = new List<GCHandle>();

        /// <summary>
        /// Starts the engine with the given licence token and no licence server. An empty or null
        /// log location falls back to a fixed file name in the user's temporary directory.
        /// </summary>
        public ECognitionApiWrapper(string eCognitionLocation, string logFileLocation, string licenseToken)
        {
            IntPtr dllModule = IntPtr.Zero;
            try
            {
                // Set the DLLs path. This is to avoid the need of using an App.config to set probing paths.
                m_eCognitionLocation = eCognitionLocation;

                if (string.IsNullOrEmpty(logFileLocation))
                    logFileLocation = Path.Combine(Path.GetTempPath(), "Brimeto.eCog.log");

                // SetDLLDirectory only works if the specified directory exists, so we check it ourselves
                if (!Directory.Exists(m_eCognitionLocation))
                    throw new DirectoryNotFoundException(m_eCognitionLocation);

                // SetDllDirectoryW returns zero on failure, so a zero result is turned into an
                // exception before any engine import is resolved.
                if (SetDllDirectoryW(m_eCognitionLocation) == 0)
                    throw new ECognitionException($"SetDllDirectoryW(\"{m_eCognitionLocation}\") failed");

                // Next, with the DLLs search path altered, load the library, eCognition Engine
                // LoadLibraryEx with LOAD_WITH_ALTERED_SEARCH_PATH performs better than calling 
                // LoadLibrary with altered DLLs' search order, which calls SetDefaultDllDirectories
                dllModule = LoadLibraryExW(Path.Combine(m_eCognitionLocation, "Engine.dll"), IntPtr.Zero, LOAD_WITH_ALTERED_SEARCH_PATH);
                // This is the first call into Engine.dll, so the P/Invoke binding resolves the
                // engine here while the explicitly loaded module and the altered search path are
                // both in place.
                ErrorHandler.RunAndValidate(eCog_StartUp, logFileLocation, licenseToken, (string)null);
            }
            finally
            {
                // Runs on success and on failure alike and drops only the reference taken by
                // LoadLibraryExW; if the load failed, the handle is zero and nothing is freed.
                if (dllModule != IntPtr.Zero)
                    FreeLibrary(dllModule);
            }
        }

        public string Version()
        {
            // Copies the native version string as ANSI text.
            return Marshal.PtrToStringAnsi(eCog_Version());
        }

        public void AddImage(string imageFilePath, string layerName, string mapName = null)
        {
            ErrorHandler.RunAndValidate(eCog_AddImage, imageFilePath, layerName, mapName);
        }

        public void AddThematic(string imageFilePath, string attributeFilePath, string layerName,
            string mapName = null)
        {
            ErrorHandler.RunAndValidate(eCog_AddThematic, imageFilePath, attributeFilePath, layerName,
                mapName);
        }

        public void AddMemoryImage(MemoryImage memImage, string layerName, string mapName = null)
        {
            // Pins the managed pixel array so that the garbage collector cannot move it while the
            // engine holds its address.
            GCHandle pinnedMemPtr = GCHandle.Alloc(memImage.imgData, GCHandleType.Pinned);
            // The handle is kept rather than freed after the call, because the engine keeps only
            // the address; CloseProject frees it.
            m_memoryImageHandles.Add(pinnedMemPtr);
            // Copies the image metadata unchanged and swaps the managed array for the pinned
            // address.
            ECogMemoryImage eCognitionMemImg = new ECogMemoryImage {imgData = pinnedMemPtr.AddrOfPinnedObject(), width = memImage.width, height = memImage.height, channels = memImage.channels, type = memImage.type};
            ErrorHandler.RunAndValidate(eCog_AddMemoryImage, eCognitionMemImg, layerName, mapName);
        }

        public void AddCameraImage(MemoryCameraImage[] cameraImages, CameraInformation cameraInfo,
            string layerName, string mapName = null)
        {

            // Builds one native struct per frame in the same order as the input, so frame i of the
            // input stays frame i for the engine.
            ECogMemoryCameraImage[] memCamImages = new ECogMemoryCameraImage[cameraImages.Length];
            for (int i = 0; i < cameraImages.Length; i++)
            {
                MemoryImage memImage = cameraImages[i].image;
                CameraFrameInformation memCameraFrameInfo = cameraImages[i].info;

                // Each frame's buffer is pinned and tracked in the same way as in AddMemoryImage,
                // and stays pinned until CloseProject.
                GCHandle pinnedMemPtr = GCHandle.Alloc(memImage.imgData, GCHandleType.Pinned);
                m_memoryImageHandles.Add(pinnedMemPtr);

                ECogMemoryImage eCognitionMemImg = new ECogMemoryImage
                {
                    imgData = pinnedMemPtr.AddrOfPinnedObject(),
                    width = memImage.width,
                    height = memImage.height,
                    channels = memImage.channels,
                    type = memImage.type
                };

                ECogMemoryCameraImage eCognitionMemCameraImg = new ECogMemoryCameraImage
                { image = eCognitionMemImg, info = memCameraFrameInfo };

                memCamImages[i] = eCognitionMemCameraImg;
            }

            ErrorHandler.RunAndValidate(eCog_AddMemoryCameraImage, memCamImages, memCamImages.Length, cameraInfo,
                layerName, mapName);
        }

        public void AddCameraImage(CameraImage[] cameraImages, CameraInformation cameraInfo, string layerName,
            string mapName = null)
        {
            // File-based camera images are passed directly, with no pinning, and the count is
            // taken from the array length.
            ErrorHandler.RunAndValidate(eCog_AddCameraImage, cameraImages, cameraImages.Length,
                cameraInfo, layerName, mapName);
        }

        public void AddPointCloud(string pointCloudFilePath, string layerName, string mapName = null)
        {
            ErrorHandler.RunAndValidate(eCog_AddPointCloud, pointCloudFilePath, layerName, mapName);
        }

        public void AddPointCloud(Database sdeDb, ICollection<Cloud> pointClouds, string layerName,
            string mapName = null)
        {
            // Only the raw bytes of the SDE handles are sent across: the database handle as an
            // array, and each cloud handle as its own byte array.
            byte[] sdeDbId = sdeDb.Handle._;
            byte[][] sdeCloudIds = pointClouds.Select(x => x.Handle._).ToArray();
            int numClouds = pointClouds.Count;

            // Pointer size depends on the process; for three clouds in a 64-bit process this
            // allocates 24 bytes, and the slots are written at offsets 0, 8 and 16.
            int size = Marshal.SizeOf(typeof(IntPtr));
            IntPtr ptrToSDEHandles = Marshal.AllocHGlobal(size * numClouds);
            List<IntPtr> stackPtrToFree = new List<IntPtr>();
            try
            {
                for (int i = 0; i < numClouds; i++)
                {
                    // Each handle gets its own 16-byte unmanaged block. Only the first 16 bytes of
                    // each managed handle are copied, and a shorter handle makes the indexer
                    // throw, so every block allocated up to that point is still freed.
                    IntPtr ptrToSDEHandle = Marshal.AllocHGlobal(16);
                    stackPtrToFree.Add(ptrToSDEHandle);
                    for (int j = 0; j < 16; j++)
                        Marshal.WriteByte(ptrToSDEHandle, j, sdeCloudIds[i][j]);

                    // Stores the address of block i in slot i of the pointer array that the engine
                    // receives.
                    Marshal.WriteIntPtr(ptrToSDEHandles, i * size, ptrToSDEHandle);
                }

                ErrorHandler.RunAndValidate(eCog_AddSDEPointCloud, sdeDbId, ptrToSDEHandles, numClouds, layerName, mapName);
            }
            finally
            {
                // The pointer array and every per-cloud block are freed once the native call
                // returns or throws, so they exist only for the duration of that call.
                Marshal.FreeHGlobal(ptrToSDEHandles);
                foreach (IntPtr ptr in stackPtrToFree)
                    Marshal.FreeHGlobal(ptr);
            }
        }

        public int GetPointCloudNumberOfClasses(string cloudLayerName, string mapName = null)
        {
            // The out value is returned only after ErrorHandler has checked the status code.
            ErrorHandler.ValidateResult(eCog_GetPointCloudNumberOfClasses(cloudLayerName, out int numClasses, mapName));
            return numClasses;
        }

        public void GetTFCUDAInfo(out int cudaDriverVersion, out int requiredCudaDriverVersion)
        {
            ErrorHandler.ValidateResult(
                eCog_GetTFCUDAInfo(out cudaDriverVersion, out requiredCudaDriverVersion));
        }

        public void SetTFCPUOnly(bool cpuOnly)
        {
            // The native side takes an int flag, so true becomes 1 and false becomes 0.
            ErrorHandler.ValidateResult(
                eCog_SetTFCPUOnly(cpuOnly ? 1 : 0));
        }

        public int GetPointCloudClass(string cloudLayerName, int cloudIndex, string mapName = null)
        {
            ErrorHandler.ValidateResult(
                eCog_GetPointCloudClass(cloudLayerName, cloudIndex, out int classId, mapName));
            return classId;
        }

        public Cloud GetPointCloudClassSdeHandle(string cloudLayerName, int cloudIndex, string mapName = null,
            bool takeCloudOwnership = false)
        {
            // takeCloudOwnership is passed straight to the engine, and this method does nothing
            // different whichever way it is set.
            ErrorHandler.ValidateResult(
                eCog_GetPointCloudClassSDEHandle(cloudLayerName, cloudIndex, out IntPtr opaquePtr, mapName, takeCloudOwnership));

            // Copies the 16 opaque bytes out of native memory into a managed array that the SDE
            // wrapper types can hold.
            byte[] handleBytes = new byte[16];
            Marshal.Copy(opaquePtr, handleBytes, 0, 16);

            SdeOpaquePtr cloudOpaquePtr = new SdeOpaquePtr { _ = handleBytes };

            // SdeObject and Cloud offer only non-public constructors for wrapping a raw handle, so
            // they are found and called by reflection: first SdeObject from the opaque pointer,
            // then Cloud from the SdeObject.
            ConstructorInfo sdeObjectCtor = typeof(SdeObject).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(SdeOpaquePtr) }, null);
            ConstructorInfo cloudCtor = typeof(Cloud).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(SdeObject) }, null);
            // If either constructor signature is not found, the method throws instead of returning
            // a partly built cloud.
            if (sdeObjectCtor == null || cloudCtor == null)
                throw new ECognitionException("SDE Cloud.CTOR reflection failed");

            SdeObject sdeObject = (SdeObject)sdeObjectCtor.Invoke(new object[] { cloudOpaquePtr });
            return (Cloud)cloudCtor.Invoke(new object[] { sdeObject });
        }

        public void CreateProject()
        {
            ErrorHandler.RunAndValidate(eCog_CreateProject);
        }

        public void CreateProjectSetSize(double cooLLX, double cooLLY, double pixelRes, int sizeXInPxl, int sizeYInPxl)
        {
            ErrorHandler.RunAndValidate(eCog_CreateProjectSetSize, cooLLX, cooLLY, pixelRes, sizeXInPxl, sizeYInPxl);
        }

        public void AddMapSetSize(string mapName, double cooLLX, double cooLLY, double pixelRes, int sizeXInPxl, int sizeYInPxl)
        {
            ErrorHandler.RunAndValidate(eCog_AddMapSetSize, mapName, cooLLX, cooLLY, pixelRes, sizeXInPxl, sizeYInPxl);
        }

        /// <summary>
        /// Closes the native project first and then unpins every buffer added since the last close,
        /// because the project no longer needs their addresses. Clearing the list makes a second
        /// call harmless.
        /// </summary>
        public void CloseProject()
        {
            eCog_CloseProject();

            foreach (GCHandle handle in m_memoryImageHandles)
                handle.Free();
            m_memoryImageHandles.Clear();
        }

        public void SaveProject(string projectPath)
        {
            ErrorHandler.RunAndValidate(eCog_SaveProject, projectPath);
        }

        public void LoadRuleSet(string ruleSetFilePath)
        {
            ErrorHandler.RunAndValidate(eCog_LoadRuleSet, ruleSetFilePath);
        }

        public void ResetRuleSet()
        {
            ErrorHandler.RunAndValidate(eCog_ResetRuleSet);
        }

        /// <summary>
        /// The DLL search path is pointed at the engine directory only for the duration of the run,
        /// and the finally block resets it to the system default. When sdePause is set, the SDE
        /// Library gets "PauseOn" before the run and "PauseOff" after it, and the finally block
        /// makes sure the second call also happens when the analysis throws.
        /// </summary>
        public void Analyze(string ruleSetProcessId, bool sdePause = true)
        {
            try
            {
                // Change the DLLs search directory
                if (!string.IsNullOrEmpty(m_eCognitionLocation) && SetDllDirectoryW(m_eCognitionLocation) == 0)
                    throw new ECognitionException($"SetDllDirectoryW(\"{m_eCognitionLocation}\") failed");
                if (sdePause)
                    Library.Execute("PauseOn", "");
                ErrorHandler.RunAndValidate(eCog_Analyze, ruleSetProcessId);
            }
            finally
            {
                if (!string.IsNullOrEmpty(m_eCognitionLocation))
                    SetDllDirectoryW(null); // Resets to default
                if (sdePause)
                    Library.Execute("PauseOff", "true");
            }
        }

        public Task AnalyzeAsync(string ruleSetProcessId)
        {
            // Runs the blocking Analyze on a thread-pool thread with sdePause left at its default
            // of true.
            return Task.Run(() => Analyze(ruleSetProcessId));
        }

        /// <summary>
        /// Polls a rule-set variable once a second and reports only increases. For example,
        /// readings of 0, 0, 35, 35, 80 report 0, 35 and 80, followed by a final 100 once the run
        /// ends. The variable is reset to 0 before the run so that a value left from an earlier run
        /// is not reported.
        /// </summary>
        public async Task AnalyzeAsync(string ruleSetProcessId, string progressVariableName, IProgress<int> progressCallback, CancellationToken ct)
        {
            SetRuleSetVariable(progressVariableName, 0);
            using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // Cancelling the caller's token runs CancelAnalysis from the token's callback,
                // which asks the engine to stop the analysis that is already running.
                linkedCts.Token.Register(CancelAnalysis);
                Task analysisTask = AnalyzeAsync(ruleSetProcessId);

                // Starting at -1 means the first reading, which is normally 0, is always reported.
                int progress = -1;
                try
                {
                    while (!analysisTask.IsCompleted)
                    {
                        // The value is cast to int, so a fractional reading such as 42.9 is
                        // reported as 42.
                        int currentProgress = (int)GetRuleSetVariable_Double(progressVariableName);
                        if (currentProgress > progress)
                        {
                            progress = currentProgress;
                            progressCallback.Report(progress);
                        }

                        // 1000 ms wait time is enough for analysis, also corresponds to the invocation frequency of
                        // status variable setting in RS
                        await Task.Delay(1000, linkedCts.Token);
                    }
                }
                catch (Exception)
                {
                    // Reached on cancellation, because the delay throws once the token is
                    // cancelled, and on any failed progress read. The engine is asked to stop and
                    // the analysis task is awaited with its own error ignored, so the analysis has
                    // ended before the original exception is rethrown.
                    try
                    {
                        CancelAnalysis();
                        await analysisTask;
                    }
                    catch { }
                    throw;
                }

                // We may be here because of the IsCompleted logic in the while loop, or we called Cancel.
                // In either case, the analysis task must have concluded
                await analysisTask;
                // Reached only after the analysis task has finished without an exception.
                progressCallback.Report(100);
            }
        }

        public void CancelAnalysis()
        {
            eCog_SetCancelAnalyze();
        }

        public double GetRuleSetVariable_Double(string variableName)
        {
            ErrorHandler.ValidateResult(eCog_GetVariableValDouble(variableName, out double val));
            return val;
        }

        public string GetRuleSetVariable_Text(string variableName)
        {
            ErrorHandler.ValidateResult(eCog_GetVariableValText(variableName, out IntPtr val));
            return Marshal.PtrToStringAnsi(val);
        }

        public double[] GetRuleSetVariable_ArrayDouble(string variableName)
        {
            // Reads the size first and then makes one native call per index; a size of zero gives
            // an empty array.
            int arraySize = GetArraySize(variableName);
            double[] arrayValues = new double[arraySize];
            for (int i = 0; i < arraySize; i++)
            {
                ErrorHandler.ValidateResult(eCog_GetArrayValueDouble(variableName, i, out double val));
                arrayValues[i] = val;
            }
            return arrayValues;
        }

        public string[] GetRuleSetVariable_ArrayText(string variableName)
        {
            int arraySize = GetArraySize(variableName);
            string[] arrayValues = new string[arraySize];
            for (int i = 0; i < arraySize; i++)
            {
                ErrorHandler.ValidateResult(eCog_GetArrayValueText(variableName, i, out IntPtr val));
                // Each element is copied out of its native pointer as an ANSI string.
                arrayValues[i] = Marshal.PtrToStringAnsi(val);
            }
            return arrayValues;
        }

        public void SetRuleSetVariable(string variableName, double value)
        {
            ErrorHandler.RunAndValidate(eCog_SetVariableValDouble, variableName, value);
        }

        public void SetRuleSetVariable(string variableName, double[] values)
        {
            // The length comes from the array, so a null array throws in managed code before the
            // engine is called.
            ErrorHandler.RunAndValidate(eCog_SetArrayDouble, variableName, values, values.Length);
        }

        public void SetRuleSetVariable(string variableName, string value)
        {
            ErrorHandler.RunAndValidate(eCog_SetVariableValText, variableName, value);
        }

        public void SetRuleSetVariable(string variableName, string[] values)
        {
            ErrorHandler.RunAndValidate(eCog_SetArrayText, variableName, values, values.Length);
        }

        public IVectorLayer GetVectorLayer(string layerName, string mapName = null)
        {
            // Two native calls: the first resolves the layer pointer, and the second reads that
            // layer's geometry type. Both status codes are checked before the wrapper is built.
            ErrorHandler.ValidateResult(eCog_vector_getLayer(layerName, out IntPtr layerPtr, mapName));
            
            ErrorHandler.ValidateResult(eCog_vector_getType(layerPtr, out VectorType type));
            
            return new VectorLayer(layerName, layerPtr, type);
        }

        public IVectorLayer CreateVectorLayer(string layerName, VectorType type, string mapName = null)
        {
            // The layer is created with the requested type, so the wrapper uses that type instead
            // of reading it back from the engine.
            ErrorHandler.ValidateResult(eCog_vector_createLayer(layerName, type, out IntPtr layerPtr, mapName));
            return new VectorLayer(layerName, layerPtr, type);
        }

        public PointCloudClassificationModel GetPointCloudClassificationModel(string modelPath)
        {
            // No engine call is made here; the model object is built directly from the given path.
            return new PointCloudClassificationModel(modelPath);
        }

        private static int GetArraySize(string variableName)
        {
            ErrorHandler.ValidateResult(eCog_GetArraySize(variableName, out int arraySize));
            return arraySize;
        }

        #region IDisposable Pattern

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated calls to Dispose, and the finalizer running after Dispose,
            // do nothing.
            if (IsDisposed)
                return;
            // The project is closed and its pinned buffers released before the engine is shut
            // down; the same steps run whether the call comes from Dispose or from the finalizer.
            CloseProject();
            eCog_ShutDown();
            IsDisposed = true;
        }

        ~ECognitionApiWrapper()
        {
            Dispose(disposing: false);
        }

        #endregion IDisposable Pattern

        /// <summary>
        /// Sequential layout keeps the field order identical to the native struct: the image first,
        /// then the frame information.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ECogMemoryCameraImage
        {
            public ECogMemoryImage image;
            public CameraFrameInformation info;
        }

        /// <summary>
        /// Matches the native in-memory image layout field for field; changing the order or the
        /// types of these fields would shift every field the engine reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ECogMemoryImage
        {
            public IntPtr imgData;
            public int width;
            public int height;
            public int channels;
            public ImageDataType type;
        }
    }
}
