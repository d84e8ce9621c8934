/*
 * Extends the observable string-to-object dictionary so that a typed property change can be passed
 * on to stored objects that listen for it. In wide mode, every value implementing the listener
 * interface for T is notified except the sender. Otherwise, only the listeners registered under
 * the property name in SubscribeSpec are notified.
 */
using System.Collections.Generic;
using System.Linq;

namespace MVVMBase.DictionaryViewModel
{
    /// <summary>
    /// 提供訂閱屬性改變的可能
    /// </summary>
    public class NotifyingDictionary : ObservableDictionary<string, object>
    {
        /// <summary>
        /// Maps a property name to the objects registered for it; Register fills it lazily.
        /// </summary>
        public Dictionary<string, List<object>> SubscribeSpec { get; set; }

        /// <summary>
        /// 廣播在此字典的底下，由字串所衍生的類別
        /// </summary>
        /// <typeparam name="T">屬性的型態</typeparam>
        /// <param name="sender">發送者</param>
        /// <param name="e">廣播的事件</param>
        /// <param name="wideSpread">True=全域廣播/False=只通知字串中有註冊者</param>
        public void BroadcastPropertyChange<T>(object sender, PropertyChangedEventArgsWithValue<T> e, bool wideSpread = true)
        {
            // A null event or an empty property name is ignored.
            if (e == null || e.PropertyName.Length == 0) return;

            if (!wideSpread)
            {
                List<object> rtn;
                if (SubscribeSpec == null || !SubscribeSpec.TryGetValue(e.PropertyName, out rtn) || rtn == null)
                    return;

                // Registered objects whose listener type is for a different T are skipped by
                // OfType.
                var listeners = rtn.OfType<IListenPropertyChange<T>>();
                foreach (var listener in listeners)
                {
                    listener.AcceptPropertyChange(sender, e);
                }
            }
            else
            {
                // only ones that are listener who is not publisher will be invoked

                var eventList = this.Where(entry => entry.Value is IListenPropertyChange<T> &&
                                entry.Value != sender);
                // The sender test is by reference, so a sender stored in the dictionary does not
                // hear its own change.
                foreach (var entry in eventList)
                {
                    (entry.Value as IListenPropertyChange<T>).AcceptPropertyChange(sender, e); 
                }
            }
        }

        /// <summary>
        /// 註冊所有願意訂閱的event handler 
        /// </summary>
        /// <typeparam name="T">屬性的型態</typeparam>
        /// <param name="propertyName">屬性的名稱，通常需要caller name</param>
        /// <param name="listener">可訂閱的類別</param>
        [System.Obsolete]
        public void Register<T>(string propertyName, IListenPropertyChange<T> listener)
        {
            SubscribeSpec = SubscribeSpec ?? new Dictionary<string, List<object>>();
            List<object> container = null;
            if(SubscribeSpec.TryGetValue(propertyName, out container))
            {
                // A key holding a null list gets a fresh list. The same listener may be added
                // twice and is then notified twice.
                container = container ?? (SubscribeSpec[propertyName] = new List<object>());
                container.Add(listener);
            }
            else
            {
                SubscribeSpec[propertyName] = new List<object> {listener};
            }
        }
    }
}
