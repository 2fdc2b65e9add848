/*
 * Read-only row exposing an index, address, name and initially available addresses.
 */
using System.Collections.Generic;

namespace IxneNor.CBus.Services
{
    public interface IEntryRowModel
    {
        int Index { get; }

        int Address { get; }

        string Name { get; }

        IEnumerable<int> InitialAvailableAddresses { get; }
    }
}
