/*
 * Lets a listener receive property changes that carry the old and new values, through a matching
 * delegate type.
 */
namespace MVVMBase
{
    public interface IListenPropertyChange<T>
    {
        void AcceptPropertyChange(object sender, PropertyChangedEventArgsWithValue<T> e);
    }

    public delegate void PropertyChangedWithValueEventHandler<T>(object sender, PropertyChangedEventArgsWithValue<T> e);
}
