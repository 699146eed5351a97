/*
 * Thrown when the file of an image cannot be downloaded (yet): the service gives no download URL.
 */
namespace Brimeto.Ralvoria.Imaging.Sdk.Exceptions;

public class FileContentNotAvailableException(string message) : Exception(message)
{
}
