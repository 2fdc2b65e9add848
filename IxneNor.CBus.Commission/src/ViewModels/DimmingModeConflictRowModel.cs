namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// One channel row of the dimming mode conflict list: the channel and its dimming mode in the
/// project (software) and on the network.
/// </summary>
public record DimmingModeConflictRowModel(int ChannelIndex, string ChannelName, int SoftwareChannelMode, int NetworkChannelMode);
