/*
 * Serves as a bindable item for make and model data. Each setter stores its value and raises
 * PropertyChanged with the property's name, so bound views refresh on every assignment, even when
 * the value is unchanged.
 */
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public class MyMakeModelData : INotifyPropertyChanged
	{
		private string _sFilter;
		public string SFilter
		{
			get => _sFilter;
			set
			{
				this._sFilter = value;
				NotifyPropertyChanged("SFilter");
			}
		}

		private string _sFullData;
		public string SFullData
		{
			get => _sFullData;
			set 
			{ 
				_sFullData = value;
				NotifyPropertyChanged("SFullData");
			}
		}

		private bool _bSelected;
		public bool BSelected
		{
			get => _bSelected;
			set 
			{ 
				_bSelected = value; 
				NotifyPropertyChanged("BSelected"); 
			}
		}

        private string _sMake;
        public string SMake
        {
            get => _sMake;
            set 
			{ 
				_sMake = value; 
				NotifyPropertyChanged("SMake"); 
			}
        }

        private string _sModel;
        public string SModel
        {
            get => _sModel;
            set 
			{ 
				_sModel = value; 
				NotifyPropertyChanged("SModel"); 
			}
        }
       

        private int _iColour;
		public int IColour
		{
			get => _iColour;
            set 
			{
				_iColour = value; 
				NotifyPropertyChanged("IColour"); 
			}
        }

        private int _iStyle;
		public int IStyle
		{
			get => _iStyle;
            set 
			{
				_iStyle = value; 
				NotifyPropertyChanged("IStyle"); 
			}
        }

		#region Notification Event

		/// <summary>
		/// The names passed in are string literals and must match the property names exactly. If
		/// they differ, bindings will not refresh.
		/// </summary>
		protected void NotifyPropertyChanged(string info)
		{
			// The event is null while nothing has subscribed.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
