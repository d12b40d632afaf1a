using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    /// <summary>
    /// One attribute row of a price schema for pricing setup screens. The int members start at 0
    /// and the strings at null until set, and no setter validates its value.
    /// </summary>
    public class PriceSchemaInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed in must match the property name exactly; listeners that key on the name
        /// would miss a change reported under another spelling.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null, and invoking it would throw a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        private string priceValueDesc;
        /// <summary>
        /// Gets or sets the price value description.
        /// </summary>
        /// <value>
        /// The price value description.
        /// </value>
        public string PriceValueDesc
        {
            get { return priceValueDesc; }
            set
            {
                // Every setter raises the event on each assignment, even when the value is
                // unchanged.
                priceValueDesc = value;
                // This literal must be updated if the property is renamed.
                NotifyPropertyChanged("PriceValueDesc");
            }
        }

        private string _AttributeName;
        /// <summary>
        /// Gets or sets the name of the attribute.
        /// </summary>
        /// <value>
        /// The name of the attribute.
        /// </value>
        public string AttributeName
        {
            get { return _AttributeName; }
            set
            {
                _AttributeName = value;
                NotifyPropertyChanged("AttributeName");
            }
        }
        private int schemaId;
        /// <summary>
        /// Gets or sets the schema identifier.
        /// </summary>
        /// <value>
        /// The schema identifier.
        /// </value>
        public int SchemaId
        {
            get { return schemaId; }
            set
            {
                schemaId = value;
                NotifyPropertyChanged("SchemaId");
            }
        }
        private int optionPriceSchemaID;
        /// <summary>
        /// Gets or sets the option price schema identifier.
        /// </summary>
        /// <value>
        /// The option price schema identifier.
        /// </value>
        public int OptionPriceSchemaID
        {
            get { return optionPriceSchemaID; }
            set
            {
                optionPriceSchemaID = value;
                NotifyPropertyChanged("OptionPriceSchemaID");
            }
        }
        private int dataType;
        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        /// <value>
        /// The type of the data.
        /// </value>
        public int DataType
        {
            get { return dataType; }
            set
            {
                dataType = value;
                NotifyPropertyChanged("DataType");
            }
        }
        private int sortOrder;
        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        /// <value>
        /// The sort order.
        /// </value>
        public int SortOrder
        {
            get { return sortOrder; }
            set
            {
                sortOrder = value;
                NotifyPropertyChanged("SortOrder");
            }
        }
    }
}
