/*
 * Flattens DALI NAC summary responses into emergency device rows, one row per channel on each
 * gateway's first two lines. The public MapToRows walks every summary, and the private overload
 * walks each gateway's two lines. The private constructor fills a row from one channel, using
 * placeholder names and default numbers where data is missing or not numeric.
 */
using System.Collections;
using System.Collections.Generic;
using ReactiveUI;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models.Dali;

namespace IxneNor.CBus.Commission.ViewModels;

public class NacEmergencyDeviceRowModel : BaseEmergencyDeviceRowModel
{
    public override string CDGAddress { get; set; }
    public override string CDGName { get; set; }
    public override string LineAB { get; set; }
    public override string LineName { get; set; }
    public override string EELName { get; set; }
    public override int TestGroup { get; set; }
    public override int Mode { get; set; }
    public override int LightSourceLife { get; set; }

    /// <summary>
    /// Returns null instead of 0 on failure so each caller can pick its own fallback.
    /// </summary>
    static int? TryParseInt(string stringInt)
    {
        if (int.TryParse(stringInt, out int result))
        {
            return result;
        }
        return null;
    }

    NacEmergencyDeviceRowModel(DaliNacChannelSummary nacChannel, string cdgName, string lineName)
    {
        CDGName = cdgName;
        LineName = lineName;
        ObjectID = nacChannel.DaliOid;
        EELName = nacChannel.EmergencyName ?? $"Untitled Emergency Device {nacChannel.DaliOid}";
        // A missing or non-numeric group address becomes 255, while mode and light source life
        // fall back to -1. For example, "7" gives 7 and "" gives 255.
        TestGroup = TryParseInt(nacChannel.NacGroupAddress) ?? 255;
        Mode = TryParseInt(nacChannel.NacMode) ?? -1;
        LightSourceLife = TryParseInt(nacChannel.NacLightSourceLife) ?? -1;
    }

    static List<NacEmergencyDeviceRowModel> MapToRows(DaliNacSummaryResponse nacSummary, int networkAddress)
    {
        var unitAddress = nacSummary.GatewayUnitAddress;
        var cdgName = nacSummary.GatewayName ?? $"Untitled Gateway {networkAddress}/{unitAddress}";

        var result = new List<NacEmergencyDeviceRowModel>();
        // Reads exactly indexes 0 and 1, so Lines must hold at least two entries or the indexing
        // throws.
        for (int lineIndex = 0; lineIndex < 2; lineIndex++)
        {
            var line = nacSummary.Lines[lineIndex];
            var lineName = line.LineName ?? $"Untitled Line {DaliConstants.ToLineChar(lineIndex)}";
            foreach (var nacChannel in line.Channels)
            {
                // LineAB is set in the initializer because the constructor receives no line index.
                result.Add(new NacEmergencyDeviceRowModel(nacChannel, cdgName, lineName)
                {
                    LineAB = DaliConstants.ToLineChar(lineIndex).ToString()
                });
            }
        }
        return result;
    }

    public static List<NacEmergencyDeviceRowModel> MapToRows(IEnumerable<DaliNacSummaryResponse> nacSummaries,
        int networkAddress)
    {
        var result = new List<NacEmergencyDeviceRowModel>();
        foreach (DaliNacSummaryResponse nacSummary in nacSummaries)
        {
            result.AddRange(MapToRows(nacSummary, networkAddress));
        }
        return result;
    }
}
