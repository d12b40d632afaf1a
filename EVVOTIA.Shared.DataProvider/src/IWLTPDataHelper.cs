namespace EVVOTIA.Shared.DataProvider
{
    /// <summary>Reads the parts of a vehicle's data that the add-in shows.</summary>
    public interface IWLTPDataHelper
    {
        /// <summary>The colour and trim options chosen in a vehicle's data (an item of IDataProvider.Data); null when it holds none.</summary>
        ColourAndTrimDetails GetColourAndTrimDetails(string data);
    }

    public class ColourAndTrimDetails
    {
        public string ChosenColour { get; set; }

        public string ChosenTrim { get; set; }
    }
}
