/*
 * Extension helpers that compare two items and ask whether an item value has locations.
 */
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.Utility.Extensions
{
    public static class IItemExtension
    {
        public static bool IsSameAs(this IItem item, IItem comparedItem)
        {
            // Items match only when Id, Code and SchemaType all agree.
            return item.Id == comparedItem.Id
                        && item.Code.Equals(comparedItem.Code)
                        && item.SchemaType == comparedItem.SchemaType;
        }

        public static bool HasLocations(this IItemValue item)
        {
            return item.CanApplyInstance();
        }
    }
}
