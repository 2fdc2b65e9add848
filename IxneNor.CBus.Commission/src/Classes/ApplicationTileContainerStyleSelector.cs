/*
 * Chooses the container Style for each item in an application tile list, looking each name up as a
 * resource from the container outward. Tile view models are matched on their tile type, and an
 * ApplicationTileAddControl item always gets the Add style.
 */
using System.Windows;
using System.Windows.Controls;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Commission.Views;

namespace IxneNor.CBus.Commission.Classes;

public class ApplicationTileContainerStyleSelector : StyleSelector
{
    public override Style SelectStyle(object item, DependencyObject container)
    {
        // check there is a style for item data.
        if (container is FrameworkElement element) 
            switch (item)
            {
                case ApplicationTileViewModel apThumbnailLayoutRelay:
                    // Add and Spacer tiles have their own styles, and every other TileType falls
                    // to the regular item style; "as Style" yields null if the resource found is
                    // not a Style.
                    return apThumbnailLayoutRelay.Type switch
                    {
                        TileType.Add => element.FindResource("ApplicationAddTileContainerStyle") as Style,
                        TileType.Spacer => element.FindResource("ApplicationSpacerTileContainerStyle") as Style,
                        _ => element.FindResource("ApplicationTileItemContainerStyle") as Style
                    };
                case ApplicationTileAddControl:
                    return element.FindResource("ApplicationAddTileContainerStyle") as Style;
            }

        // Also reached when the container is not a FrameworkElement, since the switch is then
        // skipped.
        return null;
    }
}
