/*
 * Device-change event data with an init-only network address and a settable operation.
 */
using System;

namespace IxneNor.CBus.Services
{
    public class DevicesChangedEventArgs : EventArgs
    {
        public int NetworkAddress { get; init; }

        public OperationTypes Operation { get; set; }
    }
}
