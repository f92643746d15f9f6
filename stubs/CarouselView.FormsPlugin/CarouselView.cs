// Stands in for CarouselView.FormsPlugin: the count helper its Abstractions give, and the
// Android renderer's start-up call, which has nothing to set up here.
using System.Collections;

namespace CarouselView.FormsPlugin.Abstractions
{
    public static class EnumerableExtensions
    {
        public static int GetCount(this IEnumerable source)
        {
            if (source == null)
                return 0;
            if (source is ICollection collection)
                return collection.Count;
            var count = 0;
            foreach (var item in source)
                count++;
            return count;
        }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public class CarouselViewRenderer
    {
        public static void Init()
        {
        }
    }
}
