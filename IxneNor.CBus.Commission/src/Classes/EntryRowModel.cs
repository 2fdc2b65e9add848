namespace IxneNor.CBus.Commission.Classes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ReactiveUI;
    using IxneNor.CBus.Models;
    using IxneNor.CBus.Services;

    /// <summary>
    /// One entry (application, group or level) in the paste-conflict screen: its row index, address
    /// and name, and the addresses it may take. The user edits Address and Name.
    /// </summary>
    public class EntryRowModel : ValidatableModel, IEntryRowModel, IDisposable
    {
        private int index;
        private int address;
        private string name;

        public EntryRowModel(int index, int address, string name, IEnumerable<int> initialavailableaddresses = null)
        {
            this.index = index;
            this.address = address;
            this.name = name;
            this.InitialAvailableAddresses = initialavailableaddresses ?? Enumerable.Empty<int>();
        }

        /// <summary>
        /// Copies an entry handed over from the property editor.
        /// </summary>
        public EntryRowModel(IEntryRowModel entry)
            : this(entry.Index, entry.Address, entry.Name, entry.InitialAvailableAddresses)
        {
        }

        public int Index
        {
            get => this.index;
            set => this.RaiseAndSetIfChanged(ref this.index, value);
        }

        public int Address
        {
            get => this.address;
            set => this.RaiseAndSetIfChanged(ref this.address, value);
        }

        public string Name
        {
            get => this.name;
            set => this.RaiseAndSetIfChanged(ref this.name, value);
        }

        public IEnumerable<int> InitialAvailableAddresses { get; }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
