/*
 * Declares a COM sphere object that exposes a license string and the sphere's position. Calls are
 * forwarded by the runtime to the COM implementation, so the managed class holds no state of its
 * own.
 */
namespace IQOPENLib
{
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("22110BDA-EAD0-4412-BD7B-E98426658B2B")]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("IQOPENLib._IiQSphereObjIfEvents\0\0")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(6)))]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class iQSphereObjIfClass : IiQLicensedInterfaceIf, iQSphereObjIf, _IiQSphereObjIfEvents_Event, IiQSphereObjIf
    {
        /// <summary>
        /// The same licence string as seen through the licensed-object interface that every SDK
        /// object shares (the caller sets it there right after creation).
        /// </summary>
        extern string IiQLicensedInterfaceIf.License
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Explicit implementation, reachable only through an IiQSphereObjIf reference, with the
        /// string marshaled as a BSTR.
        /// </summary>
        extern string IiQSphereObjIf.License
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Has the same shape as the scan object's getPosition: three double outs written by the
        /// COM side, a globalTrafo input flag, and an int result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getPosition([System.Runtime.InteropServices.OutAttribute()] out double x, [System.Runtime.InteropServices.OutAttribute()] out double y, [System.Runtime.InteropServices.OutAttribute()] out double z, [System.Runtime.InteropServices.InAttribute()] bool globalTrafo);
    }
}
