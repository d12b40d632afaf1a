/*
 * Holds one integer setting, piPriceType, and raises PropertyChanged after each assignment so data
 * bindings or other listeners see the new value. The class is exposed to COM through an AutoDual
 * class interface built from its public members.
 */
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Gap Chart Settings
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class MelvirixGapChartSettings : System.ComponentModel.INotifyPropertyChanged
    {
        #region Public Methods
        // Create the OnPropertyChanged method to raise the event
        /// <summary>
        /// property change method
        /// </summary>
        /// <param name="info">notify information</param>
        protected void NotifyPropertyChanged(string info)
        {
            // Protected, unlike the sibling classes, so a derived class can raise the event for
            // its own properties; with no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
        private int _piPriceType;
        public int piPriceType
        {
            get
            {
                return _piPriceType;
            }
            set
            {
                this._piPriceType = value;
                this.NotifyPropertyChanged("piPriceType");
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion Public Methods
    }
}
