/*
 * Binds the authentication dialog's controls to its view model on activation and registers those
 * bindings with the activation disposables. It also filters port input to digits and lets the
 * Enter key in the password box run authentication. The window closes with a true dialog result
 * once the view model's DialogResult becomes true.
 */
using IxneNor.CBus.Commission.ViewModels;
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;

namespace IxneNor.CBus.Commission.Views;

public partial class CBusControllerAuthenticationWindow
{
    private const int MIN_PORT_VALUE = 0;
    private const int MAX_PORT_VALUE = 65535;

    private bool canauthenticate;

    public CBusControllerAuthenticationWindow()
    {
        InitializeComponent();

        // Bindings are made on each activation and released when the window deactivates.
        this.WhenActivated(disposables => ViewActivated(disposables));
    }

    public void ViewActivated(Action<IDisposable> disposables)
    {
        disposables(this.OneWayBind(ViewModel, vm => vm.Interfaces, v => v.InterfaceCombobox.ItemsSource));
        disposables(this.Bind(ViewModel, vm => vm.SelectedInterface, v => v.InterfaceCombobox.SelectedItem));
        disposables(this.Bind(ViewModel, vm => vm.IPAddress, v => v.IPaddressTextBox.Text));
        disposables(this.Bind(ViewModel, vm => vm.HttpsPort, v => v.HttpsPortTextBox.Text));
        disposables(this.Bind(ViewModel, vm => vm.UserName, v => v.UsernameTextBox.Text));
        disposables(this.Bind(ViewModel, vm => vm.Password, v => v.PasswordTextBox.Password));
        disposables(this.BindCommand(ViewModel, vm => vm.Authenticate, v => v.LoginButton));

        // Only true values close the dialog, so false leaves the window open.
        disposables(ViewModel.WhenAnyValue(x => x.DialogResult)
            .Where(x => x).Subscribe(_ => DialogResult = true));

        // The value is cached so the Enter key handler follows the command's enablement.
        disposables(ViewModel.Authenticate.CanExecute.Subscribe(x => canauthenticate = x));
        PasswordTextBox.PasswordChanged += PasswordTextBox_PasswordChanged;
    }

    private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        ViewModel.Password = PasswordTextBox.Password;
    }

    /// <summary>
    /// Rejects a keystroke that is not a digit or that would push the port text past 65535. For
    /// example, typing 6 after 6553 gives 65536, which fails ushort parsing.
    /// </summary>
    private void CBusPortTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (!ushort.TryParse(e.Text, out _))
        {
            e.Handled = true;
        }
        else if (!ushort.TryParse(HttpsPortTextBox.Text + e.Text, out var port) || port < MIN_PORT_VALUE || port > MAX_PORT_VALUE)
        {
            e.Handled = true;
        }
    }

    private void PasswordTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && canauthenticate)
        {
            ViewModel.Authenticate.Execute().Subscribe();
            e.Handled = true;
        }
    }
}
