/*
 * Records a diagnostic error with its code, its message and the local time it was created.
 * Fatality comes from the code's numeric value: below 50 is fatal, so code 49 is fatal and 50 is
 * not. ToString prints the time in sortable form and marks fatal entries.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.IMU.Models.Diagnostics
{
    public class Error
    {
        public Error(ErrorCode errorCode, string message)
        {
            Timestamp = DateTimeOffset.Now;
            ErrorCode = errorCode;
            Message = message;
            IsFatal = (int)errorCode < 50;
        }

        public DateTimeOffset Timestamp { get; set; }

        public ErrorCode ErrorCode { get; set; }

        public bool IsFatal { get; set; }

        public string Message { get; set; }

        public override string ToString()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, "[{0:s}]{1} {2} {3}", Timestamp, IsFatal ? " FATAL" : string.Empty, ErrorCode, Message);
        }
    }
}
