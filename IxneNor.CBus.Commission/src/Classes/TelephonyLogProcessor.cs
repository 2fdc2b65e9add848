using System;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Classes;

/// <summary>
/// Processor for Id=113 - Telephony:Event Application
/// </summary>
public class TelephonyLogProcessor: IApplicationLogProcessor
{
    public ApplicationLogData ProcessLogData(string response)
    {
        //Telephony:Event//SL/CBus&Building Manager/5.8/1.15/Event Trigger=0000 //Group 255: - ungranted - //Unit=GUI: CBus&Building Manager //Server=host/CBus5.8/5.8 //From=254/254:254 *OID=//CBUS/CBC_Local.des/*
        //Telephony:Event//SL/CBusWin 4.1 Beta/2.7/2.8/1.15/Event Trigger=0003 //Group 13: DVSMS8.0 //Unit=8010/2=IN8-NSW //Server=Vm1/CBusWin/4.1 //From=8010/2:9
        //Telephony:Event//SL/CBusWin 4.1 Beta/2.7/2.8/1.15/Event Trigger=0003 //Group 13: DVSMS8.0 //Unit=8010/2=IN8-NSW //Server=Vm1/CBusWin/4.1 //From=8010/2:9 *OID=//CBUS/GDV_TEST.DES/*
        int firstIndexOfSpace = response.Trim().IndexOf(' ');
        int indexOfStartString = response.IndexOf("//");
        // The name spans from after the first space to the first "//", less the character before
        // it; "//" before the space gives a negative length and throws.
        int length = indexOfStartString - firstIndexOfSpace - 2;
        string applicationName = response.Substring(firstIndexOfSpace+1, length).Trim();

        var eventSplittedResponse = response.Trim().Split(applicationName, StringSplitOptions.RemoveEmptyEntries);
        // Event is the text after the first occurrence of the name.
        var appIdWithVersion = eventSplittedResponse[1].Trim();

        var oidSplittedResponse = response.Trim().Split("OID=", StringSplitOptions.None);
        var allInfo = oidSplittedResponse[0].Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The last space-separated token before "OID=" must contain '='; "//From=8010/2:9" yields
        // "8010/2:9", otherwise indexing throws.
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
