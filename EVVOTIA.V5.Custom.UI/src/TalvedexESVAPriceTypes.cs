using System.ComponentModel;
using System.Resources;
using System.Runtime.InteropServices;
using System;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// This Class contains the PriceType and PriceIndex.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class TalvedexESVAPriceTypes : INotifyPropertyChanged
    {
        /// <summary>
        /// Property Change Event Handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify Property Changed.
        /// </summary>
        /// <param name="info"></param>
        protected void NotifyPropertyChanged(String info)
        {
            //check if subscriber is exist then Notify event
            if (PropertyChanged != null)
            {
                // Handlers run synchronously on the setter's thread before the setter returns.
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// This property stores the Price Type.   
        /// </summary>
        public string PriceType
        {
            // Public members form the AutoDual COM interface, so renaming or reordering them
            // changes that interface for COM clients.
            get
            {
                return _PriceType;
            }
            set
            {
                _PriceType = value;
                // Raised on every set, even when the value is unchanged. The string must match the
                // property name, or bindings do not refresh.
                NotifyPropertyChanged("PriceType");
            }
        }
        private string _PriceType;
        /// <summary>
        /// This property stores the Price Type Index.   
        /// </summary>
        public int PriceIndex
        {
            get
            {
                return _PriceIndex;
            }
            set
            {
                _PriceIndex = value;
                NotifyPropertyChanged("PriceIndex");
            }
        }
        private int _PriceIndex;
    }
}
