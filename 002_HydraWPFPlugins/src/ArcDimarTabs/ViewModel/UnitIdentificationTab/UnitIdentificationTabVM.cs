using System.Linq;
using HydraCommon;
using MVVMBase;

namespace ArcDimarTabs.ViewModel.UnitIdentificationTab
{
    /// <summary>
    /// View model of the Unit Identification tab: the unit's name, serial and catalog numbers
    /// (editable, also filled by a barcode scan) and its type and firmware version (shown only).
    /// </summary>
    public class UnitIdentificationTabVM : ViewModelBase, IHelpId
    {
        public const int MaxUnitNameLength = 8;
        public const int MaxSerialNumberLength = 8;
        public const int MaxCatalogNumberLength = 16;

        private string _unitName;
        private string _serialNumber;
        private string _catalogNumber;

        public UnitIdentificationTabVM(string helpId)
        {
            HelpId = helpId;
        }

        public string HelpId { get; private set; }

        #region Properties

        public string UnitName
        {
            get { return _unitName; }
            set { SetProperty(ref _unitName, value, () => UnitName); }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { SetProperty(ref _serialNumber, value, () => SerialNumber); }
        }

        public string CatalogNumber
        {
            get { return _catalogNumber; }
            set { SetProperty(ref _catalogNumber, value, () => CatalogNumber); }
        }

        public string UnitType { get; set; }

        public string FirmwareVersion { get; set; }

        #endregion

        /// <summary>
        /// The unit name is 1 to 8 letters or digits; the serial number, when given, up to 8
        /// hexadecimal digits; the catalog number 1 to 16 characters.
        /// </summary>
        public override bool Validate(out int errId, out string errMsg)
        {
            if (string.IsNullOrEmpty(UnitName) || UnitName.Length > MaxUnitNameLength
                || !UnitName.All(char.IsLetterOrDigit))
            {
                errId = 20140;
                errMsg = "The unit name must be 1 to " + MaxUnitNameLength + " letters or digits.";
                return false;
            }

            if (!string.IsNullOrEmpty(SerialNumber) && (SerialNumber.Length > MaxSerialNumberLength
                || !SerialNumber.All(System.Uri.IsHexDigit)))
            {
                errId = 20141;
                errMsg = "The serial number must be up to " + MaxSerialNumberLength + " hexadecimal digits.";
                return false;
            }

            if (string.IsNullOrEmpty(CatalogNumber) || CatalogNumber.Length > MaxCatalogNumberLength)
            {
                errId = 20142;
                errMsg = "The catalog number must be 1 to " + MaxCatalogNumberLength + " characters.";
                return false;
            }

            return base.Validate(out errId, out errMsg);
        }
    }
}
