/*
 * Models a sub-channel whose device and parent addresses are fixed at construction, with an
 * editable address, name and custom properties. These setters raise change notifications but never
 * set IsModified. The comparer matches sub-channels on address, name and custom properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using ReactiveUI;

namespace IxneNor.CBus.Models
{
    public class SubChannel : BaseModel
    {
        #region FIELDS
        private int address;
        private string name = string.Empty;
        private CustomProperties customProperties;
        #endregion

         public SubChannel(int deviceaddress, int channeladdress)
         {
            this.DeviceAddress = deviceaddress;
            this.ParentAddress = channeladdress;
            // Each sub-channel gets its own CustomProperties instance, so CustomProperties is
            // non-null unless a caller assigns null.
            this.customProperties = new CustomProperties();
         }

        #region PUBLIC PROPERTIES
        public int DeviceAddress { get; }
        public int ParentAddress { get; }

        public int Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.address, value);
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
            }
        }

        public CustomProperties CustomProperties
        {
            get
            {
                return this.customProperties;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.customProperties, value);
            }
        }
        #endregion
    }

    public class SubChannelCoreEqualityComparer : IEqualityComparer<SubChannel>
    {
        public bool Equals(SubChannel x, SubChannel y) => (x, y) switch
        {
            (null, null) => true,
            (null, _) => false,
            (_, null) => false,
            _ =>
                x.Address == y.Address &&
                x.Name == y.Name &&
                new CustomPropertiesCoreEqualityComparer().Equals(x.CustomProperties, y.CustomProperties)
        };

        /// <summary>
        /// Only Address and Name are hashed, and leaving CustomProperties out still keeps equal
        /// objects hashing equal. DeviceAddress and ParentAddress play no part in equality.
        /// </summary>
        public int GetHashCode([DisallowNull] SubChannel obj) => HashCode.Combine(obj.Address, obj.Name);
    }
}
