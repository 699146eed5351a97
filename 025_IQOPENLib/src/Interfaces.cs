/*
 * The interfaces of the vendor .fls reading SDK that the coclasses here and the callers in 022 and
 * 034 name, written by hand from those callers (the vendor type library is absent). They carry the
 * members the callers use; the interface ids of the vendor server are not known here, so the
 * interfaces are plain managed interfaces without ComImport.
 */
namespace IQOPENLib
{
    /// <summary>
    /// Every licensed SDK object takes its runtime licence string through this property right after
    /// creation; an object whose licence is refused does no work.
    /// </summary>
    public interface IiQLicensedInterfaceIf
    {
        string License { get; set; }
    }

    /// <summary>
    /// The library object: loads one .fls scan file and reads its scans column by column.
    /// Methods returning int report 0 on success and a negative error code otherwise.
    /// </summary>
    public interface IiQLibIf : IiQLicensedInterfaceIf
    {
        string getLibVersion();
        string BuildType { get; }
        int load(string fileName);
        int unloadScan();
        int getNumScans();
        int getScanNumCols(int scan);
        int getScanNumRows(int scan);
        bool HorizontalAnglesValid { get; }
        /// <summary>Reflections as 11-bit values (0..2047) instead of 8-bit ones.</summary>
        bool HiResReflection { get; set; }
        /// <summary>
        /// Cartesian points (x, y, z per row) and reflections of one column, with the times of its
        /// first and last point.
        /// </summary>
        int getXYZScanLine(int scan, int col, int numRows, out double[] xyz, out int[] reflections, out long tFirst, out long tLast);
        int getTriggerTimes(int scan, out long[] times);
    }

    public interface IiQScanObjIf : IiQLicensedInterfaceIf
    {
        new string License { get; set; }
    }

    public interface IiQSelectionBorderIf : IiQLicensedInterfaceIf
    {
        new string License { get; set; }
    }

    public interface IiQSphereObjIf : IiQLicensedInterfaceIf
    {
        new string License { get; set; }
    }

    public interface _IiQScanObjIfEvents_Event { }
    public interface _IiQSelectionBorderIfEvents_Event { }
    public interface _IiQSphereObjIfEvents_Event { }

    public interface iQScanObjIf : IiQScanObjIf, _IiQScanObjIfEvents_Event { }
    public interface iQSelectionBorderIf : IiQSelectionBorderIf, _IiQSelectionBorderIfEvents_Event { }
    public interface iQSphereObjIf : IiQSphereObjIf, _IiQSphereObjIfEvents_Event { }

    public interface IFAROScanAnglesIf { }
    public interface IiQObjectIf { }
    public interface IiQAttributeIf { }
}
