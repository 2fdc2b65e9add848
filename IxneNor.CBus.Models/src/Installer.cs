/*
 * Holds an installer's contact details as a set of string properties that raise change
 * notifications. Each setter calls ReactiveUI's RaiseAndSetIfChanged, which writes the field and
 * raises a property-changed notification only when the value differs. It then sets IsModified to
 * true on every call, so assigning an unchanged value still marks the object modified. The copy
 * constructor builds an independent instance holding the same twelve values; strings are
 * immutable, so later edits to either object do not show in the other.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using ReactiveUI;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// Class that represents an Installer
    /// </summary>
    public class Installer : BaseModel
    {
        #region FIELDS
        private string address;
        private string city;
        private string company;
        private string country;
        private string email;
        private string fax;
        private string mobilephone;
        private string name;
        private string postcode;
        private string state;
        private string voicephone;
        private string website;
        #endregion

        /// <summary>
        /// Leaves every field null, and nothing here touches IsModified, so its starting value is
        /// whatever the base class gives it.
        /// </summary>
        public Installer()
        {
        }
        /// <summary>
        /// Writes the name field directly rather than through the Name setter, so construction
        /// raises no change notification and does not set IsModified.
        /// </summary>
        public Installer(string name)
        {
            this.name = name;
        }
        public Installer(Installer copyfrom)
        {
            // A null source fails at once with ArgumentNullException, before any property of it is
            // read.
            if (copyfrom == null)
            {
                throw new ArgumentNullException("copyfrom");
            }
            // Values are read through the source's public getters and written straight into
            // fields, so these eleven copies raise no notifications and leave IsModified
            // untouched.
            this.address = copyfrom.Address;
            this.city = copyfrom.City;
            this.company = copyfrom.Company;
            this.country = copyfrom.Country;
            this.email = copyfrom.Email;
            this.fax = copyfrom.Fax;
            this.mobilephone = copyfrom.MobilePhone;
            // Name alone is assigned through its property setter, so the new copy raises a Name
            // change and has IsModified set to true before the constructor returns.
            this.Name = copyfrom.Name;
            this.postcode = copyfrom.PostCode;
            this.state = copyfrom.State;
            this.voicephone = copyfrom.VoicePhone;
            this.website = copyfrom.WebSite;
        }

        #region PUBLIC PROPERTIES
        public string Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.address, value);
                // Runs after RaiseAndSetIfChanged on every call, even when the value was equal and
                // no notification fired; the same pattern repeats in each setter below.
                this.IsModified = true;
            }
        }

        public string City
        {
            get
            {
                return this.city;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.city, value);
                this.IsModified = true;
            }
        }

        public string Company
        {
            get
            {
                return this.company;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.company, value);
                this.IsModified = true;
            }
        }

        public string Country
        {
            get
            {
                return this.country;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.country, value);
                this.IsModified = true;
            }
        }

        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.email, value);
                this.IsModified = true;
            }
        }

        public string Fax
        {
            get
            {
                return this.fax;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.fax, value);
                this.IsModified = true;
            }
        }

        public string MobilePhone
        {
            get
            {
                return this.mobilephone;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.mobilephone, value);
                this.IsModified = true;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.name, value);
                this.IsModified = true;
            }
        }

        public string PostCode
        {
            get
            {
                return this.postcode;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.postcode, value);
                this.IsModified = true;
            }
        }

        public string State
        {
            get
            {
                return this.state;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.state, value);
                this.IsModified = true;
            }
        }

        public string VoicePhone
        {
            get
            {
                return this.voicephone;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.voicephone, value);
                this.IsModified = true;
            }
        }

        public string WebSite
        {
            get
            {
                return this.website;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.website, value);
                this.IsModified = true;
            }
        }
        #endregion
    }
}
