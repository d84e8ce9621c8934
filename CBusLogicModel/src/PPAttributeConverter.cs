using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CBusLogicModel
{
    /// <summary>
    /// Converts a parameter value between C-Gate's text and the items a view shows. A value with
    /// several items (e.g. one per channel) holds them separated by commas.
    /// The default converter gives the items as strings; the bool converter gives bools and
    /// writes "1"/"0" (it reads "1", "true", "0", "false" and an empty item as false).
    /// </summary>
    public class PPAttributeConverter
    {
        public const char Separator = ',';

        private readonly Func<string, object> toUI;
        private readonly Func<object, string> toModel;

        protected PPAttributeConverter(Func<string, object> toUI, Func<object, string> toModel)
        {
            this.toUI = toUI;
            this.toModel = toModel;
        }

        public static PPAttributeConverter GetDefaultConverter()
        {
            return new PPAttributeConverter(item => item,
                value => Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
        }

        public static PPAttributeConverter GetBoolConverter()
        {
            return new PPAttributeConverter(item => ParseBool(item), value => ToBool(value) ? "1" : "0");
        }

        public List<object> ConvertToUI(PPAttribute attr)
        {
            if (attr == null) throw new ArgumentNullException("attr");
            if (string.IsNullOrEmpty(attr.Value))
                return new List<object>();
            return attr.Value.Split(Separator).Select(item => toUI(item.Trim())).ToList();
        }

        /// <summary>
        /// Writes the items into attr's value and returns attr.
        /// </summary>
        public PPAttribute ConvertToModel(List<object> values, PPAttribute attr)
        {
            if (attr == null) throw new ArgumentNullException("attr");
            if (values == null) throw new ArgumentNullException("values");
            attr.Value = string.Join(Separator.ToString(), values.Select(v => toModel(v)));
            return attr;
        }

        public PPAttribute ConvertToModel(List<bool> values, PPAttribute attr)
        {
            if (values == null) throw new ArgumentNullException("values");
            return ConvertToModel(values.Cast<object>().ToList(), attr);
        }

        private static bool ParseBool(string item)
        {
            if (item == "1" || string.Equals(item, "true", StringComparison.OrdinalIgnoreCase))
                return true;
            if (item == "0" || item.Length == 0 || string.Equals(item, "false", StringComparison.OrdinalIgnoreCase))
                return false;
            throw new FormatException("Not a boolean parameter item: " + item);
        }

        private static bool ToBool(object value)
        {
            if (value is bool)
                return (bool)value;
            return ParseBool(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
        }
    }
}
