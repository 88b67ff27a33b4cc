/*
 * Stand-in for the maker's Talrenia.Common package (not served): copies every readable property of
 * the source onto the writable property of the target with the same name and type.
 */
namespace Talrenia.Common.Helpers
{
    public static class Reflection
    {
        public static void ReflectionCopy(object source, object target)
        {
            foreach (var from in source.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var to = target.GetType().GetProperty(from.Name);
                if (to is not null && to.CanWrite && to.PropertyType == from.PropertyType)
                    to.SetValue(target, from.GetValue(source));
            }
        }
    }
}

namespace Talrenia.Common.Extensions
{
    public static class ReflectionExtensions
    {
        public static void ReflectionCopy(this object source, object target) => Helpers.Reflection.ReflectionCopy(source, target);
    }
}
