/*
 * Copies property values by name from one object to another using reflection, and returns the
 * target so calls can be chained.
 */
namespace CyveTix.App.Helpers
{
    public static class Extensions
    {
        public static T CopyFrom<T>(this T toObject, object fromObject)
        {
            var fromType = fromObject.GetType();
            var propsTo =  toObject.GetType().GetProperties();
            foreach(var prop in propsTo)
            {
                var propFrom = fromType.GetProperty(prop.Name);
                if(propFrom != null)
                {
                    var propType = propFrom.PropertyType.UnderlyingSystemType;
                    // Read-only target properties are skipped, as are properties whose source type
                    // is not assignable, e.g. an int source going into a string target.
                    if (prop.CanWrite && prop.PropertyType.UnderlyingSystemType.IsAssignableFrom(propType))
                    {
                        var value = propFrom.GetValue(fromObject, null);
                        prop.SetValue(toObject, value, null);
                    }
                    
                }
            }

            return toObject;
        }
    }
}
