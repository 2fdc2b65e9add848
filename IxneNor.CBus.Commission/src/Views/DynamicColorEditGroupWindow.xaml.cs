/*
 * Lets the user pick a dynamic colour from a combo box, edit the selected colour's properties in
 * an embedded property editor, and save it through the view model's command. All bindings are
 * created on activation and registered with the activation's disposable, so they end when the view
 * deactivates.
 */
namespace IxneNor.CBus.Commission.Views;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.PropertyEditor.Model;


/// <summary>
/// Interaction logic for DynamicColorEditGroupWindow.xaml
/// </summary>
public partial class DynamicColorEditGroupWindow : BaseReactiveWindow<CustomDynamicColorViewModel> 
{
    public DynamicColorEditGroupWindow()
    {
        this.InitializeComponent();

        // ReactiveUI calls ViewActivated on each activation, passing a CompositeDisposable that is
        // disposed on deactivation.
        this.WhenActivated(this.ViewActivated);
    }

    public void ViewActivated(CompositeDisposable d)
    {
        this.OneWayBind(this.ViewModel,
                vm => vm.DynamicColourList,
                v => v.DynamicColorComboBox.ItemsSource)
                .DisposeWith(d);

        this.Bind(this.ViewModel,
                vm => vm.SelectedDynamicColour,
                v => v.DynamicColorComboBox.SelectedItem)
                .DisposeWith(d);


        this.BindCommand(this.ViewModel,
                vm => vm.SaveDynamicColor,
                v => v.CreateButton)
                .DisposeWith(d);


        // WhereNotNull skips the initial null, so the dialog result is only set once the view
        // model assigns one.
        this.WhenAnyValue(v => v.ViewModel!.DialogResult)
            .WhereNotNull()
            .Subscribe(result => this.DialogResult = result)
            .DisposeWith(d);


        this.ViewModel
            .WhenAnyValue(vm => vm.SelectedDynamicColour)
            .Subscribe(dc =>
            {
                // Each selection change points the editor at the new colour's provider and
                // re-activates it with this view's disposable, so its subscriptions end with this
                // view's.
                this.DynamicGroupPEControl.PropertyModelProvider = dc.ModelProvider;
                this.DynamicGroupPEControl.ViewActivated(d);
            })
            .DisposeWith(d); ;
    }
}
