/*
 * Custom marshaler that passes managed strings to native code as null-terminated UTF-8 and reads
 * UTF-8 back. It is used wherever a parameter or field is marked with it. The runtime gets the
 * single shared instance through GetInstance, calls MarshalManagedToNative before the native call,
 * and calls CleanUpNativeData afterwards to free the buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Brimeto.eCognition.Engine
{
    internal class Utf8StringMarshaler : ICustomMarshaler
    {
        public void CleanUpManagedData(object ManagedObj) { }
        public void CleanUpNativeData(IntPtr pNativeData) { if (pNativeData != IntPtr.Zero) Marshal.FreeHGlobal(pNativeData); }
        /// <summary>
        /// Returns -1 because the native form is a pointer to a variable-length buffer, not a
        /// fixed-size value type.
        /// </summary>
        public int GetNativeDataSize() => -1;

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            if (ManagedObj == null)
                return IntPtr.Zero;

            if (!(ManagedObj is string s))
                throw new MarshalDirectiveException("Utf8StringMarshaler can only marshal strings.");

            byte[] bytes = Encoding.UTF8.GetBytes(s);  // No BOM
            // One extra byte holds the terminator. For example, "ä" encodes to two bytes, so three
            // are allocated.
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            Marshal.WriteByte(ptr, bytes.Length, 0); // Null-terminator
            return ptr;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
                return null;

            int len = 0;
            while (Marshal.ReadByte(pNativeData, len) != 0) len++;

            byte[] buffer = new byte[len];
            Marshal.Copy(pNativeData, buffer, 0, len);

            return Encoding.UTF8.GetString(buffer);
        }

        // Required: static instance
        private static readonly Utf8StringMarshaler _instance = new Utf8StringMarshaler();
        public static ICustomMarshaler GetInstance(string cookie) => _instance;
    }
}
