/*
 * Wraps a model path and asks the native engine about the point-cloud classification model stored
 * there. GetState reports whether the model's files are present. GetClassList reads the model's
 * class names and ids from two native arrays, copies them into managed tuples paired by index, and
 * then hands the arrays back to the engine to release. The constructor is internal, so callers
 * obtain instances through the wrapper's GetPointCloudClassificationModel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Brimeto.eCognition.Engine
{
    /// <summary>
    /// Values are what eCog_GetPointCloudModelState returns, since that import is declared to
    /// return this enum directly.
    /// </summary>
    public enum PointCloudModelState
    {
        Valid = 0,
        ModelFilesMissing = 1
    }

    public class PointCloudClassificationModel
    {
        #region Native API calls
        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern PointCloudModelState eCog_GetPointCloudModelState([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8StringMarshaler))] string modelPath);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern int eCog_GetPointCloudModelClassList([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8StringMarshaler))] string modelPath,
            out IntPtr classNames, out IntPtr classIds, out int count);

        [DllImport("Engine.dll", CharSet = CharSet.Ansi)]
        private static extern void eCog_FreePointCloudModelClassList(IntPtr classNames, IntPtr classIds, int count);
        #endregion
        
        private readonly string _modelPath;

        internal PointCloudClassificationModel(string modelPath)
        {
            _modelPath = modelPath;
        }

        public PointCloudModelState GetState()
        {
            // There is no ErrorHandler check here, because the native call returns the state
            // itself rather than a status code.
            return eCog_GetPointCloudModelState(_modelPath);
        }

        public List<(string, int)> GetClassList()
        {
            // The path goes through Utf8StringMarshaler, so non-ASCII model paths reach the engine
            // as UTF-8.
            int result = eCog_GetPointCloudModelClassList(_modelPath, out IntPtr classNamesPtr, out IntPtr classIdsPtr, out int count);
            ErrorHandler.ValidateResult(result);

            List<(string, int)> classList = new List<(string, int)>();
            // With no classes the native release call is skipped and an empty list is returned.
            if (count == 0)
            {
                return classList;
            }

            // classNamesPtr holds count string pointers and classIdsPtr holds count ints, and both
            // are copied in bulk. For example, count 3 gives three name pointers and three ids,
            // paired by index into three tuples.
            IntPtr[] namePtrs = new IntPtr[count];
            int[] classIds = new int[count];
            Marshal.Copy(classNamesPtr, namePtrs, 0, count);
            Marshal.Copy(classIdsPtr, classIds, 0, count);

            for (int classIdx = 0; classIdx < count; ++classIdx)
            {
                string className = Marshal.PtrToStringAnsi(namePtrs[classIdx]);
                classList.Add((className, classIds[classIdx]));
            }

            // Called only after every name has been copied into a managed string, because the name
            // pointers are among what this call releases.
            eCog_FreePointCloudModelClassList(classNamesPtr, classIdsPtr, count);
            return classList;
        }
    }
}
