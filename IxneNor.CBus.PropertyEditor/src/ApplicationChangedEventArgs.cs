/*
 * Event data pairing an application name with the Application value now associated with it; both
 * are set in the constructor and read-only.
 */
using System;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.PropertyEditor
{
    public class ApplicationChangedEventArgs : EventArgs
    {
        public string ApplicationName { get; }
        public Application NewValue { get; }

        public ApplicationChangedEventArgs(string applicationName, Application newValue)
        {
            ApplicationName = applicationName;
            NewValue = newValue;
        }
    }
}
