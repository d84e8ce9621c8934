/*
 * Property-change event data that also carries the old and new values; either one left out of the
 * constructor becomes default(T), such as null for reference types.
 */
using System.ComponentModel;

namespace MVVMBase
{
    public class PropertyChangedEventArgsWithValue<T> : PropertyChangedEventArgs
    {
        public virtual T OldValue { get; private set; }
        public virtual T NewValue { get; private set; }

        public PropertyChangedEventArgsWithValue(string propertyName, T oldValue = default(T), T newValue = default(T)) : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
