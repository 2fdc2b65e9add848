namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// The look of an application tile: a lighting-like tile, a tile with layer counts, the add tile
/// or an empty spacer.
/// </summary>
public enum TileType
{
    LightingLike,
    ThreeLayerControl,
    Add,
    Spacer
}
