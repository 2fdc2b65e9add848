/*
 * Exposes a timer duration along with the expiry level, expiry ramp rate and timer flash choice,
 * all read-only.
 */
using System;

namespace IxneNor.CBus.PropertyEditor
{
    public interface ILightingTimerWidgetProperty
    {
        public TimeSpan TimerValueDuration { get; }
        public int ExpiryLevel { get; }
        public int ExpiryRampRate { get; }
        public bool UseTimerFlash { get; }
    }
}
