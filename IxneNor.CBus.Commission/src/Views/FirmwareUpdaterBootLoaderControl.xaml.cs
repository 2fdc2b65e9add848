using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ReactiveUI;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Interaction logic for FirmwareUpdaterBootLoaderControl.xaml.
/// </summary>
public partial class FirmwareUpdaterBootLoaderControl : BaseReactiveView<IUpgradableFirmwareDevice>
{
  /// <summary>
  /// Initializes a new instance of the <see cref="FirmwareUpdaterBootLoaderControl"/> class.
  /// </summary>
  public FirmwareUpdaterBootLoaderControl()
  {
    InitializeComponent();

    // ProductImage must be an absolute path or URI; null or relative text makes new Uri throw.
    this.OneWayBind(this.ViewModel,
      viewmodel => viewmodel.ProductImage,
      view => view.ProductImage.Source,
      (file) => new BitmapImage(new Uri(file)));
  }
}
