using ReactiveUI;

using IxneNor.CBus.Commission.ViewModels;

using System;
using System.Windows;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Interaction logic for NightlightColourPickerWindow.
/// </summary>
public partial class NightlightColourPickerWindow : BaseReactiveWindow<CustomUserColorPickerViewModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NightlightColourPickerWindow"/> class.
    /// </summary>
    public NightlightColourPickerWindow()
    {
        this.InitializeComponent();
        // Bindings are created on each activation and disposed when the window deactivates, so
        // reopening does not stack subscriptions.
        this.WhenActivated(disposables => this.ViewActivated(disposables));
    }

    /// <summary>
    /// A callback for when the view is activated.
    /// </summary>
    /// <param name="d">The disposables with which to handle when the view is disposed.</param>
    public void ViewActivated(Action<IDisposable> d)
    {
        // Bindings.
        d(this.Bind(this.ViewModel, vm => vm.UserColourName, (v) => v.UserColourNameTextBox.Text));

        // Hue and Saturation are bound both here and to the edit boxes below through the same view
        // model properties, so dragging the picker updates the numbers and typing a number moves
        // the picker.
        d(this.Bind(this.ViewModel, vm => vm.Hue, (v) => v.ColorPicker.Hue));
        d(this.Bind(this.ViewModel, vm => vm.Saturation, (v) => v.ColorPicker.Saturation));
        // Brightness has no edit box; only the picker can change it.
        d(this.Bind(this.ViewModel, vm => vm.Brightness, (v) => v.ColorPicker.Brightness));

        d(this.Bind(this.ViewModel, vm => vm.Hue, (v) => v.HueValueEditBox.Value));
        d(this.Bind(this.ViewModel, vm => vm.Saturation, (v) => v.SaturationValueEditBox.Value));

        // Commands
        d(this.BindCommand(this.ViewModel, vm => vm.SaveUserColor, (v) => v.OkButton));

        // Window Result.
        d(this.WhenAnyValue(v => v.ViewModel.DialogResult).WhereNotNull().Subscribe(result => this.DialogResult = result));
    }
}
