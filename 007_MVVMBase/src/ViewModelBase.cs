/*
 * Base for view models that holds a model unit and raises PropertyChanged. Overloads take either a
 * name string or a property lambda, whose member name is read from the expression tree. A second
 * channel raises a caller-supplied typed handler carrying the old and new values. SetProperty
 * combines the equality check, the field write and the notice. Initialize and Validate are virtual
 * hooks that do nothing by default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using CBusLogicModel;
using CBusLogicModel.Units;
using WPFCommonControls;

namespace MVVMBase
{
    public abstract class ViewModelBase : INotifyPropertyChanged 
    {
        #region Property
        public CBusBaseModel Unit { get; set; }

        #endregion

        /// <summary>
        /// 屬性改變通知的委派項目，通常不需要透過此做Binding
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region NotifyPropertyChanged Method
        // Overloading OnPropertyChanged to use multiple usage purpose

        /// <summary>
        /// 當屬性改變時觸發委派事件內的項目
        /// </summary>
        protected void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var handler = PropertyChanged; // tmp assignment is to prevent race condition
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Example: () =&gt; DataList yields the name "DataList".
        /// </summary>
        protected void OnPropertyChanged<TProperty>(Expression<Func<TProperty>> expression)
        {
            OnPropertyChanged(GetPropertyName(expression));
        }

        protected void OnPropertyChangedWithValue<TProperty, TValue>(PropertyChangedWithValueEventHandler<TValue> handler, Expression<Func<TProperty>> expression, TValue oldValue, TValue newValue)
        {
            OnPropertyChangedWithValue(handler, GetPropertyName(expression), oldValue, newValue);
        }

        /// <summary>
        /// This goes to the handler passed in, not to PropertyChanged, so callers must raise both
        /// when both are needed.
        /// </summary>
        protected void OnPropertyChangedWithValue<TValue>(PropertyChangedWithValueEventHandler<TValue> handler, string propertyName, TValue oldValue, TValue newValue)
        {
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgsWithValue<TValue>(propertyName, oldValue, newValue));
        }

        protected void SetProperty<TProperty>(ref TProperty property, TProperty value, Expression<Func<TProperty>> expression)
        {
            // Values that are equal by the type's default comparer leave the field untouched and
            // raise nothing.
            if (EqualityComparer<TProperty>.Default.Equals(property, value)) return;
            property = value;
            OnPropertyChanged(expression);
        }
        #endregion
        public virtual void Initialize()
        {
            
        }

        #region Translation Helper Method
        /// <summary>
        /// 取得屬性名稱 (DO NOT TOUCH)
        /// </summary>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="expression">屬性名稱</param>
        /// <returns></returns>
        private static string GetPropertyName<TProperty>(Expression<Func<TProperty>> expression)
        {
            // Only a member-access body gives a name; any other body returns null. A
            // PropertyChanged event with a null name is read by WPF as all properties changed.
            var memberExpression = expression.Body as MemberExpression;
            if (memberExpression != null)
            {
                return memberExpression.Member.Name;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// The default reports success, with error id 0 and no message.
        /// </summary>
        public virtual bool Validate(out int errId, out string errMsg)
        {
            errId = 0;
            errMsg = null;
            return true;
        }
    }
}
