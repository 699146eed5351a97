/*
 * Replacement for the return codes of the absent survey engine: zero is success under the three
 * names its callers use; ERROR marks a station outside the data.
 */
namespace SurvComCE
{
    public enum RETURNCODE
    {
        OK = 0,
        SUCCESS = 0,
        AH_SUCCESS = 0,
        ERROR = 1
    }
}
