/*
 * Holds one log entry row (application, group, device, date-time and event message) as string
 * properties that raise ReactiveUI change notifications. DateAndTime is held as text rather than a
 * DateTime, so it is shown as given and never parsed here.
 */
using ReactiveUI;

namespace IxneNor.CBus.Models
{
    public class ApplicationLogData : ReactiveObject
    {
        private string application;
        private string group;
        private string device;
        private string dateandtime;
        private string eventmessage;

        public string Application
        {
            get => application;
            set => this.RaiseAndSetIfChanged(ref application, value);
        }

        public string Group
        {
            get => group;
            set => this.RaiseAndSetIfChanged(ref group, value);
        }

        public string Device
        {
            get => device;
            set => this.RaiseAndSetIfChanged(ref device, value);
        }

        public string DateAndTime
        {
            get => dateandtime;
            set => this.RaiseAndSetIfChanged(ref dateandtime, value);
        }

        /// <summary>
        /// The property is named Event but is backed by the eventmessage field.
        /// </summary>
        public string Event
        {
            get => eventmessage;
            set => this.RaiseAndSetIfChanged(ref eventmessage, value);
        }

        public ApplicationLogData()
        {
        }
    }
}
