/*
 * Three severity levels for a statistics property, from fine through warning to error.
 */
namespace Brimeto.Rw.Core
{
    public enum StatisticsPropertyErrorState
    {
        AllFine,
        Warning,
        Error,
        Ok = AllFine,
        None = AllFine,
        NoError = AllFine
    }
}
