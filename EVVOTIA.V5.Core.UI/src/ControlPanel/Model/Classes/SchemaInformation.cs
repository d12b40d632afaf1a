/*
 * Describes one schema attribute as a selectable row: its name, numeric id, data type code and a
 * selection flag, each raising PropertyChanged after its field is set. The selection setter reads
 * the current id, so SchemaId must be assigned before SelectSelectionC for its rule to apply.
 */
using System;
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public class SchemaInformation : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Occur when Property of list item gets changed.
        /// </summary>
        /// <param name="info"></param>
        protected void NotifyPropertyChanged(string info)
        {
            // Raising only when a handler exists avoids a null-reference call on a row nobody has
            // subscribed to.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
               
            }
        }

        #endregion
       
        #region Variables

        string _AttributeName;       
        int schemaId;
        bool _SelectSelection;
        int dataType;

        #endregion
       
        #region Properties
        public bool SelectSelectionC
        {
            get
            {
                return this._SelectSelection;
            }
            set
            {
                // The flag is reset first, so for an id of 109 any assignment, even true, leaves
                // it false; with SchemaId 109, setting true stores false yet still raises the
                // event, while with SchemaId 5 it stores true.
                this._SelectSelection = false;
                if(this.schemaId!=109)
                    this._SelectSelection = value;
                NotifyPropertyChanged("SelectSelectionC");
            }
        }
        /// <summary>
        /// Attribute Name
        /// </summary>
        public string AttributeName
        {
            get
            {
                return this._AttributeName;
            }
            set
            {
                this._AttributeName = value;
                NotifyPropertyChanged("AttributeName");
            }
        }
        /// <summary>
        /// Schema Id
        /// </summary>
        public int SchemaId
        {
            get
            {
                return this.schemaId;
            }
            set
            {
                this.schemaId = value;
                NotifyPropertyChanged("SchemaId");

            }
        }
        /// <summary>
        /// Data Type for the schema elements
        /// </summary>
        public int DataType
        {
            get { return dataType; }
            set { dataType = value;
            NotifyPropertyChanged("DataType");

            }
        }
        #endregion
    }
}
