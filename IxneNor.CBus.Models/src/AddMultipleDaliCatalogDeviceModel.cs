/*
 * Represents one device or channel row in a tree of items to add, with Children holding nested
 * rows of the same type. Assigning Name checks it for uniqueness through
 * DaliValidationHelper.ValidateUniqueName against ExistDevicesName or ExistChannelsName, chosen by
 * IsDevice. A failed check switches NameBorder, NameBorderColor, NameError and IsEnabledAddDevice
 * to their error values, and a passing one restores the normal values. The check reads IsDevice
 * and the name sets at the moment of assignment, so they have to be set before Name, or the name
 * is checked against the wrong set or one not yet assigned.
 */
using System.Windows.Media;

using DynamicData;
using DynamicData.Binding;

using ReactiveUI;

using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;


namespace IxneNor.CBus.Models
{
    public class AddMultipleDaliCatalogDeviceModel : ValidatableModel
    {
        private string shortAddress;
        private string objectId;
        private string unitNameKey;
        private ISet<string> existDevicesName;
        private ISet<string> existChannelsName;
        private bool isDevice;
        private string name;
        private DaliCatalogDeviceModel selectedSearchedCatalogDeviceModel;
        private string unitType;
        private string description;
        private bool isDeviceChecked;
        private bool isexpanded;
        private bool hasobjectidorshortaddress;
        private IObservableCollection<AddMultipleDaliCatalogDeviceModel> children;
        /// <summary>
        /// These instance initializers can use the static fields declared at the end of the class,
        /// because static fields are set before any instance is built.
        /// </summary>
        private string nameBorder = normalBorder;
        private SolidColorBrush nameBorderColor = normalColour;
        private string nameError = string.Empty;
        /// <summary>
        /// Adding starts enabled and is turned off only after a Name assignment fails validation.
        /// </summary>
        private bool isEnabledAddDevice = true;
        private bool isloading = false;

        // constructor required for design time, from file or parameterised
        public AddMultipleDaliCatalogDeviceModel()
        {
        }

        public string NameBorder
        {
            get => nameBorder;
            set => this.RaiseAndSetIfChanged(ref nameBorder, value);
        }

        public SolidColorBrush NameBorderColor
        {
            get => nameBorderColor;
            set => this.RaiseAndSetIfChanged(ref nameBorderColor, value);
        }

        public string NameError
        {
            get => nameError;
            set => this.RaiseAndSetIfChanged(ref nameError, value);
        }

        public bool IsEnabledAddDevice
        {
            get => isEnabledAddDevice;
            set => this.RaiseAndSetIfChanged(ref isEnabledAddDevice, value);
        }

        public string ShortAddress
        {
            get => shortAddress;
            set
            {
                // Null or empty input is ignored and the old short address kept, the same rule as
                // ObjectId below.
                if (!string.IsNullOrEmpty(value))
                {
                    this.RaiseAndSetIfChanged(ref shortAddress, value);
                }
            }
        }

        public string ObjectId
        {
            get => objectId;
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this.RaiseAndSetIfChanged(ref objectId, value);
                }
            }
        }

        public string UnitNameKey
        {
            get => unitNameKey;
            set => this.RaiseAndSetIfChanged(ref unitNameKey, value);
        }

        /// <summary>
        /// A plain auto-property, so unlike the other properties, assigning it raises no change
        /// notification.
        /// </summary>
        public List<HashSet<DaliCatalogChannelType>> ChannelsFeatureTypes { get; set; }

        public ISet<string> ExistDevicesName
        {
            get => existDevicesName;
            set => this.RaiseAndSetIfChanged(ref existDevicesName, value);
        }

        public ISet<string> ExistChannelsName
        {
            get => existChannelsName;
            set => this.RaiseAndSetIfChanged(ref existChannelsName, value);
        }

        public bool IsDevice
        {
            get => isDevice;
            set => this.RaiseAndSetIfChanged(ref isDevice, value);
        }

        public string Name
        {
            get => name;
            set
            {
                // IsDevice false means the row is a channel, so the name is checked against
                // channel names; IsDevice true checks it against device names.
                var isChannel = !IsDevice;
                var existNames = isChannel ? ExistChannelsName : ExistDevicesName;

                // A false result means the name is rejected, and errorMessage then carries the
                // text shown in NameError.
                if (!DaliValidationHelper.ValidateUniqueName(value, existNames, isChannel, out var errorMessage))
                {
                    IsEnabledAddDevice = false;
                    NameBorder = errorBorder;
                    NameBorderColor = errorColour;
                    NameError = errorMessage;
                }
                else
                {
                    IsEnabledAddDevice = true;
                    NameBorder = normalBorder;
                    NameBorderColor = normalColour;
                    NameError = string.Empty;
                }
                // The value is stored even when it is invalid, so Name always holds what was
                // entered while the error state marks it. Validation runs on every assignment,
                // even when the same value is assigned again.
                this.RaiseAndSetIfChanged(ref name, value);
            }
                
        }

        public DaliCatalogDeviceModel SelectedSearchedCatalogDeviceModel
        {
            get => selectedSearchedCatalogDeviceModel;
            set => this.RaiseAndSetIfChanged(ref selectedSearchedCatalogDeviceModel, value);
        }

        public string UnitType
        {
            get => unitType;
            set => this.RaiseAndSetIfChanged(ref unitType, value);
        }

        public string Description
        {
            get => description;
            set => this.RaiseAndSetIfChanged(ref description, value);
        }

        public bool IsDeviceChecked
        {
            get => isDeviceChecked;
            set => this.RaiseAndSetIfChanged(ref isDeviceChecked, value);
        }

        public bool IsExpanded
        {
            get => isexpanded;
            set => this.RaiseAndSetIfChanged(ref isexpanded, value);
        }

        public bool IsLoading
        {
            get => isloading;
            set => this.RaiseAndSetIfChanged(ref isloading, value);
        }

        public bool HasObjectIdOrShortAddress
        {
            get => hasobjectidorshortaddress;
            set => this.RaiseAndSetIfChanged(ref hasobjectidorshortaddress, value);
        }

        public IObservableCollection<AddMultipleDaliCatalogDeviceModel> Children
        {
            get => children;
            set => this.RaiseAndSetIfChanged(ref children, value);
        }

        /// <summary>
        /// Border widths are kept as strings, with the error border thicker than the normal one
        /// (1.5 against 1).
        /// </summary>
        private static readonly string errorBorder = "1.5"; 
        private static readonly string normalBorder = "1";
        /// <summary>
        /// One brush of each colour is shared by every instance: pure red for errors, and grey
        /// (192, 192, 192) for the normal state.
        /// </summary>
        private static readonly SolidColorBrush errorColour = new SolidColorBrush(Color.FromRgb(255, 0, 0));
        private static readonly SolidColorBrush normalColour = new SolidColorBrush(Color.FromRgb(192, 192, 192));

    }
}
