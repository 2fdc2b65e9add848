/*
 * Turns an application-log pause or resume line into a record that carries only an event text.
 */
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Models;
using IxneNor.CBus.Language;
using System;

namespace IxneNor.CBus.Commission.Classes;

public class AppLogPauseResumeLogProcessor : IApplicationLogProcessor
{
    public ApplicationLogData ProcessLogData(string response)
    {
        // Only token 1 equal to "paused" picks the paused message, and any other value reads as
        // resumed.
        var logData = response.Split("OID=", StringSplitOptions.None)[0].Trim().Split(' ');
        return new ApplicationLogData()
        {
            Event = logData[1] == "paused" ? ApplicationLogMessages.Application_Log_Pasued : ApplicationLogMessages.Application_Log_Resumed
        };
    }
}
