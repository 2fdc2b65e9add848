/*
 * Records one device's outcome from a network unravel: its address before and after, its
 * identifying details, the outcome, and whether it is the top unit. Every settable property raises
 * a change notification. Description is built from format strings on each read and is also what
 * ToString returns.
 */
using IxneNor.CBus.Language;

using ReactiveUI;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// A UI model for an item of Unravel Results after a Network 'unravel' attempt
    /// </summary>
    public class UnravelResult : BaseModel
    {
        #region FIELDS
        private string oldaddress;
        private string newaddress;
        private string serial;
        private string unittype;
        private string catalog;
        private string firmware;
        /// <summary>
        /// Starts as NONE; LiveNetwork.SetRestoredUnit switches it to RESTORED.
        /// </summary>
        private UnravelOutcome outcome = UnravelOutcome.NONE;
        private bool istopdevice = false;
        #endregion

        public UnravelResult(string originalAddress, string newAddress)
        {
            oldaddress = originalAddress;
            newaddress = newAddress;
        }

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Gets the device's original address before unravel
        /// </summary>
        public string OldAddress
        {
            get => oldaddress;
            set => this.RaiseAndSetIfChanged(ref oldaddress, value);
        }
        /// <summary>
        /// Gets the device's address after unravel operation
        /// </summary>
        public string NewAddress
        {
            get => newaddress;
            set => this.RaiseAndSetIfChanged(ref newaddress, value);
        }

        /// <summary>
        /// Gets the device's serial number.
        /// </summary>
        public string Serial { get => serial; set => this.RaiseAndSetIfChanged(ref serial, value); }

        public string UnitType { get => unittype; set => this.RaiseAndSetIfChanged(ref unittype, value); }
        public string Catalog { get => catalog; set => this.RaiseAndSetIfChanged(ref catalog, value); }
        public string Firmware { get => firmware; set => this.RaiseAndSetIfChanged(ref firmware, value); }

        public UnravelOutcome Outcome
        {
            get => outcome;
            set => this.RaiseAndSetIfChanged(ref outcome, value);
        }

        public bool IsTopUnit
        {
            get => istopdevice;
            set => this.RaiseAndSetIfChanged(ref istopdevice, value);
        }

        public string Description
        {
            get
            {
                // A null, empty or whitespace serial selects the three-argument format (type, old
                // address, new address). Otherwise four arguments are passed, with Serial between
                // the two addresses, so each format string's placeholders must follow that order.
                // No notification is raised for Description when its inputs change.
                return string.IsNullOrWhiteSpace(serial) ? string.Format(Networks.Unravel_Result_DescriptionNoSerial, UnitType, OldAddress, NewAddress) :
                    string.Format(Networks.Unravel_Result_Description, UnitType, OldAddress, Serial, NewAddress);
            }
        }

        #endregion

        #region PUBLIC METHODS

        public override string ToString()
        {
            return Description;
        }

        #endregion
    }
}
