/*
 * Small collection and string helpers. They copy a sequence into an observable collection,
 * overwrite or resize a list to a single value, and parse delimited name=value text into a
 * dictionary.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace MVVMBase
{
    public static class ExtensionMethods
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            // Null input yields null rather than an empty collection.
            if (source == null) return null;
            return new ObservableCollection<T>(source);
        }

        public static void SetAll<T>(this IList<T> source, T value)
        {
            if (source == null) return;

            for(var i = 0; i < source.Count; i++ )
                source[i] = value;
        }

        /// <summary>
        /// Example: for a list of 5 items with capacity 3, the first 3 slots are overwritten and,
        /// with shrink set, the list is then trimmed to 3. A list of 1 item with capacity 3 gains 2
        /// items.
        /// </summary>
        public static void SetAll<T>(this IList<T> source, int capacity, T value, bool shrink = true)
        {
            source = source ?? new List<T>();

            var cnt = capacity - source.Count;
            for (var i = 0; i < cnt; i++)
                source.Add(value);

            for (var i = 0; i < capacity; i++)
                source[i] = value;

            if (!shrink) return;

            // cnt is negative only when the list was longer than capacity, so this loop removes
            // that many items from the end.
            for (var i = cnt; i < 0; i++)
                source.RemoveAt(source.Count - 1);
        }
        
        /// <summary>
        /// 轉成name=value型態的Dictionary
        /// </summary>
        /// <param name="source"></param>
        /// <param name="sep1">區隔不同資料的符號</param>
        /// <param name="sep2">資料內的區隔符號</param>
        /// <param name="upperCase"></param>
        /// <returns></returns>
        public static Dictionary<string, string> KeyValue2Dict(this string source, char sep1 = ';', char sep2 = '=', bool upperCase = true)
        {
            // Example: "a=1;b=2" gives A=1 and B=2. Only keys are upper-cased, and a repeated key
            // keeps its last value. A segment with no '=' is dropped, and a trailing key
            // with an empty value is not stored.
            if (source == null) return null;
            var sb = new System.Text.StringBuilder();
            var tag = "";
            var rsl = new Dictionary<string, string>();
            foreach (var ch in source)
            {
                if (ch != sep1 && ch != sep2)
                {
                    sb.Append(ch);
                    continue;
                }
                // A key separator turns the buffer into the pending key. An entry separator stores
                // the buffer only when a key is pending, so "x;a=1" drops "x".
                if (ch == sep2)
                {
                    tag = sb.ToString();
                    if (upperCase)
                        tag = tag.ToUpper();
                }
                else if (tag.Length > 0)
                {
                    rsl[tag] = sb.ToString();
                    tag = "";
                }
                // The buffer is reset after either separator.
                sb.Clear();
            }

            if (tag.Length > 0 && sb.Length > 0)
                rsl[tag] = sb.ToString();
            return rsl;
        }
    }
}
