/*
 * Holds the shared settings for a chart-colours tab and picks which of two view sections to show.
 * The choice depends on whether the database setting starts with "W", and the two visibility
 * strings are set to opposite values.
 */
namespace EVVOTIA.V5.Custom.UI
{
    public class BMWFSVAA_Category_ChartColoursViewModel : VATabPageViewModel
    {
        public BMWFSVAA_Category_ChartColoursViewModel(string keyHeader, BMWFSVAASettings settings) :
            base()
        {
            _header = keyHeader;
            Settings = settings;
            // An empty or null PsDatabase makes Substring throw, so the constructor needs a
            // non-empty value.
            if (Settings.PsDatabase.Substring(0, 1) == "W")
            {
                // These are Visibility names as strings. They are set only here and raise no
                // change notification.
                IsAgricultureVisible = "Visible";
                IsVisible            = "Collapsed";
            }
            else
            {
                IsAgricultureVisible = "Collapsed";
                IsVisible            = "Visible";
            }
        }

        public BMWFSVAASettings Settings { get; set; }
        public string IsAgricultureVisible { get; set; }
        public string IsVisible { get; set; }
        public override bool IsValid()
        {
            return true;
        }
    }
 }
