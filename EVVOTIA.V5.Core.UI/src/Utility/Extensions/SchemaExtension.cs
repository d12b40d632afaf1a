/*
 * Extension predicates that classify schema types and schema elements: the price checks test
 * membership in five pricing SchemaType values, and the Version, Make and Model checks compare an
 * element's Id with one fixed identifier each.
 */
using EVVOTIA.V5.Core.UI.Helper;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.Utility.Extensions
{
    public static class SchemaExtension
    {
        public static bool IsPrice(this SchemaType schemaType)
        {
            return schemaType == SchemaType.PricingExclVAT
                || schemaType == SchemaType.PlainPrice
                || schemaType == SchemaType.PricingInclVAT
                || schemaType == SchemaType.PriceNewExclVAT
                || schemaType == SchemaType.PriceNewInclVAT;
        }

        /// <summary>
        /// Repeats the SchemaType overload's test for an element; a change to the set of price
        /// types has to be made in both overloads to keep them in agreement.
        /// </summary>
        public static bool IsPrice(this ISchemaElement schemaElement)
        {
            return schemaElement.SchemaType == SchemaType.PricingExclVAT
                || schemaElement.SchemaType == SchemaType.PlainPrice
                || schemaElement.SchemaType == SchemaType.PricingInclVAT
                || schemaElement.SchemaType == SchemaType.PriceNewExclVAT
                || schemaElement.SchemaType == SchemaType.PriceNewInclVAT;
        }

        public static bool IsVersion(this ISchemaElement schemaElement)
        {
            // Version is matched by a literal Id here, not by an IDMapper constant as Make and
            // Model are.
            return schemaElement.Id == 2000101;
        }

        public static bool IsMake(this ISchemaElement schemaElement)
        {
            return schemaElement.Id == IDMapper.DEFAULT_MAKE_ID;
        }

        public static bool IsModel(this ISchemaElement schemaElement)
        {
            return schemaElement.Id == IDMapper.DEFAULT_MODEL_ID;
        }
    }
}
