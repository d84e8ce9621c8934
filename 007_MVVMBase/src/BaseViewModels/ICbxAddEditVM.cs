/*
 * Contract for a combo view model listing ComboItem entries, with a selected item, add and edit
 * commands, and a selection-change event.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MVVMBase.BaseViewModels
{
	public interface ICbxAddEditVM<T, V>
	{
		ICommand AddDataCmd { get; set; }
		ICommand EditDataCmd { get; set; }
		ObservableCollection<ComboItem<T, V>> DataList { get; set; }
		ComboItem<T, V> ItemSelected { get; set; }
		event PropertyChangedWithValueEventHandler<ComboItem<T, V>> SelectItemHandler;
	}
}
