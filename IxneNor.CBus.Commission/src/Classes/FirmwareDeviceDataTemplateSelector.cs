/*
 * Picks the boot-loader template for boot-loader device view models and the general device
 * template for any other upgradable device view model, looking up both by key in the container's
 * resources.
 */
namespace IxneNor.CBus.Commission.Classes
{
    using System.Windows;
    using System.Windows.Controls;
    using IxneNor.CBus.Commission.ViewModels;

    public class FirmwareDeviceDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement controlElement && 
                item is BaseUpgradableFirmwareDeviceViewModel deviceViewModel)
            {
                if (deviceViewModel is BootLoaderFirmwareDeviceViewModel)
                {
                    return controlElement.FindResource("FirmwareUpdaterBootLoaderControl") as DataTemplate;
                }
                else
                {
                    return controlElement.FindResource("FirmwareUpdaterDeviceControl") as DataTemplate;
                }
            }
            
            // Any other item, or a container that is not a FrameworkElement, gets null, so no
            // template is chosen here.
            return null;
        }
    }
}
