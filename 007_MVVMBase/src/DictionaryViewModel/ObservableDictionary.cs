using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MVVMBase.DictionaryViewModel
{
    /// <summary>
    /// A dictionary object that allows for change-notification.
    /// This can only be bound for WPF purposes to a string-based Dictionary
    /// </summary>
    /// <typeparam name="T">The key</typeparam>
    /// <typeparam name="V">The value.</typeparam>
    [Serializable]
    public class ObservableDictionary<T, V> : Dictionary<T, V>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableDictionary&lt;T, V&gt;"/> class.
        /// </summary>
        public ObservableDictionary() { }

        /// <summary>
        /// Deserializes the entries that the Dictionary serialized.
        /// </summary>
        protected ObservableDictionary(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion
        #region Constants
        /// <summary>
        /// These are the names WPF watches, and "Item[]" makes indexer bindings re-read. The
        /// mutators below hide the Dictionary ones rather than override them. Calls made through a
        /// Dictionary or IDictionary reference change the data without any notification.
        /// </summary>
        private const string CountString = "Count";
        private const string KeyString = "Keys";
        private const string ValueString = "Values";
        private const string IndexerName = "Item[]";
        #endregion

        #region Events
        /// <summary>
        /// Event raised (as required by INotifyCollectionChanged) when the dictionary changes
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raised (as required by INotifyPropertyChanged) when properties such as Count, Keys, or Values change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region public Methods

        /// <summary>
        /// Raises the <see cref="E:System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the <see cref="E:System.Collections.Specialized.INotifyCollectionChanged.CollectionChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Handlers run inside BlockReentrancy, so a change made from within a handler goes
            // through CheckReentrancy.
            if (CollectionChanged == null)
                return;
            using (BlockReentrancy())
            {
                CollectionChanged(this, e);
            }
        }

        /// <summary>
        /// Used for the event when the collection resets.
        /// </summary>
        private void OnCollectionReset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Used for the event when adding a new element
        /// </summary>
        /// <param name="item">The item that is being added.</param>
        private void OnCollectionAdd(KeyValuePair<T, V> item)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        /// <summary>
        /// Used for the event when Replacing an element in the array
        /// </summary>
        /// <param name="item">The new item that is being added</param>
        /// <param name="oldItem">The old item being overridden</param>
        private void OnCollectionReplace(KeyValuePair<T, V> item, KeyValuePair<T, V> oldItem)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem));
        }


        /// <summary>
        /// Checks the reentrancy of the collection action
        /// </summary>
        protected void CheckReentrancy()
        {
            // Throws only while an event is being raised and more than one handler is attached. A
            // sole handler may still change the dictionary, because no other handler is left
            // holding stale arguments.
            if (_monitor.Busy && CollectionChanged != null && CollectionChanged.GetInvocationList().Length > 1)
                throw new InvalidOperationException("ObservableDictionaryReentrancyNotAllowed");
        }

        /// <summary>
        /// Blocks the reentrancy of the collection changed action
        /// </summary>
        /// <returns></returns>
        private IDisposable BlockReentrancy()
        {
            // Each Enter is matched by the Dispose at the end of the using block, so nested raises
            // keep the count balanced.
            _monitor.Enter();
            return _monitor;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public new void Clear()
        {
            // The check runs before the change, so a refused call leaves the contents untouched.
            CheckReentrancy();
            base.Clear();
            OnPropertyChanged(CountString);
            OnPropertyChanged(KeyString);
            OnPropertyChanged(ValueString);
            OnPropertyChanged(IndexerName);
            // A Reset carries no items, so listeners must re-read the whole dictionary.
            OnCollectionReset();
        }

        /// <summary>
        /// Removes the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        public new void Remove(T key)
        {
            // A missing key is a silent no-op, with no check and no events.
            if (!ContainsKey(key))
                return;

            CheckReentrancy();

            // The pair is captured before removal because the Remove event must carry the old
            // value.
            var removedItem = new KeyValuePair<T, V>(key, base[key]);
            base.Remove(key);

            OnPropertyChanged(CountString);
            OnPropertyChanged(KeyString);
            OnPropertyChanged(ValueString);
            OnPropertyChanged(IndexerName);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem));
        }

        /// <summary>
        /// Gets or sets the <see cref="V"/> with the specified key.
        /// </summary>
        public new V this[T key]
        {
            get
            {
                return base[key];
            }
            set
            {
                // Writing an equal value to an existing key raises nothing.
                if (ContainsKey(key) && EqualityComparer<V>.Default.Equals(base[key], value))
                    return;

                CheckReentrancy();

                // For a new key, Count and Keys change and an Add event is raised. For an existing
                // key, only a Replace event is raised, carrying the new and old pairs.
                if (!ContainsKey(key))
                {
                    base[key] = value;
                    OnPropertyChanged(CountString);
                    OnPropertyChanged(KeyString);
                    OnCollectionAdd(new KeyValuePair<T, V>(key, value));
                }
                else
                {
                    var oldValue = base[key];
                    base[key] = value;

                    var oldItem = new KeyValuePair<T, V>(key, oldValue);
                    OnCollectionReplace(new KeyValuePair<T, V>(key, value), oldItem);
                }
                OnPropertyChanged(ValueString);
                OnPropertyChanged(IndexerName);
            }
        }

        /// <summary>
        /// Adds the specified key and value to the dictionary.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public new void Add(T key, V value)
        {
            CheckReentrancy();

            // A duplicate key throws here, before any event is raised.
            base.Add(key, value);

            OnPropertyChanged(CountString);
            OnPropertyChanged(KeyString);
            OnPropertyChanged(ValueString);
            OnPropertyChanged(IndexerName);
            OnCollectionAdd(new KeyValuePair<T, V>(key, value));
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(KeyValuePair<T, V> item)
        {
            // Raises the same notifications as Add(key, value).
            Add(item.Key, item.Value);
        }
        #endregion
        #region Monitor Class

        /// <summary>
        /// A simple monitor class
        /// </summary>
        private class SimpleMonitor : IDisposable
        {
            /// <summary>
            /// Counts nested raises instead of setting a flag, so Busy stays true until the
            /// outermost raise ends.
            /// </summary>
            private int _busy;

            /// <summary>
            /// Gets a value indicating whether this instance is busy.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is busy; otherwise, <c>false</c>.
            /// </value>
            public bool Busy
            {
                get { return _busy > 0; }
            }

            /// <summary>
            /// Enters this instance.
            /// </summary>
            public void Enter()
            {
                ++_busy;
            }

            public void Dispose()
            {
                _busy--;
            }
        }
        private readonly SimpleMonitor _monitor = new SimpleMonitor();
        #endregion

    }
}
