using System;
using System.Collections.Generic;
using ReactiveUI;

namespace IxneNor.CBus.Services
{
    /// <summary>
    /// Entry in PropertyEditor form
    /// </summary>
    public class EntryRowModelDO : IEntryRowModel
    {
        private int index;
        public int Index
        {
            get => index;
            set => index = value;
        }

        private int address;
        /// <summary>
        /// Entry Address
        /// </summary>
        public int Address
        {
            get => address;
            set => address = value;
        }

        private string name;
        /// <summary>
        /// The Name of the entry
        /// </summary>
        public string Name
        {
            get => name;
            set => name = value;
        }
        
        /// <summary>
        /// The initial list of Addresses that the EntryValidator allows for the Address entry
        /// </summary>
        public IEnumerable<int> InitialAvailableAddresses { get; set; }


        /// <summary>
        /// Parameterized constructor of EntryRowModelDO class
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="address">Entry address</param>
        /// <param name="name">The Entry Name</param>
        /// <param name="initialavailableaddresses">The initial list of Addresses that the EntryValidator allows for the Address entry</param>
        public EntryRowModelDO(int index, int address, string name, IEnumerable<int> initialavailableaddresses = null)
        {
            // Values are stored as given. Address is not checked against InitialAvailableAddresses
            // and Name may be null.
            Index = index;
            Address = address;
            Name = name;
            // When no list is passed, InitialAvailableAddresses stays null, so readers must handle
            // null rather than an empty list.
            if (initialavailableaddresses != null)
            {
                InitialAvailableAddresses = initialavailableaddresses;
            }
        }
    }
}
