/*
 * Chooses the text shown for an option: its own Description, or, when UseAlternate is set, a
 * description looked up from the option's schema values. The lookup takes the first item value of
 * schema type E10005 and reads its A10007 and A10008 attribute values. It then returns the A10008
 * entry at the index where A10007 equals the description of the A10007 allowed value "INT". If any
 * of these pieces is missing, option.Description is returned instead.
 */
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public class OptionDescriptionConverter
    {
        public bool UseAlternate { get; set; }

        public string GetDescription(IOption option)
        {
            return UseAlternate ? GetAlternateDescription(option) : option.Description;
        }

        public string GetAlternateDescription(IOption option)
        {
            var attributeValues = option.ItemValues.FirstOrDefault(x => x.Item.SchemaType == SchemaType.E10005);

            if (attributeValues != null)
            {
                var attribute = attributeValues.AttributeValues.FirstOrDefault(x => x.SchemaElement.SchemaType == SchemaType.A10007);
                var additionalDescription = attributeValues.AttributeValues.FirstOrDefault(x => x.SchemaElement.SchemaType == SchemaType.A10008);

                if (attribute != null && additionalDescription != null)
                {
                    var OPTIONNAME = attribute.SchemaElement.AllowValues.Values.FirstOrDefault(x => x.Value.ToString() == "INT");

                    if (OPTIONNAME != null)
                    {

                        // A10007 and A10008 are read as parallel lists, so index i of one picks
                        // index i of the other. Only the first matching index is used.
                        for (int i = 0; i < attribute.GetValueCount(); i++)
                        {
                            if (attribute.GetValue(i).ToString() == OPTIONNAME.Description)
                            {
                                return additionalDescription.GetValue(i).ToString();
                            }
                        }
                    }
                }
            }

            return option.Description;
        }
    }
}
