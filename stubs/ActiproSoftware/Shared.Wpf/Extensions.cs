// Stand-in for the Actipro shared library: collection helpers the project calls.
using System.Collections;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/shared", "ActiproSoftware.Windows.Controls")]
[assembly: System.Windows.Markup.XmlnsPrefix("http://schemas.actiprosoftware.com/winfx/xaml/shared", "shared")]

namespace ActiproSoftware.Windows.Extensions
{
    /// <summary>Collection helpers.</summary>
    public static class ListExtensions
    {
        /// <summary>Adds each item to the collection, in order.</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
                return;
            foreach (var item in items.ToList())
                collection.Add(item);
        }

        /// <summary>Removes every item that matches; returns how many were removed.</summary>
        public static int RemoveAll<T>(this IList<T> list, Predicate<T> match)
        {
            var removed = 0;
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (match(list[i]))
                {
                    list.RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }
    }

    /// <summary>Enumerable helpers.</summary>
    public static class EnumerableExtensions
    {
        /// <summary>Returns the sequence as a list: itself when it is one, else a copy; null gives an empty list.</summary>
        public static IList TryGetList(this IEnumerable source)
        {
            if (source is IList list)
                return list;
            var copy = new ArrayList();
            if (source != null)
                foreach (var item in source)
                    copy.Add(item);
            return copy;
        }
    }
}
