/*
 * Reads and writes a key's custom function events. The getter returns a nullable tuple of four
 * integers, so callers must handle null. IsCustomFunction reports whether custom function mode is
 * on as an observable stream of bools.
 */
using System;

#nullable enable
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface INccKeyInputCustomFunctionSupport
    {
        (int shortPressed, int shortRelease, int longPress, int longRelease)? GetCustomFunctionEvents();

        void SetCustomFunctionEvents(NccKeyInputCustomFunctionEventsDetails customFunctionDetails);

        IObservable<bool> IsCustomFunction();
    }
}
#nullable restore
