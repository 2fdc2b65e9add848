/*
 * Lets the user pick one dynamic colour from a supplied list by its ColorIndex and confirm the
 * choice. Setting ColourSelection looks up the matching entry and exposes it as
 * SelectedDynamicColour, and the save command sets DialogResult to true.
 */
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.Services;
using System;
using System.Linq;
using System.Reactive;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class CustomDynamicColorViewModel : ValidatableViewModel
    {
        private IDialogService dialogService;
        private ISchedulerService schedulerService;
        private IObservableCollection<DynamicColor> dynamicColourList;
        private DynamicColor selectedDynamicColour;
        private int colourSelection;
        private bool? dialogResult;

        public CustomDynamicColorViewModel(int colourSelection, IObservableCollection<DynamicColor> dynamicColors, ISchedulerService schedulersvc = null, IDialogService dgsvc = null)
        {
            Log.Trace("Entered constructor CustomDynamicColorViewModel");

            schedulerService = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
            dialogService = dgsvc ?? Locator.Current.GetService<IDialogService>();
            this.dynamicColourList = dynamicColors;
            this.colourSelection = colourSelection;

            // WhenAnyValue emits the current value at once, so SelectedDynamicColour is set during
            // construction. The list and the selection must therefore be assigned before this
            // subscription.
            this.WhenAnyValue(x => x.ColourSelection)
                .Subscribe(UpdateSelectedColourProfile);

            SaveDynamicColor = ReactiveCommand.Create(SaveDynamicColorToDevice);

            Log.Trace("Exited constructor CustomDynamicColorViewModel");
        }

        public bool? DialogResult
        {
            get => dialogResult;
            set => this.RaiseAndSetIfChanged(ref dialogResult, value);
        }

        public ReactiveCommand<Unit, Unit> SaveDynamicColor { get; private set; }

        public IObservableCollection<DynamicColor> DynamicColourList
        {
            get => dynamicColourList;
            set => this.RaiseAndSetIfChanged(ref dynamicColourList, value);
        }

        public DynamicColor SelectedDynamicColour
        {
            get => selectedDynamicColour;
            set => this.RaiseAndSetIfChanged(ref selectedDynamicColour, value);
        }

        public int ColourSelection
        {
            get => colourSelection;
            set => this.RaiseAndSetIfChanged(ref colourSelection, value);
        }

        /// <summary>
        /// Writes nothing itself; it only sets DialogResult to true.
        /// </summary>
        private void SaveDynamicColorToDevice()
        {
            DialogResult = true;
        }

        private void UpdateSelectedColourProfile(int selection)
        {
            // First throws InvalidOperationException when no entry has the given ColorIndex,
            // including during construction. Replacing DynamicColourList does not re-run this
            // lookup; only a ColourSelection change does.
            SelectedDynamicColour = DynamicColourList.First(x => x.ColorIndex == selection);
        }
    }
}
