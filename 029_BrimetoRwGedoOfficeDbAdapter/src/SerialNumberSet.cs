/*
 * Read-only value that keeps three serial numbers together so they travel as one unit.
 */
namespace Brimeto.Rw.GedoOffice.DbAdapter;

/// <summary>SerialNumberSet</summary>
public struct SerialNumberSet {

    public readonly string LitefSerialNumber;
    public readonly string ImuSerialNumber;
    public readonly string TrolleySerialNumber;

    /// <summary>
    /// Stores each argument unchanged; nothing checks for null or empty strings.
    /// </summary>
    public SerialNumberSet(string litefSerialNumber, string imuSerialNumber, string trolleySerialNumber) {
        LitefSerialNumber = litefSerialNumber;
        ImuSerialNumber = imuSerialNumber;
        TrolleySerialNumber = trolleySerialNumber;
    }

}
