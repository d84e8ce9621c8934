/*
 * Supplies one mapper per tab of the unit dialog. The Unit Identification mapper maps five named
 * parameters onto fixed properties of its own view model. Every other mapper only picks which list
 * of the configuration feeds the shared list mapping, so what it edits depends on the model
 * configuration held in Conf. Unit and Conf have to be set before FromModel or ToModel runs, and
 * the name given to each constructor serves as both the dictionary key and the help id.
 */
using System.Collections.Generic;
using ArcDimarTabs.ViewModel.UnitIdentificationTab;
using MVVMBase;

namespace ArcDimarTabs.Mapping
{
    /// <summary>
    /// The Unit Identification tab: name, serial and catalog numbers (edited), type and firmware
    /// version (shown).
    /// </summary>
    public class UnitIdentificationTabMapperLoader : DataMapper
    {
        public UnitIdentificationTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override ViewModelBase CreateViewModel()
        {
            // Each value comes from GetParameter, so a parameter whose UI form has several items
            // arrives as one string joined with the converter's separator.
            return new UnitIdentificationTabVM(Name)
            {
                UnitName = GetParameter("PartName"),
                SerialNumber = GetParameter("SerialNumber"),
                CatalogNumber = GetParameter("CatalogNumber"),
                UnitType = GetParameter("Type"),
                FirmwareVersion = GetParameter("FirmwareVersion")
            };
        }

        /// <summary>
        /// The cast throws InvalidCastException if Dict holds another view model under this name;
        /// ToModel then logs the exception and rethrows it.
        /// </summary>
        protected override void WriteViewModel(ViewModelBase viewModel)
        {
            var identification = (UnitIdentificationTabVM)viewModel;
            // Only the three editable fields are written back; Type and FirmwareVersion are read
            // in CreateViewModel, but any change to UnitType or FirmwareVersion on the view model
            // stays there.
            SetParameter("PartName", identification.UnitName);
            SetParameter("SerialNumber", identification.SerialNumber);
            SetParameter("CatalogNumber", identification.CatalogNumber);
        }
    }

    public class ChannelsTabMapperLoader : ParameterListMapper
    {
        public ChannelsTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override IList<string> ParameterNames
        {
            // Read again on every CreateViewModel: the 12-channel configuration yields twelve
            // names, Channel1GroupAddress to Channel12GroupAddress, and a null Conf throws
            // NullReferenceException.
            get { return Conf.ChannelsTabParameters; }
        }
    }

    public class CBusDisableTabMapperLoader : ParameterListMapper
    {
        public CBusDisableTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override IList<string> ParameterNames
        {
            // The same one-element list for every model, so this tab edits only
            // DisableGroupAddress whatever the channel count.
            get { return Conf.CBusDisableTabParameters; }
        }
    }

    public class DMXTabMapperLoader : ParameterListMapper
    {
        public DMXTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override IList<string> ParameterNames
        {
            get { return Conf.DMXTabParameters; }
        }
    }

    public class LogicTabMapperLoader : ParameterListMapper
    {
        public LogicTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override IList<string> ParameterNames
        {
            get { return Conf.LogicTabParameters; }
        }
    }

    public class RecoveryTabMapperLoader : ParameterListMapper
    {
        public RecoveryTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override IList<string> ParameterNames
        {
            get { return Conf.RecoveryTabParameters; }
        }
    }

    public class SpecialScenesTabMapperLoader : ParameterListMapper
    {
        public SpecialScenesTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override IList<string> ParameterNames
        {
            get { return Conf.SpecialScenesTabParameters; }
        }
    }

    public class StatusTabMapperLoader : ParameterListMapper
    {
        public StatusTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override IList<string> ParameterNames
        {
            get { return Conf.StatusTabParameters; }
        }
    }

    public class DiagnosticTabMapperLoader : ParameterListMapper
    {
        public DiagnosticTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override IList<string> ParameterNames
        {
            get { return Conf.DiagnosticTabParameters; }
        }
    }

    public class CBusFadeTimesTabMapperLoader : ParameterListMapper
    {
        public CBusFadeTimesTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override IList<string> ParameterNames
        {
            get { return Conf.CBusFadeTimesTabParameters; }
        }
    }

    public class ErrorRptTabMapperLoader : ParameterListMapper
    {
        public ErrorRptTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override IList<string> ParameterNames
        {
            // Fed by ErrorReportingTabParameters, a one-element list naming ErrorReportingEnabled
            // for every model.
            get { return Conf.ErrorReportingTabParameters; }
        }
    }

    public class ScenesTabMapperLoader : ParameterListMapper
    {
        public ScenesTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override IList<string> ParameterNames
        {
            get { return Conf.ScenesTabParameters; }
        }
    }

    public class GlobalTabMapperLoader : ParameterListMapper
    {
        public GlobalTabMapperLoader(string name)
            : base(name)
        {
        }

        protected override IList<string> ParameterNames
        {
            // The list does not depend on the channel count, so this tab edits PrimaryApplication
            // on 3-, 6- and 12-channel units alike.
            get { return Conf.GlobalTabParameters; }
        }
    }
}
