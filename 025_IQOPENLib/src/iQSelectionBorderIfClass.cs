/*
 * Declares a COM selection-border object whose members the runtime forwards to the COM
 * implementation. A border is built by adding row and col pairs, can be emptied with clearPoints,
 * and is acted on by apply. None of these calls returns a status value. Any failure reported by
 * the COM call therefore reaches the caller as a runtime exception rather than a return code.
 */
namespace IQOPENLib
{
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("4E4D0926-8CF7-4ECA-8198-0417D8B6CDE9")]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("IQOPENLib._IiQSelectionBorderIfEvents\0\0")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(6)))]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class iQSelectionBorderIfClass : IiQLicensedInterfaceIf, iQSelectionBorderIf, _IiQSelectionBorderIfEvents_Event, IiQSelectionBorderIf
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
        /// Explicit implementation, so it is reachable only through an IiQSelectionBorderIf
        /// reference. The value is passed as a BSTR.
        /// </summary>
        extern string IiQSelectionBorderIf.License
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
        /// Takes the grid position as row then col, the same order the scan object's point methods
        /// use.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void addPoint([System.Runtime.InteropServices.InAttribute()] int row, [System.Runtime.InteropServices.InAttribute()] int col);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void clearPoints();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void apply();
    }
}
