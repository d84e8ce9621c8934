/*
 * Specializes the combo base for enums by filling the source with every value of T.
 */
using System;
using System.Linq;
using WPFCommonControls;

namespace MVVMBase.BaseViewModels
{
    /// <summary>
    /// Enum專用的VM，簡化注入
    /// </summary>
    /// <typeparam name="T">必需為ENUM</typeparam>
    public abstract class EnumBasicComboVM<T> : BasicComboVM<T>, IComboSimpleVM<T, string> where T : struct, IConvertible
    {
        /// <summary>
        /// The field is set directly, so no list is built until RefreshDataList runs.
        /// </summary>
        protected EnumBasicComboVM() : base()
        {
            // 可直接存取：取出Enum內的型態
            _dataSource = Enum.GetValues(typeof(T)).Cast<T>();
        }
    }
}
