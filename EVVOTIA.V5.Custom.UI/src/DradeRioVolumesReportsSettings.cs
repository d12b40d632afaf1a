/*
 * Holds report options: three report toggles, a currency string and two decimal counts. Each
 * setter raises PropertyChanged under the property's exact name. Copy and the copy constructor
 * move values from another instance by reading its backing fields and assigning through this
 * instance's setters, so listeners receive one event per option.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    [ComVisibleAttribute(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DradeRioVolumesReportsSettings : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Protected, so a derived class can raise notifications for its own properties through the
        /// same event.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }       
        
        /// <summary>
        /// Leaves the toggles false, both decimal counts 0 and psCurrency null until set.
        /// </summary>
        public DradeRioVolumesReportsSettings()
        {
        }

        /// <summary>
        /// Delegates to Copy; a freshly built instance has no subscribers yet, so the six
        /// notifications reach no one.
        /// </summary>
        public DradeRioVolumesReportsSettings(DradeRioVolumesReportsSettings settings)
        {
            Copy(settings);
        }

        /// <summary>
        /// Assigns through the setters in declaration order, so attached listeners get six events
        /// even for unchanged values; for example, copying piPriceDecimals 2 over 2 still raises
        /// "piPriceDecimals". A null argument throws NullReferenceException on the first read.
        /// </summary>
        public void Copy(DradeRioVolumesReportsSettings settings)
        {
            pbPriceEvolutionReport = settings._pbPriceEvolutionReport;
            pbTransactionPriceEvolutionReport = settings._pbTransactionPriceEvolutionReport;
            pbTendencePerVersionReport = settings._pbTendencePerVersionReport;
            psCurrency = settings._psCurrency;
            piPriceDecimals = settings._piPriceDecimals;
            piPercentageDecimals = settings._piPercentageDecimals;
        }

        public bool pbPriceEvolutionReport { get { return _pbPriceEvolutionReport; } set { _pbPriceEvolutionReport = value; NotifyPropertyChanged("pbPriceEvolutionReport"); } }
        public bool pbTransactionPriceEvolutionReport { get { return _pbTransactionPriceEvolutionReport; } set { _pbTransactionPriceEvolutionReport = value; NotifyPropertyChanged("pbTransactionPriceEvolutionReport"); } }
        public bool pbTendencePerVersionReport { get { return _pbTendencePerVersionReport; } set { _pbTendencePerVersionReport = value; NotifyPropertyChanged("pbTendencePerVersionReport"); } }
        public string psCurrency { get { return _psCurrency; } set { _psCurrency = value; NotifyPropertyChanged("psCurrency"); } }
        /// <summary>
        /// No bounds are enforced; any int, including negatives, is stored and announced.
        /// </summary>
        public int piPriceDecimals { get { return _piPriceDecimals; } set { _piPriceDecimals = value; NotifyPropertyChanged("piPriceDecimals"); } }
        public int piPercentageDecimals { get { return _piPercentageDecimals; } set { _piPercentageDecimals = value; NotifyPropertyChanged("piPercentageDecimals"); } }

        private bool _pbPriceEvolutionReport;
        private bool _pbTransactionPriceEvolutionReport;
        private bool _pbTendencePerVersionReport;
        private string _psCurrency;
        private int _piPriceDecimals;
        private int _piPercentageDecimals;
    }
}
