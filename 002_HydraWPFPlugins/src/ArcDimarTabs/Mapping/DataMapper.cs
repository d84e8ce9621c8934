using System;
using System.Collections.Generic;
using CBusLogicModel;
using CBusLogicModel.Units.ArcDimmer;
using MVVMBase;
using MVVMBase.DictionaryViewModel;
using SharpLogger;

namespace ArcDimarTabs.Mapping
{
    /// <summary>
    /// Moves one tab's data between the unit (model) and the tab's view model, which it keeps in
    /// Dict under the tab's name (the key the tab binds to).
    /// </summary>
    public abstract class DataMapper
    {
        protected DataMapper(string name)
        {
            Name = name;
        }

        #region Properties

        public string Name { get; private set; }

        public ArcDimmerUnit Unit { get; set; }

        public ArcDimarConf Conf { get; set; }

        public NotifyingDictionary Dict { get; set; }

        #endregion

        /// <summary>
        /// Model to view model: puts a new view model, filled from the unit's parameters, into
        /// Dict[Name].
        /// </summary>
        public void FromModel()
        {
            try
            {
                var viewModel = CreateViewModel();
                viewModel.Unit = Unit;
                Dict[Name] = viewModel;
            }
            catch (Exception e)
            {
                Log.Debug("{0} could not be loaded from the unit", Name);
                Log.LogException(e);
                throw;
            }
        }

        /// <summary>
        /// View model to model: writes the values of the view model in Dict[Name] into the
        /// unit's parameters.
        /// </summary>
        public void ToModel()
        {
            object viewModel;
            if (!Dict.TryGetValue(Name, out viewModel) || !(viewModel is ViewModelBase))
                return;
            try
            {
                WriteViewModel((ViewModelBase)viewModel);
            }
            catch (Exception e)
            {
                Log.Debug("{0} could not be written into the unit", Name);
                Log.LogException(e);
                throw;
            }
        }

        protected abstract ViewModelBase CreateViewModel();

        protected abstract void WriteViewModel(ViewModelBase viewModel);

        #region Unit parameters

        protected string GetParameter(string name)
        {
            var items = Unit.Parameters.GetByName(name).ConvertToUI();
            return string.Join(PPAttributeConverter.Separator.ToString(), items);
        }

        protected void SetParameter(string name, string value)
        {
            Unit.Parameters.GetByName(name).ConvertToModel(value);
        }

        #endregion
    }

    /// <summary>
    /// Maps a tab that edits a list of unit parameters, named by the configuration, through a
    /// ParameterListTabVM.
    /// </summary>
    public abstract class ParameterListMapper : DataMapper
    {
        protected ParameterListMapper(string name)
            : base(name)
        {
        }

        protected abstract IList<string> ParameterNames { get; }

        protected override ViewModelBase CreateViewModel()
        {
            var viewModel = new ViewModel.ParameterListTabVM(Name);
            foreach (var parameterName in ParameterNames)
                viewModel.Parameters.Add(new PPAttribute(parameterName, GetParameter(parameterName)));
            return viewModel;
        }

        protected override void WriteViewModel(ViewModelBase viewModel)
        {
            foreach (var parameter in ((ViewModel.ParameterListTabVM)viewModel).Parameters)
                SetParameter(parameter.Name, parameter.Value);
        }
    }
}
