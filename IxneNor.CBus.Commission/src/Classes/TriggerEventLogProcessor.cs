using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Classes;


/// <summary>
/// Processor for Id=-1 - Indicator Kill or Id=112 - Trigger Input Application
/// </summary>
public class TriggerEventLogProcessor: IApplicationLogProcessor
{
    /// <summary>
    /// Returns null for unhandled names or too few tokens; other malformed lines can still throw.
    /// </summary>
    public ApplicationLogData ProcessLogData(string response)
    {
        //Indicatorkill//SL/CBus&Building Manager/5.8/1.15 //Event:Set Global=0000 Level=255 //Unit=GUI: CBus&Building Manager //Server=host/CBus5.8/5.8 //From=254/254:254 *OID=//CBUS/CBC_Local.des/*
        //Event//SL/CBus&Building Manager/5.8/1.15 //Unit=254/254:254 //Unit=1/2/27: Backlight //Server=host/CBus5.8/5.8 //From=254/254:254 *OID=//CBUS/CBC_Local.des/*
        //switching on event app comment text inside the app, not code. Sending with this OID does not make event app flash the text only. 
        
        var oidSplittedResponse = response.Split("OID=", StringSplitOptions.None);
        var allInfo = oidSplittedResponse[0].Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries); //Event//SL/CBus&Building Manager/5.8/1.15 //Unit=254/254:254 //Unit=1/2/27
        // The second token is the name that picks the branch below.
        var appID = allInfo[1].Trim();

      
      
        var applicationSplittedResponse = response.Split("OID=", StringSplitOptions.None);
        // Index 1 holds only the text up to any second occurrence of the name.
        var contentSplittedResponse = applicationSplittedResponse[0].Trim().Split(appID, StringSplitOptions.None);
        if (contentSplittedResponse.Length < 2) //SMS, telephony, temp - broadcast events response handling
            return null;

       var applicationParameters = contentSplittedResponse[1].Trim(); //response content without the app name id
       return GetApplicationLogData(appID, applicationParameters);
    }

    private ApplicationLogData GetApplicationLogData(string appName, string eventParams)
    {
        // Matching is exact and case-sensitive; any other name returns null.
        switch (appName)
        {
            case "indicatorkill":
                var killResponse = eventParams.Split("OID=", StringSplitOptions.None);
                
                var appInfo = killResponse[0].Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries); //15=255 //Unit=254
                // Fewer than two tokens leaves no group or unit to report.
                if (appInfo.Length < 2) 
                    return null; //switching ON indicator kill will produce a response with no device/group number in the appInfo part of contentSplittedResponse;
                var appIndex = appInfo[0].Trim(); //Group or LogicalUnit
                var sourceUnit =  appInfo[1].Trim(); //Unit
               
                var indicatorKillLogData = ProcessParamsAndGetAppLogData(appIndex, sourceUnit);
                indicatorKillLogData.Event = ApplicationLogMessages.TriggerIndicatorKill;
                return indicatorKillLogData;
            
           case "event": //Id=112 - Trigger Input Application
               var needObjectInfo =  eventParams.Split("OID=", StringSplitOptions.None);
               var unitsInfo =  needObjectInfo[0].Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
               // Needs at least three tokens; the first and third supply group and unit.
               if (unitsInfo.Length < 3)  return null;
               var eventTrigger = unitsInfo[0].Trim();
               var parent = unitsInfo[1].Trim();
               var unit = unitsInfo[2].Trim();
               var info = ProcessParamsAndGetAppLogData(eventTrigger, unit);
               // Must follow ProcessParamsAndGetAppLogData, since the message is built from the
               // Group and Device it fills.
               info.Event = string.Format(ApplicationLogMessages.Trigger_Log_Message, info.Group, info.Device);
               return info;
            default:
                return null;
        }
        
    }

    /// <summary>
    /// Group is the last '/' segment and Device the text after the last '=': "1/2/27" and
    /// "//Unit=254/254:254" give "27" and "254/254:254".
    /// </summary>
    private ApplicationLogData ProcessParamsAndGetAppLogData(string appInfo, string sourceUnitInfo)
    {
        var appIndexParts = appInfo.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var appIndex = appIndexParts[appIndexParts.Length - 1].Trim();
        
        var appParameters = sourceUnitInfo.Split('=', StringSplitOptions.None);
        var sourceUnit = appParameters[appParameters.Length - 1];
               
        var data = new ApplicationLogData
        {
            Group = appIndex,
            Device = sourceUnit
        }; 
        return data;
    }
}
