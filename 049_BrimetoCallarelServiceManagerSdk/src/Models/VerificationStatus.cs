/*
 * Internal lifecycle of a verification run, from NotStarted, the default value, through InProgress
 * to Succeeded or Failed.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

internal enum VerificationStatus
{
    NotStarted,
    InProgress,
    Succeeded,
    Failed
}
