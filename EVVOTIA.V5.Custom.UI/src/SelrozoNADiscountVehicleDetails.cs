/*
 * Holds one vehicle's identity, price, discount and incentive for data binding, and raises
 * PropertyChanged whenever a property is set. The discount and incentive setters accept a number
 * with an optional trailing percent sign and store it re-formatted. They track success in
 * iValidVehicle, using bit 1 for the discount and bit 2 for the incentive. Both setters run in the
 * constructor, so an unparseable value makes construction throw FormatException.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace EVVOTIA.V5.Custom.UI
{
    public class SelrozoNADiscountVehicleDetails : INotifyPropertyChanged
    {
 public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given property
        /// </summary>
        /// <param name="info">Name of the changed property</param>
        private void NotifyPropertyChanged(string info)
        {
            // With no subscribers attached, the notification is simply skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public SelrozoNADiscountVehicleDetails(string sDiscount, string sIncentive, string sUID, string sMake, string sModel, string sVersionName, float price)
        {
            // Assigned through the setters, not the fields, so parsing and the validity bits
            // apply; a null value fails at value.Length instead of with FormatException.
            SDiscount = sDiscount;
            SIncentive = sIncentive;
            _sUID = sUID;
            _sMake = sMake;
            _sModel = sModel;
            _sVersionName = sVersionName;
            _price = price;
        }

        /// <summary>
        /// Bit flags: 1 is set when the last discount assignment parsed, 2 when the last incentive
        /// one did, so 3 means both are valid.
        /// </summary>
        private int _iValidVehicle;
        public int iValidVehicle
        {
            get { return _iValidVehicle; }
            set { _iValidVehicle = value; NotifyPropertyChanged("iValidVehicle"); }
        }

        private string _sDiscount;
        private string _sIncentive;

        private string _sUID;
        public string UID
        {
            get { return _sUID; }
            set { _sUID = value; NotifyPropertyChanged("UID"); }
        }

        private string _sModel;
        public string Make
        {
            get { return _sMake; }
            set { _sMake = value; NotifyPropertyChanged("Make"); }
        }

        private string _sMake;
        public string Model
        {
            get { return _sModel; }
            set { _sModel = value; NotifyPropertyChanged("Model"); }
        }

        private string _sVersionName;
        public string VersionName
        {
            get { return _sVersionName; }
            set { _sVersionName = value; NotifyPropertyChanged("VersionName"); }
        }

        private float _price;
        public float Price
        {
            get { return _price; }
            set { _price = value; NotifyPropertyChanged("Price"); }
        }

        public string SDiscount
        {
            get { return _sDiscount; }
            set
            {
                bool isPercentage = false;
                string vStr = "";
                string sSymbol = CultureInfo.CurrentCulture.NumberFormat.PercentSymbol;

                // Only the current culture's percent symbol as the last character marks a
                // percentage; it is stripped before parsing and re-appended below, and an empty
                // string skips this and then fails to parse.
                if (value.Length > 0 && value.Substring(value.Length - 1, 1) == sSymbol)
                {
                    isPercentage = true;
                    vStr = value.Substring(0, value.Length - 1);
                }
                else
                {
                    vStr = value;
                }
                float vFloat = 0;
                if (!float.TryParse(vStr, out vFloat))
                {
                    // Clears bit 1 only if it is set, so the subtraction cannot disturb bit 2; the
                    // stored discount keeps its previous value.
                    if ((iValidVehicle & 1) == 1)
                        iValidVehicle -= 1;

                    throw (new FormatException());
                }
                // Re-formatting normalizes the text, e.g. "07.50%" parses to 7.5 and is stored as
                // "7.5%" in a culture using '.' and '%'.
                _sDiscount = vFloat.ToString();
                if (isPercentage)
                {
                    _sDiscount += sSymbol;
                }
                NotifyPropertyChanged("SDiscount");
                // The bit is raised after the SDiscount notification, so iValidVehicle's own
                // notification follows it.
                if ((iValidVehicle & 1) == 0)
                    iValidVehicle += 1;
            }
        }

        public string SIncentive
        {
            get { return _sIncentive; }
            set
            {
                bool isPercentage = false;
                string vStr = "";
                string sSymbol = CultureInfo.CurrentCulture.NumberFormat.PercentSymbol;

                // Same parsing and normalizing as SDiscount, but success is tracked in bit 2.
                if (value.Length > 0 && value.Substring(value.Length - 1, 1) == sSymbol)
                {
                    isPercentage = true;
                    vStr = value.Substring(0, value.Length - 1);
                }
                else
                {
                    vStr = value;
                }
                float vFloat = 0;
                if (!float.TryParse(vStr, out vFloat))
                {
                    // Clears only bit 2 when set, leaving the discount's bit 1 as it was.
                    if ((iValidVehicle & 2) == 2)
                        iValidVehicle -= 2;

                    throw (new FormatException());
                }
                _sIncentive = vFloat.ToString();
                if (isPercentage)
                {
                    _sIncentive += sSymbol;
                }
                NotifyPropertyChanged("SIncentive");
                if ((iValidVehicle & 2) == 0)
                    iValidVehicle += 2;
            }
        }

    }
}
