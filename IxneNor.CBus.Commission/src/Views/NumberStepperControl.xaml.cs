using ReactiveUI;

using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;

using System.Reactive.Disposables;
using System.Windows.Input;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Interaction logic for NumberStepperControl.
/// </summary>
public partial class NumberStepperControl : BaseReactiveCompositePropertyView<NumberStepperControlVM, ValidatableDevice>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NumberStepperControl"/> class.
    /// </summary>
    public NumberStepperControl()
    {
        this.InitializeComponent();
        this.WhenActivated(this.ViewActivated);
    }

    /// <summary>
    /// Called when the view is activated.
    /// </summary>
    /// <param name="d">The <see cref="CompositeDisposable"/>.</param>
    protected new void ViewActivated(CompositeDisposable d)
    {
        // ViewActivated hides the base method rather than overriding it, so the base bindings run
        // only through this call.
        base.ViewActivated(d);

        // Value.
        this.Bind(this.ViewModel, vm => vm.Value, v => v.NumberEditStepper.Value);

        // Values.
        this.Bind(this.ViewModel, vm => vm.MinValue, v => v.NumberEditStepper.Minimum);
        // Range and step come from the view model, so the stepper's limits follow the device
        // property it edits.
        this.Bind(this.ViewModel, vm => vm.MaxValue, v => v.NumberEditStepper.Maximum);
        this.Bind(this.ViewModel, vm => vm.SmallChange, v => v.NumberEditStepper.SmallChange);

        // Format
        this.Bind(this.ViewModel, vm => vm.Format, v => v.NumberEditStepper.Format);
    }

    private void NumberEditStepper_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // PreviewTextInput runs before the editor takes the text, and e.Text holds only the newly
        // typed text, not the whole value; setting Handled discards any input that fails the
        // pattern.
        e.Handled = !DataHelper.HasSignedFloatingNumber.IsMatch(e.Text);
    }
}
