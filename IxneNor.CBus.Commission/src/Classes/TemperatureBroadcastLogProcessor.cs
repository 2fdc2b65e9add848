/*
 * Turns one temperature broadcast log line into an ApplicationLogData purely by token position.
 * The part before "OID=" is split on single spaces with empty entries kept, so a double space
 * shifts every later index. Group comes from the third token and Device from the fifth, and Event
 * is left empty.
 */
using System;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Classes;


/// <summary>
/// Processor for Id=247 - Temperature Broadcast Application
/// </summary>
public class TemperatureBroadcastLogProcessor: IApplicationLogProcessor
{
    public ApplicationLogData ProcessLogData(string response)
    {
        //TEMP:SENSOR/30/0/120/1 Level=+32C//TEMP:SENSOR 1 Zone: Room 24 //Unit=254/254:254 *OID=//CBUS/CBC_Local.des/*
        //TEMP:SENSOR/6/0/40/0 T1 Level=+28C//TEMP:SENSOR 1 Zone: Room 4 //Unit=254/254:254 *OID=//CBUS/CBC_Local.des/*
        var oidSplittedResponse = response.Split("OID=", StringSplitOptions.None);
        var allInfo = oidSplittedResponse[0].Trim().Split(' ', StringSplitOptions.None);
        var appIdWithValue = allInfo[1].Trim();
        var tempInfo = allInfo[2].Trim(); //30/0/120/1

        string[] tempInfoPartsContents = tempInfo.Split('/',StringSplitOptions.None);
        // A token such as "30/0/120/1" gives Group "1"; with fewer than four '/' parts, Group is
        // empty.
        string appID = tempInfoPartsContents.Length >= 4 ? tempInfoPartsContents[3] : string.Empty;
        
        var sourceUnit = allInfo[4].Trim();
        // Device is the text after the last '=', so "Unit=254/254:254" gives "254/254:254", and a
        // token with no '=' is used whole.
        var sourceUnitParts = sourceUnit.Split(('='), StringSplitOptions.None);
        var sourceUnitInfo = sourceUnitParts[sourceUnitParts.Length - 1]; //254:254

        var result = new ApplicationLogData() 
        {
            Event = "",
            Group = appID,
            Device = sourceUnitInfo
        };
        return result;
    }
}
