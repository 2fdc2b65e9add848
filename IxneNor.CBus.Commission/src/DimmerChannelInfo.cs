/*
 * Immutable value pairing a channel index with its display name.
 */
namespace IxneNor.CBus.Commission;

public record DimmerChannelInfo(int ChannelIndex, string ChannelDisplayName);
