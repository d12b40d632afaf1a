using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.UDV
{
    /// <summary>
    /// Class used to expose the allowed values for a SchemaElement in order to be used as prefix
    /// for the model's SchemaElements
    /// </summary>
    public class AllowedValueViewModel
    {
        protected IAllowValue _allowValue;

        protected string _value;

        /// <summary>
        /// String representing the value the prefix will have
        /// </summary>
        public string Value { get { return _value; } }

        protected AllowedValueViewModel()
        {
        }

        /// <summary>
        /// Factory method for AllowedValueViewModel fromt the Api Core
        /// </summary>
        /// <param name="allowValue">The allow value from Api Core</param>
        /// <returns></returns>
        public static AllowedValueViewModel Get(IAllowValue allowValue)
        {
            // The shown value is the whole description, with no prefix split.
            return new AllowedValueViewModel { _allowValue = allowValue, _value = allowValue.Description };
        }

        /// <summary>
        /// The argument is ignored, so this returns an instance whose Value is null.
        /// </summary>
        public static AllowedValueViewModel Get(object value)
        {
            return new AllowedValueViewModel();
        }

        /// <summary>
        /// The blank entry has a null Value and no backing allow value.
        /// </summary>
        internal static AllowedValueViewModel GetBlankValue()
        {
            return new AllowedValueViewModel();
        }
    }
}
