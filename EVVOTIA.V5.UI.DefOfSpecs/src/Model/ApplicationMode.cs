/*
 * Run modes are numbered from one, so a zero value names no member.
 */
namespace EVVOTIA.V5.UI.DefOfSpecs.Model
{
    public enum ApplicationMode
    {
        Standalone = 1,

        User = 2,

        Translator = 3,

        DataAdmin = 4,
    }
}
