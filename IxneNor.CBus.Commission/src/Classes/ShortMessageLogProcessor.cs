/*
 * Parses one short-message event log line into an ApplicationLogData. The application name is cut
 * out by character positions, and the text that follows that name becomes Event. The value after
 * '=' in the last space-separated token before any "OID=" becomes Device.
 */
using System;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Classes;

/// <summary>
/// Processor for Id=115 - SMS:Event Application
/// </summary>
public class ShortMessageLogProcessor: IApplicationLogProcessor
{
    public ApplicationLogData ProcessLogData(string response)
    {
        //SMS:Event//SL/CBusWin 4.1 Beta/2.7/2.8/1.15/Event Trigger=0003 //Group 13: DVSMS8.0 //Unit=8010/2=IN8-NSW //Server=Vm1/CBusWin/4.1 //From=8010/2:9
        //SMS:Event//SL/CBusWin 4.1 Beta/2.7/2.8/1.15/Event Trigger=0003 //Group 13: DVSMS8.0 //Unit=8010/2=IN8-NSW //Server=Vm1/CBusWin/4.1 //From=8010/2:9 *OID=//CBUS/GDV_TEST.DES/*
        int firstIndexOfSpace = response.Trim().IndexOf(' ');
        int indexOfStartString = response.IndexOf("//");
        // Substring then starts just after the first space and stops one character before the
        // first "//", dropping the character that precedes it.
        int length = indexOfStartString - firstIndexOfSpace - 2;
        string applicationName = response.Substring(firstIndexOfSpace+1, length).Trim();

        // Event is taken from the second non-empty piece left after splitting on the name.
        var eventSplittedResponse = response.Trim().Split(applicationName, StringSplitOptions.RemoveEmptyEntries);
        var appIdWithVersion = eventSplittedResponse[1].Trim();

        var oidSplittedResponse = response.Trim().Split("OID=", StringSplitOptions.None);
        var allInfo = oidSplittedResponse[0].Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // For a line ending "//From=8010/2:9" with no "OID=", the last token splits on '=' into
        // "//From" and "8010/2:9", so Device is "8010/2:9".
        var oidInfo = allInfo[allInfo.Length - 1].Trim().Split('=', StringSplitOptions.RemoveEmptyEntries);
        var oid = oidInfo[1].Trim();
        
        var data = new ApplicationLogData
        {
            Event = appIdWithVersion,
            Device = oid
        }; 
        return data;
    }
}
