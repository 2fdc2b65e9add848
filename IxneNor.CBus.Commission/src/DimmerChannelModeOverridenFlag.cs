/*
 * Immutable value pairing a channel index with an integer flag.
 */
namespace IxneNor.CBus.Commission;

public record DimmerChannelModeOverridenFlag(int ChannelIndex, int ModeOverridenFlag);
