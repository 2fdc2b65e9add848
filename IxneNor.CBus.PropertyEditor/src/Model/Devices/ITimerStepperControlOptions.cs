/*
 * Both bounds default to null for each option name. Implementers override only the limits they
 * enforce.
 */
using System;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface ITimerStepperControlOptions
    {
        TimeSpan? Minimum(string timerStepperOptionName) => null;
        TimeSpan? Maximum(string timerStepperOptionName) => null;
    }
}
