/*
 * Holds one vehicle row for the gap chart: an index and a string-keyed dictionary of values of any
 * type, raising PropertyChanged whenever the index is set.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System;

namespace EVVOTIA.V5.Custom.UI
{
     public class MelvirixGapChartVehicleData
    {
        private int _iIndex;

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region INOTIFY PROPERTY CHANGED METHODS

        /// <param name="info">The info.</param>
        private void NotifyPropertyChanged(String info)
        {
            // Raising is skipped when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region CONSTRUCTOR
        public MelvirixGapChartVehicleData(int Index)
        {
            // Going through the property raises PropertyChanged here too, but no handler can be
            // attached yet, so nothing receives it.
            iIndex = Index;
            Data = new Dictionary<string, object>();
        }

        #endregion

        #region PUBLIC
            /// <summary>
            /// Index of the property
            /// </summary>
            public int iIndex
            {
                get
                {
                    return _iIndex;
                }
                set
                {
                    _iIndex = value;
                    NotifyPropertyChanged("iIndex");
                }
            }
            /// <summary>
            /// The private setter is used only by the constructor, so callers fill this one
            /// dictionary in place.
            /// </summary>
            public Dictionary<string, object> Data { get; private set; }

        #endregion PUBLIC
    }
}
