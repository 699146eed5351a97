/*
 * Error of a file upload or download to or from the storage URLs that the Imaging API hands out:
 * a network failure or a transfer that timed out.
 */
namespace Brimeto.Ralvoria.Imaging.Sdk.Exceptions;

public class FileTransferException : Exception
{
    public FileTransferException(string message, Exception? innerException = null) : base(message, innerException)
    {
    }

    internal static FileTransferException ForTimeout(Exception innerException) =>
        new("The file transfer timed out.", innerException);

    internal static FileTransferException ForTransfer(string message, Exception innerException) =>
        new(message, innerException);
}
