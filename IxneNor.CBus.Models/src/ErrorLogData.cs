/*
 * Parses one space-separated error log line into typed fields. A first pass takes the text between
 * the first space and '//' as a marker, splits the log on it, and reads a
 * project/network[/application] path from the word that follows. A second pass reads fixed word
 * positions 3 to 11 of the whole line for the message type, device type, flags, error code, device
 * and channel IDs and a data byte. Malformed input throws from indexing or integer conversion, and
 * nothing here catches it.
 */
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using System;

namespace IxneNor.CBus.Models
{
    public class ErrorLogData
    {
        public ErrorLogData(string errorLog)
        {
            // The whole log is split on the trimmed marker, and the piece after it must begin with
            // the path word.
            var changeNameStatus = GetChangedAppNameFromResponse(errorLog).Trim();
            var splittedResult = errorLog.Split(changeNameStatus, StringSplitOptions.RemoveEmptyEntries);
            // Only the first word of that piece is the path, e.g. 'Site/254/56' gives project
            // 'Site', network '254' and application '56'.
            var splitedTemplate = splittedResult[1].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var splittedNetworkParam = splitedTemplate[0].Split('/', StringSplitOptions.RemoveEmptyEntries);
            string projectName = splittedNetworkParam[0].Trim();
            string networkAddress = splittedNetworkParam[1].Trim();
            // A two-segment path leaves applicationAddress empty.
            string applicationAddress = splittedNetworkParam.Length >= 3 ? splittedNetworkParam[2].Trim() : string.Empty;

            // StringSplitOptions.None keeps empty entries, so a double space shifts every fixed
            // index below.
            var errorLogSplitResult = errorLog.Split(' ', StringSplitOptions.None);
            string typeOfData = errorLogSplitResult[3].Trim();
            string deviceType = errorLogSplitResult[4].Trim();
            string mostRecent = errorLogSplitResult[5].Trim();
            string mostSevere = errorLogSplitResult[7].Trim();
            string errorCode = errorLogSplitResult[8].Trim();
            string deviceId = errorLogSplitResult[9].Trim();
            string channelId = errorLogSplitResult[10].Trim();
            string isAck = errorLogSplitResult[6].Trim();
            string dataByte2 = errorLogSplitResult[11].Trim();
            // The helper's result for dataByte2 is left-padded with '0' to at least three
            // characters and stored in Errorcode in place of errorCode.
            string dataByte2Formatted = DataHelper.ConvertToBinary(Convert.ToInt32(dataByte2)).PadLeft(3, '0');
            // The flags accept only 'y' or '1'; any other text, including 'Y', counts as false.
            bool isMostRecent = mostRecent == "y" || mostRecent == "1";
            bool isMostSevere = mostSevere == "y" || mostSevere == "1";
            (string Description, int Severity) errorDetails = errorCode switch
            {
                "0" => (Networks.Network_ErrorMessage_ALLOK, 0),
                "1" => (Networks.Network_ErrorMessage_OK, 1),
                "2" => (Networks.Network_ErrorMessage_MinorFailure, 2),
                "3" => (Networks.Network_ErrorMessage_GeneralFailure, 3),
                "4" => (Networks.Network_ErrorMessage_ExtremeFailure, 4),
                _ => ("Unkown", int.Parse(errorCode))
            };
            // Codes '0' to '4' select a localized message with severity equal to the code. Another
            // numeric code such as '7' gets the fixed text 'Unkown' and severity 7, and a
            // non-numeric code throws in int.Parse.
            string description = errorDetails.Description;
            int severity = errorDetails.Severity;
            // Each set flag adds its label and a comma, and the three parts are joined by spaces,
            // so with neither flag set the text is two spaces followed by the description.
            string errorStatus = $"{(isMostRecent ? Networks.Error_MostRecent + "," : "")} {(isMostSevere ? Networks.Error_MostSevere + "," : "")} {description}";


            ProjectName = projectName;
            DeviceID = Convert.ToInt32(deviceId);
            // Left at its default when there is no third path segment.
            if (applicationAddress.Length > 0)
                ApplicationAddress = Convert.ToInt32(applicationAddress);
            Networkaddress = Convert.ToInt32(networkAddress);
            ChannelID = Convert.ToInt32(channelId);
            MessageType = typeOfData;
            DeviceCategory = deviceType;
            Errorcode = dataByte2Formatted;
            ErrorStatus = errorStatus;
            IsAcknowledged = isAck == "y" || isAck == "1";
            MostRecent = isMostRecent;
            MostSevere = isMostSevere;
            Severity = severity;
            DataByte2 = dataByte2;
            // Errordescription is always left empty here.
            Errordescription = string.Empty;
        }

        public string ProjectName { get; set; }

        public int ApplicationAddress { get; set; }

        public int Networkaddress { get; set; }

        public int DeviceID { get; set; }

        public int ChannelID { get; set; }

        public string Errorcode { get; set; }

        public string Errordescription { get; set; }

        public string ErrorStatus { get; set; }

        public bool IsAcknowledged { get; set; }

        public bool MostRecent { get; set; }

        public bool MostSevere { get; set; }

        public int Severity { get; set; }
        public string MessageType { get; set; }
        public string DeviceCategory { get; set; }
        public string DataByte2 { get; set; }

        /// <summary>
        /// Returns the text from just after the first space up to, but not including, the character
        /// before the first '//'. For example, 'E Proj X//...' gives 'Proj ', which the caller
        /// trims to 'Proj'. Without a '//' far enough past the first space, the length goes
        /// negative and Substring throws.
        /// </summary>
        private string GetChangedAppNameFromResponse(string response)
        {
            int spaceindex = response.IndexOf(' ');
            int indexOfForwardslash = response.IndexOf("//");
            int length = indexOfForwardslash - spaceindex - 2;
            string projectName = response.Substring(spaceindex + 1, length);
            return projectName;
        }
    }
}
