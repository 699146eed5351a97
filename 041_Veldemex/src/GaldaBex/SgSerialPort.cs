using System.Runtime.InteropServices;

namespace GaldaBex
{
    /// <summary>
    /// Communication protocol static class for hardware communication
    /// <para>需注意其方法不支援中文和其他亂碼.</para>
    /// </summary>
    public static class SgSerialPort
    {
        /// <summary>
        /// Open Serial Port
        /// </summary>
        /// <param name="com">COM port name</param>
        /// <param name="baud">Set Baud rate</param>
        /// <param name="bytesize">Set Data Size</param>
        /// <param name="parity">Set Parity bit</param>
        /// <param name="stopbits">Set Stop bit</param>
        /// <returns>
        /// TRUE:  Open Serial Port successfully<br></br>
        /// FALSE: Open Serial Port failed
        /// </returns>
        [DllImport("sgserialport.dll")]
        public static extern int Open(int com, int baud, int bytesize, int parity, int stopbits);

        /// <summary>
        /// Close Serial Port
        /// </summary>
        /// <returns>
        /// TRUE: success
        /// FALSE: fail
        /// </returns>
        [DllImport("sgserialport.dll")]
        public static extern int Close();

        /// <summary>
        /// Is Serial Port Open
        /// </summary>
        /// <returns>
        /// TRUE: successfully<br></br>
        /// FALSE : failed
        /// </returns>
        [DllImport("sgserialport.dll")]
        public static extern bool IsOpen();

        /// <summary>
        /// Reading string from serial port with event.
        /// </summary>
        /// <param name="cache">string of data</param>
        /// <returns>count of bytes readed</returns>
        [DllImport("sgserialport.dll")]
        public static extern int Read(byte[] cache, int maxLength);

        /// <summary>
        /// Reading values from serial port with event.
        /// </summary>
        /// <param name="arr">values of data</param>
        /// <returns>count of values readed</returns>
        [DllImport("sgserialport.dll")]
        public static extern int ReadVal(int[] arr, int maxLength);

        /// <summary>
        /// Write data to serial port.
        /// </summary>
        /// <param name="write">string of data</param>
        /// <param name="length">string length</param>
        /// <returns>counts of bytes written</returns>
        [DllImport("sgserialport.dll")]
        public static extern int Write(byte[] write, int length);

        /// <summary>
        /// Flush the Read and Write buffer relative pointer.
        /// </summary>
        /// <returns>TRUE: success;FALSE:failed.</returns>
        [DllImport("sgserialport.dll")]
        public static extern int Flush();

    }
}
