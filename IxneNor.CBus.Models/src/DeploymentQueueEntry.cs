using System;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// One row of the deployment queue display.
    /// </summary>
    public class DeploymentQueueEntry
    {
        public DeploymentStatus Status { get; set; }

        public string Activity { get; set; }

        /// <summary>
        /// Gets the date adding the item to the queue. Default is DateTime.Now
        /// </summary>
        public DateTime Added { get; private set; }

        /// <summary>
        /// Held as preformatted text, not as a TimeSpan.
        /// </summary>
        public string Duration { get; set; }

        public string Message { get; set; }

        public string Route { get; set; }

        public string StatusIcon { get; set; }

        /// <summary>
        /// Gets a formatted string to display as a tooltip for the date item was added to the queue
        /// </summary>
        public string AddedToolTipText => Added.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);

        /// <summary>
        /// Initializes a new instance of the DeploymentQueueEntry display object by setting the date/time of addition to the queue
        /// </summary>
        public DeploymentQueueEntry()
        {
            // Local time, not UTC. The setter is private, so this construction time is the only
            // value Added ever gets.
            Added = DateTime.Now;
        }
    }
}
