/*
 * Kinds of non-fatal move warning; the only kind is a failed source deletion.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Enumerations;

public enum MoveWarningType
{
    SourceDeletionFailed
}
