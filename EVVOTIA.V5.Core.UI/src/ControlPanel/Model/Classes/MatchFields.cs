/*
 * Plain data holder pairing a specs ID and a volumes ID with a name.
 */
namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public class MatchFields
    {
        public long SpecsID;
        public long VolsID;
        public string Name;
    }
}
