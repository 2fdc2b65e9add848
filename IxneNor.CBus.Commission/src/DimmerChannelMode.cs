/*
 * Immutable value pairing a channel index with an integer mode.
 */
namespace IxneNor.CBus.Commission;

public record DimmerChannelMode(int ChannelIndex, int ChannelMode);
