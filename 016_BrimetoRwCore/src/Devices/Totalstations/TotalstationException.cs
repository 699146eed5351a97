/*
 * An exception for instrument failures whose message comes from a fixed table of numeric error
 * codes. Constructors that take a code look the text up with GetMessage; the others keep a
 * caller-supplied message and set the code to 0. ErrorCode is written during serialization under
 * the key "ErrorCode" and read back under the same key, so both places must agree. An unknown code
 * still produces an exception whose message includes that number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using Brimeto.Rw.Core.Devices.Totalstations;

namespace Brimeto.Rw.Core.Devices.Totalstations
{
  [Serializable]
  public class TotalstationException : Exception
  {
    /// <summary>
    /// Static and read-only, shared by all instances; it is only read through GetMessage, and each
    /// code maps to exactly one message, though several codes share the same text.
    /// </summary>
    private static readonly Dictionary<int, string> ErrorMessages = new Dictionary<int, string>()
    {
      {
        100,
        "Invalid radio settings: Channel (1 to 50), ID (1 to 255)"
      },
      {
        274,
        "No valid TSM license found."
      },
      {
        340,
        "Cannot aquire Server. Wrong GUID."
      },
      {
        1000,
        "Another driver instance is already connected to the device."
      },
      {
        1001,
        "The driver can not connect to the device because it is already connected."
      },
      {
        1002,
        "A license is required before the requested device can be used."
      },
      {
        1003,
        "The device driver can not take the requested action when not connected to a device."
      },
      {
        1004,
        "The device number is not defined in the configuration file."
      },
      {
        1005,
        "Failure while trying to load the device driver for requested device. The driver DLL might be corrupted or missing."
      },
      {
        1006,
        "The loading of an unsupported device type has been requested."
      },
      {
        1007,
        "The current operation was cancelled."
      },
      {
        1008,
        "Another command is in progress."
      },
      {
        1009,
        "The current operation timed out."
      },
      {
        1010,
        "Invalid parameter."
      },
      {
        1011,
        "Function is not supported by instrument."
      },
      {
        1012,
        "No access to instrument. PIN is locked."
      },
      {
        1013,
        "No access to instrument. PUK is locked."
      },
      {
        1014,
        "No access to instrument. Instrument is locked."
      },
      {
        1015,
        "Wrong settings."
      },
      {
        1016,
        "Unable to create SNPNode - problem with SNPCom."
      },
      {
        1017,
        "Unable to register SNP - problem with SNPCom."
      },
      {
        1018,
        "Unable to find instrument - no instrument connected to PC."
      },
      {
        1019,
        "Unable to open node."
      },
      {
        1020,
        "Unable to open node."
      },
      {
        1021,
        "Unable to create LinkLayer - check communication parameter."
      },
      {
        1022,
        "Unable to create LinkLayer - check communication parameter."
      },
      {
        1023,
        "Another instance is already connected to the instrument or internal problem ."
      },
      {
        1024,
        "Another instance is already connected to the instrument."
      },
      {
        1025,
        "Unable to connect to specified serial number."
      },
      {
        1026,
        "Connection process took too long - timeout."
      },
      {
        1028,
        "Wrong/unsupported FW detected - please update the FW of the instrument."
      },
      {
        1029,
        "No access to instrument. Instrument is locked."
      },
      {
        1030,
        "The battery of the instrument is empty."
      },
      {
        1031,
        "Error while setting tolerance window."
      },
      {
        1032,
        "Error while setting instrument mode."
      },
      {
        1033,
        "Set instrument failed due to critical laser error."
      },
      {
        1034,
        "Connection failed, open port failed."
      },
      {
        1035,
        "Connection failed, port blocked."
      },
      {
        1036,
        "Function failed."
      },
      {
        1050,
        "Device not found."
      },
      {
        2000,
        "Measurement with no target."
      },
      {
        2001,
        "Target lost."
      },
      {
        2002,
        "Target not found."
      },
      {
        2003,
        "Target found, but out of tolerance window."
      },
      {
        2005,
        "Standard deviation for measurement could not be reached."
      },
      {
        16389,
        "Connecting to the instrument failed."
      },
      {
        64535,
        "Compensator out of range!"
      }
    };

    /// <summary>
    /// Code 0 marks an exception raised without an instrument code; 0 is not a key in the table.
    /// </summary>
    public TotalstationException()
      : base("Unknown error!")
    {
      this.ErrorCode = 0;
    }

    public TotalstationException(string message)
      : base(message)
    {
      this.ErrorCode = 0;
    }

    public TotalstationException(string message, Exception innerException)
      : base(message, innerException)
    {
      this.ErrorCode = 0;
    }

    /// <summary>
    /// The message is resolved before the base constructor runs, so GetMessage must be static and
    /// must not use instance state.
    /// </summary>
    public TotalstationException(int errorCode)
      : base(TotalstationException.GetMessage(errorCode))
    {
      this.ErrorCode = errorCode;
    }

    /// <summary>
    /// Same lookup as the code-only constructor, with the triggering exception kept as the inner
    /// exception.
    /// </summary>
    public TotalstationException(int errorCode, Exception innerException)
      : base(TotalstationException.GetMessage(errorCode), innerException)
    {
      this.ErrorCode = errorCode;
    }

    public int ErrorCode { get; }

    private static string GetMessage(int errorCode)
    {
      string str;
      // A missing code falls back to a formatted text, e.g. code 42 gives "Unknown error (42)!",
      // so this method never returns null.
      return !TotalstationException.ErrorMessages.TryGetValue(errorCode, out str) ? string.Format("Unknown error ({0})!", errorCode) : str;
    }

    /// <summary>
    /// Reads back the value GetObjectData stores; if info is null, ErrorCode keeps its default of
    /// 0.
    /// </summary>
    protected TotalstationException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      if (info == null)
        return;
      this.ErrorCode = info.GetInt32("ErrorCode");
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if (info == null)
        throw new ArgumentNullException(nameof (info));
      // The code is added before the base data, under the key the serialization constructor reads.
      info.AddValue("ErrorCode", this.ErrorCode);
      base.GetObjectData(info, context);
    }
  }
}
