using ReactiveUI;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using IxneNor.CBus.Commission.ViewModels;

using IxneNor.CBus.Language;

namespace IxneNor.CBus.Commission.Views
{
	// Inheriting ReactiveUserControl or ReactiveWindow provides a ViewModel 
	// property declaration with the supplied type.
	public partial class ReaddressDaliProjectDeviceShortAddressWindow : BaseReactiveWindow<ReaddressDaliProjectDeviceShortAddressViewModel>
	{
		public ReaddressDaliProjectDeviceShortAddressWindow()
		{
			this.InitializeComponent();

			// WhenActivated disposes the bindings made in ViewActivated when the window
			// deactivates and makes them again on the next activation.
			this.WhenActivated( ViewActivated );
		}

		private void ViewActivated( Action<IDisposable> disposables )
		{
			Log.Trace( $"Entered {nameof( this.ViewActivated )}" );

			disposables( /* Device current address */
				this.OneWayBind( this.ViewModel, vm => vm.DisplayCurrentShortAddress, v => v.CurrentAddressTextBox.Text ) );
			disposables( /* Device addresses (not including the device's current one) */
				this.OneWayBind( this.ViewModel, vm => vm.AvailableAddresses, v => v.AvailableAddressCombobox.ItemsSource ) );
			disposables( /* Primary property */
				this.Bind( this.ViewModel, vm => vm.SelectedAddress, v => v.AvailableAddressCombobox.SelectedItem ) );
			disposables(
				this.BindCommand( this.ViewModel, vm => vm.Readdress, v => v.ReaddressButton ) );

			// Assigning DialogResult closes a window shown with ShowDialog, so the view model ends
			// the dialog by setting this value.
			disposables( /* Target DialogResult */
				this.WhenAnyValue( x => x.ViewModel.DialogResult )
				.WhereNotNull() /* Null causes the whole thing to blow up */
				.Subscribe( result => this.DialogResult = result ) );

			// The title comes from localized resources and is reassigned on each activation.
			this.Title = Projects.ReaddressProjectDevice;

			Log.Trace( $"Exited {nameof( this.ViewActivated )}" );
		}
	}
}
