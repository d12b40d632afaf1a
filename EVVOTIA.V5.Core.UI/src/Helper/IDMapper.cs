/*
 * Fixed identifiers used as defaults for make, model and make group.
 */
namespace EVVOTIA.V5.Core.UI.Helper
{
    public static class IDMapper
    {
        public static readonly int DEFAULT_MAKE_ID = 111;
        public static readonly int DEFAULT_MODEL_ID = 112;
        public static readonly int DEFAULT_MAKEGROUP_ID = 117;
    }
}
