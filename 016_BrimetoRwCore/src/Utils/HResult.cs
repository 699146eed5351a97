/*
 * Holds a 32-bit HRESULT, taken from an exception or a raw number, and exposes its fields through
 * masks: S reads bit 31, R, C, N and X read the next four bits down, Facility reads the 11 bits
 * from 16 to 26 and Code reads the low 16 bits. The value is fixed at construction and only masked
 * and shifted. For negative values the shift fills the top with ones, which the Facility mask
 * discards.
 */
using System;
using System.Diagnostics;

namespace Brimeto.Rw.Core.Utils
{
    /// <summary>
    /// gets the code and facility from any exception
    /// </summary>
    [DebuggerDisplay("Code={Code} (Facility={Facility})")]
    public readonly struct HResult
    {
        // HResult are only bit fields, we never perform any arithmetic operations with them.
        // Therefore, we use and int backing field instead of uint for no particular reason.
        readonly int _hresult;

        /// <summary>
        /// creates hresult from exception
        /// </summary>
        public static HResult FromException(Exception exception)
        {
            return new HResult(exception);
        }

        /// <summary>
        /// creates hresult from exception
        /// </summary>
        public HResult(Exception exception)
        {
            // A null exception yields 0, so every flag reads false and Facility and Code are both
            // 0.
            _hresult = exception?.HResult ?? 0;
        }

        /// <summary>
        /// creates hresult from int
        /// </summary>
        public HResult(int hresult)
        {
            _hresult = hresult;
        }

        /// <summary>
        /// creates hresult from uint
        /// </summary>
        public HResult(uint hresult)
        {
            // The default unchecked cast keeps the bit pattern, so a uint with bit 31 set becomes
            // a negative int for which S still reads true.
            _hresult = (int)hresult;
        }

        /// <summary>
        /// Severity Success (<see cref="S"/>) or Failure (<see cref="F"/>). 
        /// </summary>
        public bool S => ( _hresult & 0x80000000 ) != 0;

        /// <summary>
        ///  internal Microsoft use only (<see cref="R"/>).
        ///  Reserved (<see cref="R"/>).
        /// </summary>
        public bool R => ( _hresult & 0x40000000 ) != 0;

        /// <summary>
        ///  The Customer bit: Customers may use this bit to differentiate their values from Microsoft values.
        /// </summary>
        public bool C => ( _hresult & 0x20000000 ) != 0;

        /// <summary>
        ///  Reserved should be false. Microsoft internal failures set this bit.
        /// </summary>
        public bool N => ( _hresult & 0x10000000 ) != 0;

        /// <summary>
        ///  Reserved should be false. A non-zero value for the Reserved field, SUCCEEDED(res) equals TRUE and FAILED(res) equals FALSE.
        /// </summary>
        public bool X => ( _hresult & 0x08000000 ) != 0;

        /// <summary>
        ///  The Facility field maps error codes to a particular API area. Some system facilities are FACILITY_ITF or FACILITY_WIN32.
        /// </summary>
        public int Facility => ( _hresult >> 16 ) & 0x7FF;

        /// <summary>
        ///  The Code field maps out known errors returned by the routine.
        /// </summary>
        public int Code => _hresult & 0xFFFF;
    }
}
