/*
 * Keeps one vehicle's index and a string-keyed dictionary of values, and raises PropertyChanged
 * when the index is assigned so that bound views can refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
namespace EVVOTIA.V5.Custom.UI
{
	public class VehicleData : INotifyPropertyChanged
	{
		private int _iIndex;
		public int iIndex
		{
			get { return _iIndex; }
			// Notifies on every assignment, even when the value is unchanged.
			set { _iIndex = value; NotifyPropertyChanged("iIndex"); }
		}

		private Dictionary<string, object> _Data_latest_copy;
		public Dictionary<string, object> Data
		{
			get { return _Data_latest_copy; }
			// Only this class can replace the dictionary, and adding or changing its entries
			// raises no notification.
			private set { _Data_latest_copy = value; }
		}

		#region INotifyPropertyChange
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}
		#endregion

		public VehicleData(int Index)
		{
            
			// No handler can be attached yet, so this assignment notifies no one.
			iIndex = Index;
			Data = new Dictionary<string, object>();
		}
	}
}
