/*
 * Turns one media-transport log response into an ApplicationLogData whose Event is a formatted
 * message and whose Device is the text after the last '=' of one chosen token. ProcessLogData
 * drops everything from the first "OID=" onward. GetApplicationLogData then splits the rest on
 * single spaces, picks a branch by the second token and reads fields from fixed positions. Coded
 * values go through small lookup helpers that return wording from ApplicationLogMessages. The
 * helpers keep no state, so calls need no particular order, and commands outside the switch yield
 * null.
 */
using System;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>
    /// Holds no fields, so one instance can parse any number of responses in any order.
    /// </summary>
    public class MediaTransportLogProcessor : IApplicationLogProcessor
    {
        /// <summary>
        /// Split("OID=")[0] keeps only the text before the first "OID=", or the whole string when
        /// the marker is absent. Trim removes the space that separates the marker from the
        /// preceding token. A null response throws here.
        /// </summary>
        public ApplicationLogData ProcessLogData(string response)
        {
            return GetApplicationLogData(response.Split("OID=")[0].Trim());
        }

        /// <summary>
        /// Tokens are positional: index 1 is the command, index 2 is never read, and each branch
        /// reads fixed indices after that. A response with fewer tokens than a branch reads throws
        /// IndexOutOfRangeException. Split(' ') keeps empty entries, so two adjacent spaces shift
        /// every later index by one.
        /// </summary>
        private ApplicationLogData GetApplicationLogData(string response)
        {
            var info = string.Empty;
            var responseParts = response.Split(' ');
            var cmd = responseParts[1].Trim();


            // The switch matches the lower-cased command, but the branches inside compare the
            // original token case-sensitively. A command such as "PLAY" therefore enters its case,
            // matches no inner branch and returns with an empty Event while Device is still
            // filled.
            switch (cmd.ToLower())
            {
                case "category_name":
                case "selection_name":
                case "track_name":

                    // In name commands, index 4 is a position code worded by the helper for that
                    // command, and index 8 is the token whose last '=' part becomes the device.
                    // For example, "a=b=c" gives "c", and a token without '=' is used whole.
                    var commandName = responseParts[1].Trim();
                    var address = responseParts[3].Trim();
                    var appWni = responseParts[4].Trim();
                    var manufacturer = responseParts[5].Trim();
                    var deviceType = responseParts[6].Trim();
                    var group = responseParts[7].Trim();
                    var deviceCategoryGroup = responseParts[8].Trim();
                    var deviceCategoryGroupSplits = deviceCategoryGroup.Split('=');
                    var category = deviceCategoryGroupSplits[deviceCategoryGroupSplits.Length - 1];

                    // All three commands share MediaTransport_NameIdentification with the same six
                    // arguments; only the helper that words the code at index 4 differs.
                    if (commandName == "category_name")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_NameIdentification, address, CategoryWniInfo(appWni), manufacturer, deviceType, group, category);
                    }
                    else if (commandName == "selection_name")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_NameIdentification, address, SelectionWniInfo(appWni), manufacturer, deviceType, group, category);
                    }
                    else if (commandName == "track_name")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_NameIdentification, address, TrackNameWniInfo(appWni), manufacturer, deviceType, group, category);
                    }

                    return new ApplicationLogData
                    {
                        Event = info,
                        Device = category
                    };

                // Enumerate responses carry fewer fields than name responses, so the category
                // token sits at index 6 rather than 8. Index 4 is a type code worded by TypeInfo.
                case "enumerate":

                    var command = responseParts[1].Trim();
                    var address1 = responseParts[3].Trim();
                    var type = responseParts[4].Trim();
                    var group1 = responseParts[5].Trim();
                    var deviceCategoryGroup1 = responseParts[6].Trim();
                    var deviceCategoryGroupSplits1 = deviceCategoryGroup1.Split('=');
                    var category1 = deviceCategoryGroupSplits1[deviceCategoryGroupSplits1.Length - 1];


                    if (command == "enumerate")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_Enumerate, address1, TypeInfo(type), group1, category1);
                    }

                    return new ApplicationLogData
                    {
                        Event = info,
                        Device = category1
                    };

                // In enumeration-size responses, index 5 and index 6 hold the two device
                // descriptors and the category token moves to index 7. There is no group field
                // here.
                case "enumeration_size":

                    var command1 = responseParts[1].Trim();
                    var address2 = responseParts[3].Trim();
                    var type1 = responseParts[4].Trim();
                    var manufacturer1 = responseParts[5].Trim();
                    var deviceType1 = responseParts[6].Trim();
                    var deviceCategoryGroup2 = responseParts[7].Trim();
                    var deviceCategoryGroupSplits2 = deviceCategoryGroup2.Split('=');
                    var category2 = deviceCategoryGroupSplits2[deviceCategoryGroupSplits2.Length - 1];

                    if (command1 == "enumeration_size")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_Enumerate_Size, address2, TypeInfo(type1), deviceType1, manufacturer1, category2);
                    }

                    return new ApplicationLogData
                    {
                        Event = info,
                        Device = category2
                    };

                // Transport operations share one layout: index 3 goes into the message as is,
                // index 4 is an operation code, and index 5 is the token whose last '=' part is
                // the device. Most commands word the code through their own helper, but
                // select_selection, select_category and set_track put the raw code into their own
                // templates.
                case "forward":
                case "next_category":
                case "next_selection":
                case "next_track":
                case "pause":
                case "repeat":
                case "rewind":
                case "select_selection":
                case "select_category":
                case "set_track":
                case "shuffle":
                case "source_power":

                    var cmdName = responseParts[1].Trim();
                    var cni = responseParts[3].Trim();
                    var operation = responseParts[4].Trim();
                    var categoryState = responseParts[5].Trim();
                    var split = categoryState.Split('=');
                    var category3 = split[split.Length - 1];

                    // For example, a forward command with code "4" formats
                    // MediaTransport_Operation with index 3, with ForwardOperationInfo("4"), which
                    // is FastForward At FourX Speed joined by Space, and with the device part.
                    if (cmdName == "forward")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_Operation, cni, ForwardOperationInfo(operation), category3);
                    }
                    else if (cmdName == "next_category")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_Operation, cni, NextCategoryOperationInfo(operation), category3);
                    }
                    else if (cmdName == "next_selection")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_Operation, cni, NextSelectionOperationInfo(operation), category3);
                    }
                    else if (cmdName == "next_track")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_Operation, cni, NextTrackOperationInfo(operation), category3);
                    }
                    else if (cmdName == "pause")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_Operation, cni, PauseTrackOperationInfo(operation), category3);
                    }
                    else if (cmdName == "repeat")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_Operation, cni, RepeatOperationInfo(operation), category3);
                    }
                    else if (cmdName == "rewind")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_Operation, cni, RewindOperationInfo(operation), category3);
                    }
                    else if (cmdName == "select_selection")
                    {
                        info = string.Format(ApplicationLogMessages.Mediatransport_SetSelection, cni, operation, category3);
                    }
                    else if (cmdName == "select_category")
                    {
                        info = string.Format(ApplicationLogMessages.Mediatransport_SetCategory, cni, operation, category3);
                    }
                    else if (cmdName == "set_track")
                    {
                        info = string.Format(ApplicationLogMessages.Mediatransport_SetTrack, cni, operation, category3);
                    }
                    else if (cmdName == "shuffle")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_Operation, cni, ShuffleOperationInfo(operation), category3);
                    }
                    else if (cmdName == "source_power")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_Operation, cni, SourcePowerControlOperationInfo(operation), category3);
                    }

                    return new ApplicationLogData
                    {
                        Event = info,
                        Device = category3
                    };

                // These commands carry no operation code, so the device token sits at index 4.
                // play uses its own template, while status_request and stop share
                // MediaTransport_MediaLinkGroup.
                case "play":
                case "status_request":
                case "stop":

                    var cmd1 = responseParts[1].Trim();
                    var cni1 = responseParts[3].Trim();
                    
                    var category4 = responseParts[4].Trim();
                    var cSplit = category4.Split('=');
                    var cCategory = cSplit[cSplit.Length - 1];

                    if (cmd1 == "play")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_Play, cni1, cCategory);
                    }
                    else if (cmd1 == "status_request" || cmd1 == "stop")
                    {
                        info = string.Format(ApplicationLogMessages.MediaTransport_MediaLinkGroup, cni1, cCategory);
                    }

                    return new ApplicationLogData
                    {
                        Event = info,
                        Device = cCategory
                    };
                // An unrecognised command gives no object at all, not an ApplicationLogData with
                // empty fields.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps position codes "0" to "6" to wording followed by a literal space and the Category
        /// word. "3" and "4" both give Reserved. Any other text, including "7" or " 0", gives an
        /// empty string. For example, "5" gives Previous + " " + Category.
        /// </summary>
        private string CategoryWniInfo(string wni)
        {
            switch (wni)
            {
                case "0":
                    return ApplicationLogMessages.Current + " " + ApplicationLogMessages.Category;
                case "1":
                    return ApplicationLogMessages.Next + " " + ApplicationLogMessages.Category;
                case "2":
                    return ApplicationLogMessages.NextPlusOne + " " + ApplicationLogMessages.Category;
                case "3":
                    return ApplicationLogMessages.Reserved + " " + ApplicationLogMessages.Category;
                case "4":
                    return ApplicationLogMessages.Reserved + " " + ApplicationLogMessages.Category;
                case "5":
                    return ApplicationLogMessages.Previous + " " + ApplicationLogMessages.Category;
                case "6":
                    return ApplicationLogMessages.PreviousMinusOne + " " + ApplicationLogMessages.Category;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same code table as CategoryWniInfo, but the Selection word is appended instead.
        /// </summary>
        private string SelectionWniInfo(string wni)
        {
            switch (wni)
            {
                case "0":
                    return ApplicationLogMessages.Current + " " + ApplicationLogMessages.Selection;
                case "1":
                    return ApplicationLogMessages.Next + " " + ApplicationLogMessages.Selection;
                case "2":
                    return ApplicationLogMessages.NextPlusOne + " " + ApplicationLogMessages.Selection;
                case "3":
                    return ApplicationLogMessages.Reserved + " " + ApplicationLogMessages.Selection;
                case "4":
                    return ApplicationLogMessages.Reserved + " " + ApplicationLogMessages.Selection;
                case "5":
                    return ApplicationLogMessages.Previous + " " + ApplicationLogMessages.Selection;
                case "6":
                    return ApplicationLogMessages.PreviousMinusOne + " " + ApplicationLogMessages.Selection;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Codes "0", "1" and "2" select Category, Selection or Track. Any other value gives an
        /// empty string, which leaves that slot of the enumerate messages blank.
        /// </summary>
        private string TypeInfo(string type)
        {
            switch (type)
            {
                case "0":
                    return ApplicationLogMessages.Category;
                case "1":
                    return ApplicationLogMessages.Selection;
                case "2":
                    return ApplicationLogMessages.Track;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only the even codes 0 to 12 are mapped, and each step of 2 doubles the speed word. For
        /// example, "6" gives FastForward At EightX Speed joined by Space, while "0" ceases fast
        /// forward and returns to normal speed. Odd or larger codes give an empty string.
        /// </summary>
        private string ForwardOperationInfo(string operation)
        {
            var cease = ApplicationLogMessages.Cease;
            var space = ApplicationLogMessages.Space;
            var fastForward = ApplicationLogMessages.FastForward;
            var comma = ApplicationLogMessages.Comma;
            var at = ApplicationLogMessages.At;
            var speed = ApplicationLogMessages.Speed;

            switch (operation)
            {
                case "0":
                    return cease + space + fastForward + comma + space + ApplicationLogMessages.PlayAtNormalSpeed;
                case "2":
                    return fastForward + space + at + space + ApplicationLogMessages.TwoX + space + speed;
                case "4":
                    return fastForward + space + at + space + ApplicationLogMessages.FourX + space + speed;
                case "6":
                    return fastForward + space + at + space + ApplicationLogMessages.EightX + space + speed;
                case "8":
                    return fastForward + space + at + space + ApplicationLogMessages.SixteenX + space + speed;
                case "10":
                    return fastForward + space + at + space + ApplicationLogMessages.ThirtyTwoX + space + speed;
                case "12":
                    return fastForward + space + at + space + ApplicationLogMessages.SixtyFourX + space + speed;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only the exact text "0" means previous; every other value, including an empty or
        /// unexpected code, is worded as next.
        /// </summary>
        private string NextCategoryOperationInfo(string operation)
        {
            var space = ApplicationLogMessages.Space;

            return operation == "0"
                ? ApplicationLogMessages.Select + space + ApplicationLogMessages.Previous + space + ApplicationLogMessages.Category
                : ApplicationLogMessages.Select + space + ApplicationLogMessages.Next + space + ApplicationLogMessages.Category;
        }

        /// <summary>
        /// Same rule as NextCategoryOperationInfo: "0" is previous and anything else is next,
        /// ending with the Selection word.
        /// </summary>
        private string NextSelectionOperationInfo(string operation)
        {
            var space = ApplicationLogMessages.Space;

            return operation == "0"
                ? ApplicationLogMessages.Select + space + ApplicationLogMessages.Previous + space + ApplicationLogMessages.Selection
                : ApplicationLogMessages.Select + space + ApplicationLogMessages.Next + space + ApplicationLogMessages.Selection;
        }

        /// <summary>
        /// Same rule again, ending with the Track word.
        /// </summary>
        private string  NextTrackOperationInfo(string operation)
        {
            var space = ApplicationLogMessages.Space;

            return operation == "0"
                ? ApplicationLogMessages.Select + space + ApplicationLogMessages.Previous + space + ApplicationLogMessages.Track
                : ApplicationLogMessages.Select + space + ApplicationLogMessages.Next + space + ApplicationLogMessages.Track;
        }

        /// <summary>
        /// "0" means pause; any other value is worded as resuming the track.
        /// </summary>
        private string PauseTrackOperationInfo(string operation)
        {
            return operation == "0"
                ? ApplicationLogMessages.PauseTrack
                : ApplicationLogMessages.ResumePlayingTrack;
        }

        /// <summary>
        /// Codes 1 to 254 and 255 both give RepeatCurrentTrack. Convert.ToInt32 runs only when the
        /// code is not "0", and it throws FormatException for non-numeric text or OverflowException
        /// for values beyond Int32. A negative code such as "-3" passes the &lt;= 254 test, and
        /// values above 255 give an empty string.
        /// </summary>
        private string RepeatOperationInfo(string operation)
        {
            if (operation == "0")
            {
                return ApplicationLogMessages.RepeatIsOff;
            }
            else if (Convert.ToInt32(operation) <= 254)
            {
                return ApplicationLogMessages.RepeatCurrentTrack;
            }
            else if (operation == "255")
            {
                return ApplicationLogMessages.RepeatCurrentTrack;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Works like ForwardOperationInfo but uses the Rewind word. "0" ceases rewinding, even
        /// codes 2 to 12 give speeds from 2x to 64x, and other codes give an empty string.
        /// </summary>
        private string RewindOperationInfo(string operation)
        {
            var cease = ApplicationLogMessages.Cease;
            var space = ApplicationLogMessages.Space;
            var rewind = ApplicationLogMessages.Rewind;
            var comma = ApplicationLogMessages.Comma;
            var at = ApplicationLogMessages.At;
            var speed = ApplicationLogMessages.Speed;

            switch (operation)
            {
                case "0":
                    return cease + space + rewind + comma + space + ApplicationLogMessages.PlayAtNormalSpeed;
                case "2":
                    return rewind + space + at + space + ApplicationLogMessages.TwoX + space + speed;
                case "4":
                    return rewind + space + at + space + ApplicationLogMessages.FourX + space + speed;
                case "6":
                    return rewind + space + at + space + ApplicationLogMessages.EightX + space + speed;
                case "8":
                    return rewind + space + at + space + ApplicationLogMessages.SixteenX + space + speed;
                case "10":
                    return rewind + space + at + space + ApplicationLogMessages.ThirtyTwoX + space + speed;
                case "12":
                    return rewind + space + at + space + ApplicationLogMessages.SixtyFourX + space + speed;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only the exact codes "0" and "255" are worded. Values in between give an empty string,
        /// whereas RepeatOperationInfo words them.
        /// </summary>
        private string ShuffleOperationInfo(string operation)
        {
            if (operation == "0")
            {
                return ApplicationLogMessages.ShuffleIsOff;
            }
            else if (operation == "255")
            {
                return ApplicationLogMessages.ShuffleIsOn;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Any value other than "0", even an empty token, is worded as power on.
        /// </summary>
        private string SourcePowerControlOperationInfo(string operation)
        {
            return operation == "0"
                ? ApplicationLogMessages.PowerOff
                : ApplicationLogMessages.PowerOn;
        }

        /// <summary>
        /// Unlike the category and selection tables, codes "3" and "4" give Reserved alone without
        /// the Track word. The joins use ApplicationLogMessages.Space rather than a literal space.
        /// </summary>
        private string TrackNameWniInfo(string wni)
        {
            var space = ApplicationLogMessages.Space;
            var track = ApplicationLogMessages.Track;

            switch (wni)
            {
                case "0":
                    return ApplicationLogMessages.Current + space + track;
                case "1":
                    return ApplicationLogMessages.Next + space + track;
                case "2":
                    return ApplicationLogMessages.NextPlusOne + space + track;
                case "3":
                    return ApplicationLogMessages.Reserved;
                case "4":
                    return ApplicationLogMessages.Reserved;
                case "5":
                    return ApplicationLogMessages.Previous + space + track;
                case "6":
                    return ApplicationLogMessages.PreviousMinusOne + space + track;
                default:
                    return string.Empty;
            }
        }
    }
}
