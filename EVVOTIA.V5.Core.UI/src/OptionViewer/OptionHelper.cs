/*
 * Extension method that maps an option to a category name for display. Type_C options are sorted
 * by particular schema element ids among their item values; other options use the code of the
 * first item value whose item has a parent. Any exception during the lookup is logged as a warning
 * and the localized "Other" text is returned.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.Languages;
using log4net;
using System;
using System.Linq;
using System.Reflection;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public static class OptionHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string GetCategory(this IOption option)
        {
            // Worked out before the try block so the same fallback is available after an
            // exception.
            string OtherCategory = LanguageManager.GetLanguageString("KeyOther");

            try
            {
                if (option.Type == OptionType.Type_C)
                {
                    // The checks run in order colour, trim, fascia, so an option with both colour
                    // and trim elements is put under Colour.
                    if (option.ItemValues.Any(
                            i => i.SchemaElement.Id == 31101 /* BasicColour */))
                    {
                        return LanguageManager.GetLanguageString("KeyColour");
                    }

                    if (option.ItemValues.Any(
                            i => i.SchemaElement.Id == 33901 /* BasicTrim */))
                    {
                        return LanguageManager.GetLanguageString("KeyTrim");
                    }

                    if (option.ItemValues.Any(
                            i => i.SchemaElement.Id == 30801 /* BasicFascia */))
                    {
                        return LanguageManager.GetLanguageString("KeyFascia");
                    }

                    // A Type_C option with none of the three ids gets Other without the parent
                    // check below.
                    return OtherCategory;
                }

                var itemValueWithParent = option.ItemValues.FirstOrDefault(i => i.Item.Parent != null);

                if (itemValueWithParent != null)
                {
                    // The parent's code is returned as is, not passed through the language manager
                    // like the other categories.
                    return itemValueWithParent.Item.Parent.Code;
                }
            }
            catch (Exception x)
            {
                // For example, a null ItemValues makes Any throw, and the option then falls into
                // Other.
                Log.Warn("Failed to find category for the option: " + option.Code, x);
            }

            return OtherCategory;
        }


    }
}
