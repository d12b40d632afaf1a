/*
 * Holds five dialog settings (a title, two default strings and two integer indexes) as a bindable
 * object that is also exposed to COM. Each setter stores its value, then calls
 * NotifyPropertyChanged with the property's own name so that WPF bindings re-read that property.
 * The event fires on every assignment, even when the new value equals the old one.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// AutoDual has COM generate a class interface that exposes the public members to both
    /// late-bound (dispatch) and early-bound (vtable) callers.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisibleAttribute(true)]
    public class ZalvirioProductIndexReportSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when a handler is attached. The string must match the property
        /// name exactly, because bindings use it to find which property changed.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private string _sDialogTitle;
        public string sDialogTitle
        {
            get { return _sDialogTitle; }
            set { _sDialogTitle = value; NotifyPropertyChanged("sDialogTitle"); }
        }

        private string _PsDefaultCurrencyCode;
        public string PsDefaultCurrencyCode
        {
            get { return _PsDefaultCurrencyCode; }
            set { _PsDefaultCurrencyCode = value; NotifyPropertyChanged("PsDefaultCurrencyCode"); }
        }

        private string _PsDefaultValueSet;
        public string PsDefaultValueSet
        {
            get { return _PsDefaultValueSet; }
            set { _PsDefaultValueSet = value; NotifyPropertyChanged("PsDefaultValueSet"); }
        }

        private int _PiValueSetSheetNameIndex;
        public int PiValueSetSheetNameIndex
        {
            get { return _PiValueSetSheetNameIndex; }
            set { _PiValueSetSheetNameIndex = value; NotifyPropertyChanged("PiValueSetSheetNameIndex"); }
        }

        private int _PiValueSetCurrencyIndex;
        public int PiValueSetCurrencyIndex
        {
            get { return _PiValueSetCurrencyIndex; }
            set { _PiValueSetCurrencyIndex = value; NotifyPropertyChanged("PiValueSetCurrencyIndex"); }
        }
    }
}
