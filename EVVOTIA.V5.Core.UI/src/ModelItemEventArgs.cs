using System;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Describes an event that is raised when a model is selected or deselected
    /// </summary>
    public class ModelItemEventArgs : EventArgs
    {
        /// <summary>
        /// Whether the model was selected or deselected
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// The model ID of the model that was selected / deselected
        /// </summary>
        private string _modelId;

        /// <summary>
        /// The make ID of the model that was selected / deselected
        /// </summary>
        private string _makeId;

        /// <summary>
        /// The country EVVOTIA code of the model that was selected / deselected
        /// </summary>
        private string _countryEvvotiaCode;

        /// <summary>
        /// Instantiates a new instance of the ModelItemEventArgs class
        /// </summary>
        /// <param name="modelId">The ID of the involved model</param>
        /// <param name="isSelected">Whether the model was selected or deselected</param>
        public ModelItemEventArgs(string modelId, string makeId, string countryEvvotiaCode, bool isSelected)
        {
            // The values are stored once and exposed read-only, so a handler sees the selection
            // state as it was when the event was raised.
            _modelId = modelId;
            _makeId = makeId;
            _countryEvvotiaCode = countryEvvotiaCode;
            _isSelected = isSelected;
        }

        /// <summary>
        /// Gets the model's ID
        /// </summary>
        public string ModelId
        {
            get
            {
                return _modelId;
            }
        }

        /// <summary>
        /// Make ID of the model that changed, as passed in by the raiser.
        /// </summary>
        public string MakeId
        {
            get
            {
                return _makeId;
            }
        }

        /// <summary>
        /// Country code of the model that changed, as passed in by the raiser.
        /// </summary>
        public string CountryEvvotiaCode
        {
            get
            {
                return _countryEvvotiaCode;
            }
        }

        /// <summary>
        /// Gets whether the model was selected or not
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
        }

    }
}
