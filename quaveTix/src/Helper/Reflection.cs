/*
 * Copies property values from one object to another by matching property names. A property is
 * copied only if the source can read it, the destination has a same-named instance setter that is
 * not private, and the types are assignable. Null source values are skipped, so the destination
 * keeps its existing value; a null source or destination throws.
 */
using System;
using System.Linq;
using Xamarin.Essentials;

namespace quaveTix.Helper
{
    public static class Reflection
    {
        public static void CopyProperties(this object source, object destination)
        {
            if (source == null || destination == null)
            {
                throw new Exception("Source or/and Destination Objects are null");
            }

            var typeDest = destination.GetType();
            var typeSrc = source.GetType();

            // Protected and internal setters also qualify, because GetSetMethod(true) returns
            // non-public setters and only private ones are filtered out.
            var results = from srcProp in typeSrc.GetProperties()
                          let targetProperty = typeDest.GetProperty(srcProp.Name)
                          where srcProp.CanRead
                          && targetProperty != null
                          && (targetProperty.GetSetMethod(true) != null && !targetProperty.GetSetMethod(true).IsPrivate)
                          && ((targetProperty.GetSetMethod(true).Attributes & System.Reflection.MethodAttributes.Static) == 0)
                          && targetProperty.PropertyType.IsAssignableFrom(srcProp.PropertyType)
                          select new { sourceProperty = srcProp, targetProperty = targetProperty };
            foreach (var props in results)
            {
                if (props.sourceProperty.GetValue(source, null) != null)
                {
                    props.targetProperty.SetValue(destination, props.sourceProperty.GetValue(source, null), null);
                }
            }
        }
    }

}
