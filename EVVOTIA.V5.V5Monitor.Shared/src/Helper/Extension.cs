using System.Reflection;


namespace EVVOTIA.V5.V5Monitor.Shared.Helper
{
    public static class Extension
    {
        /// <summary>
        /// Copy all source class properties into destination class properties where they have matching properties.
        /// It ignores properties with different types and properties which does not have set method.
        /// </summary>
        public static void CopyPropertyValues<T>(this T destination, T source)
        {
            var destinationProperties = destination.GetType().GetProperties();
            var sourceProperties = source.GetType().GetProperties();
            foreach (var sourceProperty in sourceProperties)
            {
                foreach (var destProperty in destinationProperties)
                {
                    if (destProperty.Name == sourceProperty.Name && sourceProperty.CanWrite && destProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                    {
                        destProperty.SetValue(destination, sourceProperty.GetValue(source, new object[] { }), new object[] { });
                        break;
                    }
                }
            }
        }
    }
}
