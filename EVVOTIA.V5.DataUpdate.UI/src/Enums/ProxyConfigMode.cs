/*
 * Three proxy settings modes; NONE, value 0, is the default.
 */
namespace EVVOTIA.V5.DataUpdate.UI.Enums
{
    public enum ProxyConfigMode
    {
        NONE = 0,
        AUTO = 1,
        MANUAL = 2
    }
}
