/*
 * Builds an ApplicationLogData for an enable-control log line, reporting the channel from token 3
 * and the device from token 4.
 */
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using System;

namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>
    /// The enable control log processor.
    /// </summary>
    public class EnableControlLogProcessor : IApplicationLogProcessor
    {
        /// <summary>
        /// Process log data
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public ApplicationLogData ProcessLogData(string response)
        {
            // Text from the first "OID=" onward is dropped before splitting on single spaces with
            // empty entries kept. At least five tokens are required, or the indexed reads below
            // throw IndexOutOfRangeException.
            string[] tempResponse = response.Split("OID=", StringSplitOptions.None)[0].Trim().Split(' ', StringSplitOptions.None);
            string eventType = tempResponse[1].Trim();
            string source = tempResponse[2].Trim();
            string channelId = tempResponse[3].Trim();
            string eventDevice = tempResponse[4].Trim();
            string[] arraySource = source.Split('/', StringSplitOptions.RemoveEmptyEntries);
            string application = arraySource.Length >= 4 ? arraySource[3] : string.Empty;
            string[] arrayDevice = eventDevice.Split('=', StringSplitOptions.None);
            // The device is the last '='-separated part of token 4, so "u=5" yields "5".
            string deviceInfo = arrayDevice[arrayDevice.Length - 1];
            // Only the channel reaches the event message. The device goes into its own field, and
            // Application and Group are not set here.
            string eventInfo = string.Format(ApplicationLogMessages.Enable_Control, channelId);

            return new ApplicationLogData()
            {
                Device = deviceInfo,
                Event = eventInfo
            };
        }
    }
}
