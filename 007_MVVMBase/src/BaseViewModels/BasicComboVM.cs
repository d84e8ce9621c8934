/*
 * Backs a WPF combo box by wrapping a source sequence of raw values into ComboItem pairs, each
 * holding a value and a display name. These pairs sit in an observable list with one tracked
 * selection. Setting DataSource or calling RefreshDataList rebuilds the list, naming each value
 * through GetItemDispName and ItemNameMAP, and then tries to restore the earlier selection. A
 * selection change raises both the typed SelectItemHandler event and the ordinary PropertyChanged
 * notice. The Select overloads let code pick an entry by whole pair, by raw value or by display
 * name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WPFCommonControls;

namespace MVVMBase.BaseViewModels
{
    public abstract class BasicComboVM<T>: ViewModelBase 
    {
        protected ComboItem<T, string> _itemSelected;
        protected ObservableCollection<ComboItem<T, string>> _dataList;
        protected IEnumerable<T> _dataSource;

        public ObservableCollection<ComboItem<T, string>> DataList
        {
            get { return _dataList; }
            set
            {
                if (Equals(_dataList, value)) return;
                _dataList = value;
                OnPropertyChanged(() => DataList);
            }
        }

        /// <summary>
        /// Raised before PropertyChanged for ItemSelected and carries the old and new item;
        /// SelectedItemPropertyName is passed as the name, so that name is null unless set.
        /// </summary>
        public event PropertyChangedWithValueEventHandler<ComboItem<T, string>> SelectItemHandler;

        public string SelectedItemPropertyName { get; set; }

        public ComboItem<T, string> ItemSelected
        {    
            get { return _itemSelected; }
            set
            {
                // Static Equals falls back to the object overload, which ComboItem does not
                // override, so this is a reference check.
                if(Equals(_itemSelected, value)) return;
                var oldValue = _itemSelected;
                _itemSelected = value;
                OnPropertyChangedWithValue(SelectItemHandler, SelectedItemPropertyName, oldValue, value);
                OnPropertyChanged(() => ItemSelected);
            }
        }
        public bool AutoSelectAfterRefresh = true;

        public IEnumerable<T> DataSource
        {
            get { return _dataSource; }
            set
            {
                // This is a reference check only, so reassigning the same sequence after changing
                // its contents does not rebuild the list; call RefreshDataList for that.
                if (ReferenceEquals(_dataSource, value)) return;
                _dataSource = value;
                RefreshDataList();
            }
        }

        public virtual void RefreshDataList()
        { 
            // Assigning through the setter raises a DataList change only when a new list is
            // created here.
            DataList = DataList ?? new ObservableCollection<ComboItem<T, string>>();

            if (_dataSource == null)
            {
                DataList.Clear();
                return;
            }

            ComboItem<T, string> beforeReset = null;
            if (ItemSelected != null)
                beforeReset = ItemSelected;
            
            // The old selection was captured above because the items are rebuilt as new ComboItem
            // objects. It is matched back by both value and name, so a renamed entry falls to the
            // first item, or to null if the list is empty. When nothing was selected before,
            // nothing is picked.
            DataList.Clear();
            foreach (var item in _dataSource)
                DataList.Add(new ComboItem<T, string> {Item = item, Name = GetItemDispName(item)});
            
            // 自動選擇之前選的項目，找不到時改選列表的第一項
            if (AutoSelectAfterRefresh && beforeReset != null && !Select(beforeReset))
                ItemSelected = DataList.FirstOrDefault();
        }

        // the reason for these functions is because WPF VM binding will use DataContext, not wrapped in a WPF UI Class, so it will be hard to access it
        public virtual bool Select(ComboItem<T, string> item)
        {
            if (DataList == null) return true;
            if (DataList.Any(x=>x.Equals(item)))
            {
                ItemSelected =  DataList.First(x => x.Equals(item));
                return true;
            }
            return false;
        }

        /// <summary>
        /// 建議使用此，因為原始數值通常就已經足夠辨識了
        /// </summary>
        /// <param name="item">將欲找的項目（原始項目/非轉換過的）</param>
        public virtual bool Select(T item)
        {
            if (DataList == null) return true;
            // This uses ComboItem.Equals(T), which matches the raw value only and ignores the
            // name.
            if (DataList.Any(x => x.Equals(item)))
            {
                ItemSelected = DataList.First(x => x.Equals(item));
                return true;
            }
            return false;
        }

        /// <param name="item">將欲找的項目的轉換字串</param>
        public virtual void Select(string item)
        {
            if (DataList == null) return;
            // Matches on display name; when names repeat, the first matching entry wins.
            if (DataList.Any(x => x.Name.Equals(item)))
            {
                ItemSelected = DataList.First(x => x.Name.Equals(item));
            }
        }

        /// <summary>
        /// 快速取得選擇項目的結果
        /// </summary>
        /// <returns></returns>
        public T GetSelected()
        {
            if (ItemSelected == null) return default(T);
            return ItemSelected.Item;
        }

        private Dictionary<T, string> _itemNameMap;

        /// <summary>
        /// 要顯示839名稱時（key是數值/value是Name)
        /// Cascade注意：資料來源改變的時候，此表不會改變
        /// </summary>
        public Dictionary<T, string> ItemNameMAP
        {
            get { return _itemNameMap; }
            set { _itemNameMap = value; }
        }

        protected virtual string GetItemDispName(T data)
        {
            if (ItemNameMAP == null) return data.ToString();
            string rtn;
            // Example: with the map {1: "One"}, the value 1 gives "One" and the value 2 gives "2"
            // through ToString.
            if (!ItemNameMAP.TryGetValue(data, out rtn)) return data.ToString();
            return rtn;
        }
    }

    /// <summary>
    /// 表示T是真正要存的數值，對應到T的顯示名稱（string)
    /// </summary>
    /// <typeparam name="T">數值</typeparam>
    /// <typeparam name="V">文字</typeparam>
    public class ComboItem<T, V>: IEquatable<T>, IEquatable<ComboItem<T, V>>
    {
        public T Item { get; set; }
        public V Name { get; set; }

        public bool Equals(T other)
        {
            return Item.Equals(other);
        }

        public bool Equals(ComboItem<T, V> other)
        {
            // Two pairs are equal only when both the value and the name are equal.
            if (Item.Equals(other.Item))
                return Name.Equals(other.Name);
            return false;
        }
    }
}
