/*
 * Extension helpers for PPAttribute lists and values. They look up an attribute by name and
 * convert between model attributes and UI values through shared PPAttributeConverter instances.
 */
using System.Collections.Generic;
using System.Linq;
using CBusLogicModel;

namespace MVVMBase
{
    public static class PPAttibuteHelper
    {
        public static PPAttribute GetByName(this List<PPAttribute> ppAttributes, string name)
        {
            // Single throws when no attribute, or more than one, has the name.
            return ppAttributes.Where(ppAtt => ppAtt.Name == name).Single();
        }

        /// <summary>
        /// Created once for the type and shared by every call that does not pass its own converter.
        /// </summary>
        static readonly PPAttributeConverter StringConverter = PPAttributeConverter.GetDefaultConverter();

        /// <summary>
        /// 轉成可顯示的型態（參考文件）
        /// </summary>
        public static List<object> ConvertToUI(this PPAttribute ppAttribute)
        {
            return StringConverter.ConvertToUI(ppAttribute);
        }

        public static PPAttribute ConvertToModel(this PPAttribute ppAttribute, string value)
        {
            // The single string is wrapped in a one-item list, which is the form the converter
            // takes.
            return StringConverter.ConvertToModel(new List<object> {value}, ppAttribute);
        }

        public static PPAttribute ConvertToModel(this PPAttribute ppAttribute, string value, PPAttributeConverter converter)
        {
            return converter.ConvertToModel(new List<object> { value }, ppAttribute);
        }

        public static PPAttribute ConvertToModel(this PPAttribute ppAttribute, List<object> values, PPAttributeConverter converter)
        {
            return converter.ConvertToModel(values, ppAttribute);
        }

        /// <summary>
        /// Boolean values go through this separate shared converter.
        /// </summary>
        static readonly PPAttributeConverter BoolConverter = PPAttributeConverter.GetBoolConverter();
        public static PPAttribute ConvertToModel(this PPAttribute ppAttribute, List<bool> values)
        {
            return BoolConverter.ConvertToModel(values, ppAttribute);
        }
    }
}
