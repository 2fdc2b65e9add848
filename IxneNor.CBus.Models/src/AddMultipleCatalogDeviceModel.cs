/*
 * Holds one row of editable device data (address, catalog number, name, location, unit type,
 * firmware choices and a checked flag) as a ReactiveUI object whose setters raise change
 * notifications only when a value really changes. Address and Name treat null or empty input
 * differently: Address quietly ignores it, while Name throws, so code assigning Name from user
 * input has to be ready to catch.
 */
using System.Collections.ObjectModel;

using ReactiveUI;

using IxneNor.CBus.Language;

namespace IxneNor.CBus.Models
{
    public class AddMultipleCatalogDeviceModel : BaseModel
    {
        private string address;
        private string catalogNumber;
        private string name;
        private string location;
        private string unitType;
        private bool isDeviceChecked;
        private ObservableCollection<string> firmwareVersions;
        private string? selectedFirmwareVersion;

        public AddMultipleCatalogDeviceModel() { }

        public string Address
        {
            get => address;
            set
            {
                // Null or empty input is dropped without notification, so Address keeps its
                // previous value; a fresh instance starts with a null address.
                if (!string.IsNullOrEmpty(value))
                {
                    this.RaiseAndSetIfChanged(ref address, value);
                }
            }
        }

        public string CatalogNumber
        {
            get => catalogNumber;
            set => this.RaiseAndSetIfChanged(ref catalogNumber, value);
        }

        public string Name
        {
            get => name;
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this.RaiseAndSetIfChanged(ref name, value);
                }
                else {
                    // An empty Name is an error rather than ignored: the throw happens before the
                    // store, so the old name stays and no change is raised.
                    throw new ArgumentOutOfRangeException(Library.AddMultiple_UnitAddress_RangeMessage);
                }
            }
        }

        public string Location
        {
            get => location;
            set => this.RaiseAndSetIfChanged(ref location, value);
        }

        public string UnitType
        {
            get => unitType;
            set => this.RaiseAndSetIfChanged(ref unitType, value);
        }

        public bool IsDeviceChecked
        {
            get => isDeviceChecked;
            set => this.RaiseAndSetIfChanged(ref isDeviceChecked, value);
        }
        
        /// <summary>
        /// Only swapping in a whole new collection raises a notification here; adds and removes
        /// inside it are reported by the collection's own events.
        /// </summary>
        public ObservableCollection<string> FirmwareVersions
        {
            get => firmwareVersions;
            set => this.RaiseAndSetIfChanged(ref firmwareVersions, value);
        }

        public string SelectedFirmwareVersion
        {
            get => selectedFirmwareVersion;
            set => this.RaiseAndSetIfChanged(ref selectedFirmwareVersion, value);
        }
    }
}
