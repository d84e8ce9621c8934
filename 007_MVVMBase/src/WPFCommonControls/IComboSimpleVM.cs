/*
 * Minimal combo view model contract: a list of ComboItem entries and the selected one.
 */
using System.Collections.ObjectModel;
using MVVMBase.BaseViewModels;

namespace WPFCommonControls
{
	public interface IComboSimpleVM<T, V>
	{
		ObservableCollection<ComboItem<T, V>> DataList { get; set; }
		ComboItem<T, V> ItemSelected { get; set; }
	}
}
