/*
 * Maps a tile view model's TileType to a named DataTemplate found from the container.
 * ThreeLayerControl gets the template with counts, Add and Spacer have their own, and LightingLike
 * shares the plain tile template with any type not listed.
 */
using System.Windows;
using System.Windows.Controls;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Classes;

public class ApplicationTileTemplateSelector : DataTemplateSelector
{
    public override DataTemplate SelectTemplate(object item,DependencyObject container)
    {
        if (container is FrameworkElement element && item is ApplicationTileViewModel relay)
        return relay.Type switch
        {
            TileType.LightingLike => element.FindResource("ApplicationTileControl") as DataTemplate,
            TileType.ThreeLayerControl => element.FindResource("ApplicationTileWithCountsControl") as DataTemplate,
            TileType.Add => element.FindResource("ApplicationAddTile") as DataTemplate,
            TileType.Spacer => element.FindResource("ApplicationSpacerTile") as DataTemplate,
            _ => element.FindResource("ApplicationTileControl") as DataTemplate
        };
        // No template is chosen for a container that is not a FrameworkElement or an item that is
        // not a tile view model.
        return null;
    }
}
