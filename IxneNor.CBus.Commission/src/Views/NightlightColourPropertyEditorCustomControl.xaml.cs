/*
 * Lets the user choose a nightlight colour profile from a combo box and edit the editable ones in
 * a dialog. On activation, the profile list, the selected profile and the edit button's enabled
 * state are bound to the view model, and each selection change copies the chosen profile's Index
 * into ColourSelection. The edit button routes by Index: 9 or 10 opens a user colour picker, and
 * 11 to 15 opens a dynamic colour group editor. Dynamic colour group addresses are snapshotted
 * before that dialog opens, so they can be compared after OK or restored after cancel.
 */
using DynamicData.Binding;

using ReactiveMarbles.ObservableEvents;

using ReactiveUI;

using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;

using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Interaction logic for NightlightColourPropertyEditorCustomControl.
/// </summary>
public partial class NightlightColourPropertyEditorCustomControl : BaseReactiveCompositePropertyView<BaseNightlightColourVM, ValidatableDevice>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NightlightColourPropertyEditorCustomControl"/> class.
    /// </summary>
    public NightlightColourPropertyEditorCustomControl()
    {
        this.InitializeComponent();
        this.WhenActivated(this.ViewActivated);
    }

    /// <summary>
    /// Called when the view has been activated.
    /// </summary>
    /// <param name="d">The <see cref="CompositeDisposable"/>.</param>
    protected new void ViewActivated(CompositeDisposable d)
    {
        // Runs the base activation first so the inherited bindings are set up before this view
        // adds its own.
        base.ViewActivated(d);

        // Colour Selection.
        this.OneWayBind(this.ViewModel, vm => vm.NightlightColourProfilesList, v => v.ComboBoxItem.ItemsSource).DisposeWith(d);

        // Dynamic colors editing allowed.
        this.OneWayBind(this.ViewModel, vm => vm.SelectedNightlightColourProfile.IsEditable, v => v.EditButton.IsEnabled);

        // Update the colour selection when the ComboBox selection changes.
        this.ComboBoxItem.Events().SelectionChanged.Subscribe(e =>
        {
            // Reads the profile from the view model rather than from the event arguments.
            NameBasedNightlightColourProfile cbValue = this.ViewModel.SelectedNightlightColourProfile;
            this.ViewModel.ColourSelection = cbValue.Index;
        });

        // Two way Bind SelectedNightlightColourProfile with ComboBox SelectedItem.
        this.Bind(this.ViewModel, vm => vm.SelectedNightlightColourProfile, v => v.ComboBoxItem.SelectedItem).DisposeWith(d);
    }

    private void EditButton_Click(object sender, RoutedEventArgs e)
    {
        object? listItem = this.ComboBoxItem.SelectedItem;
        NameBasedNightlightColourProfile item = (NameBasedNightlightColourProfile)listItem;
        this.OpenEditWindow(item);
    }

    private void OpenEditWindow(NameBasedNightlightColourProfile selectedNightlightColourProfile)
    {
        // Any other index opens no dialog.
        if (selectedNightlightColourProfile.Index is 9 or 10)
        {
            this.OpenUserColorEditWindow(selectedNightlightColourProfile.Index);
        }
        else if (selectedNightlightColourProfile.Index >= 11 & selectedNightlightColourProfile.Index <= 15)
        {
            this.OpenDynamicColorEditWindow(selectedNightlightColourProfile.Index);
        }
    }

    private void OpenUserColorEditWindow(int selectedColorProfileIndex)
    {
        // First throws if no custom user colour has this ColorIndex.
        CustomUserColor selectedColorProfile = this.ViewModel.CustomUserColors.First(x => x.ColorIndex.Equals(selectedColorProfileIndex));
        CustomUserColorPickerViewModel viewModel = new (selectedColorProfile);
        NightlightColourPickerWindow window = new () { ViewModel = viewModel, Owner = Window.GetWindow(this) };
        // The picker sets DialogResult from its view model, so nothing is written back unless it
        // becomes true.
        if (window.ShowDialog() == true)
        {
            // Hue supplies both Angle and Sextant; Brightness from the picker is not copied into
            // the new colour.
            CustomUserColor updatedColorProfile = new ()
            {
                UserColourName = window.ViewModel.UserColourName,
                Saturation = DataHelper.ConvertToPPHueSaturation(window.ViewModel.Saturation),
                Angle = DataHelper.ConvertToPPHueAngle(window.ViewModel.Hue),
                Sextant = DataHelper.ConvertToPPHueSextant(window.ViewModel.Hue)
            };

            // The index comes from the currently selected profile, not from the method's
            // parameter.
            int index = this.ViewModel.SelectedNightlightColourProfile.Index;
            this.ViewModel.UpdateUserColorDataSource(index, updatedColorProfile);
        }
    }

    private void OpenDynamicColorEditWindow(int selectedColorProfileIndex)
    {
        IObservableCollection<DynamicColor> intialDynColors = this.ViewModel.DynamicColors;

        // Snapshots the addresses first, because the dialog's view model receives this same
        // collection and its edits may land on these items directly.
        int[] initialDynColorGAList = intialDynColors.Select(d => d.ModelProvider!.PropertyModelValue!.SelectedGroupAddress).ToArray();

        CustomDynamicColorViewModel viewModel = new (selectedColorProfileIndex, intialDynColors);
        DynamicColorEditGroupWindow window = new () { ViewModel = viewModel, Owner = Window.GetWindow(this) };

        bool? windowDialogResult = window.ShowDialog();
        IObservableCollection<DynamicColor> updatedDynColorList = window.ViewModel.DynamicColourList;

        if (windowDialogResult == true)
        {
            var updatedDynColorGAList = updatedDynColorList.Select(d => d.ModelProvider!.PropertyModelValue!.SelectedGroupAddress).ToArray();

            // SequenceEqual compares position by position, so a reordering also counts as a
            // change.
            bool gaListChanged = !updatedDynColorGAList.SequenceEqual(initialDynColorGAList);

            if (gaListChanged)
            {
                this.ViewModel.NotifyUpdatedDynamicColorDataSource();
            }
        }
        else
        {
            // On cancel, restores the five snapshotted addresses by position; both lists must hold
            // at least five items or indexing throws.
            for (int i = 0; i < 5; i++)
            {
                updatedDynColorList[i].ModelProvider!.PropertyModelValue!.SelectedGroupAddress = initialDynColorGAList[i];
            }
        }
    }
}
