/*
 * Event data carrying a network, device address and line number, which can only be set during
 * initialization.
 */
using System;

namespace IxneNor.CBus.Services
{
    public class DaliDevicesChangedEventArgs : EventArgs
    {
        public int NetworkAddress { get; init; }
        public int DeviceAddress { get; init; }
        public int LineNumber { get; init; }
    }
}
