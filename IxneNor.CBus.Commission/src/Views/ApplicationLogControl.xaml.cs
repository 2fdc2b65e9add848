/*
 * Connects the application log view to its view model. On activation it binds the clear, pause,
 * save and filter buttons to commands. It two-way binds the search text and the filter popup's
 * open state, and fills the log grid from the view model's data source. Extra click handlers
 * toggle the filter popup and swap the pause/play icon. A subscription scrolls the grid to
 * whatever item the view model marks as selected.
 */
using System.Reactive.Linq;
using System.Reactive;
using NLog;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using JaldeMex.BrandIdentity.Controls;
using JaldeMex.BrandIdentity.Controls.Extensions;
using IxneNor.CBus.Commission.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static JaldeMex.BrandIdentity.Controls.FontIcons;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Interaction logic for ApplicationLogControl.xaml.
/// </summary>
public partial class ApplicationLogControl
{
    public ApplicationLogControl()
    {
        InitializeComponent();

        this.WhenActivated(d => ViewActivated(d));
    }

    private void ViewActivated(Action<IDisposable> d)
    {
        Log.Trace("Entered ViewActivated");

        if (d is null)
        {
            throw new ArgumentNullException(nameof(d));
        }

        // Hands the view model's filter view model to the embedded filter control, which then
        // binds its own combo boxes and buttons to it.
        this.Bind(ViewModel, vm => vm.FilterViewModel, v => v.ApplicationLogFilterControl.ViewModel);

        d(this.BindCommand(ViewModel, vm => vm.ClearCommand, v => v.EraseButton));
        d(this.BindCommand(ViewModel, vm => vm.PauseCommand, v => v.PausePlayButton));
        d(this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton));
        d(this.BindCommand(ViewModel, vm => vm.FilterCommand, v => v.FilterButton));
        d(this.Bind(ViewModel, vm => vm.SearchText, v => v.SearchTextBox.Text));

        d(this.OneWayBind(ViewModel, vm => vm.GridDataSource, v => v.ApplicationLogDataGrid.ItemsSource));
        d(this.Bind(ViewModel, vm => vm.FilterViewModel.IsFilterOpen, x => x.FilterPopupButton.IsOpen));

        // The filter button also runs FilterCommand. This click handler separately flips
        // IsFilterOpen, which opens or closes the popup through the two-way binding above.
        d(FilterButton.Events().Click.Do(_ => ViewModel.FilterViewModel.IsFilterOpen = !ViewModel.FilterViewModel.IsFilterOpen).Subscribe());

        // The icon state lives only in the button. If it currently shows the pause glyph, it
        // switches to play-run, and otherwise back to pause, independent of what PauseCommand
        // does.
        d(PausePlayButton.Events().Click.Do(_ => {
            var icon = nameof(FontIcons.media_player_pause);
            var otherIcon = nameof(FontIcons.media_player_playrun);

            var currentlyPaused = PausePlayButton.GetFontIcon().ToString() == icon;
            var toDisplay = currentlyPaused ? otherIcon : icon;

            PausePlayButton.SetFontIcon(toDisplay);
        }).Subscribe());

        // WhenAnyValue emits the current SelectedItem at once and again on each change. Null is
        // skipped, so the grid scrolls only to a real item.
        d(this.WhenAnyValue(v => v.ViewModel.SelectedItem).Subscribe(item => { if (item is object selected) { this.ApplicationLogDataGrid.ScrollIntoView(selected); } }));

        Log.Trace("Exited ViewActivated");
    }
}
