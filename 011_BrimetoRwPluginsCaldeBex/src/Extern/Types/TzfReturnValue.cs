/*
 * Result codes of native TZF calls: zero means success and every error is negative.
 */
namespace Brimeto.Rw.Plugins.CaldeBex.Extern.Types
{
    public enum TzfReturnValue : long
    {
        Ok = 0,
        GeneralError = -1,
        InvalidFile = -2,
        CannotOpenFile = -3,
        InvalidFileVersion = -4,
        MemoryIssue = -5,
        IndexOutOfBounds = -6,
        InvalidRequest = -7,
        DataUnavailable = -8,
        InvalidHandle = -9,
        InvalidCodec = -10,
        InformationNotFound = -11
    }
}
