/*
 * Edits one channel entry of an interlock set in the property editor, with a channel combo box, a
 * turn-on threshold text and a remove button. On activation the view model comes from the Value of
 * the hosting PropertyEditorDynamicPropertyModel. When that model's Target is an NccInterlockSet,
 * removal is allowed only while more than two channels are selected. A combined subscription over
 * the selected channel, threshold, group address, name and enabled flag restyles the combo box. It
 * shows a red border and an error tooltip when no channel is chosen, or an info tooltip otherwise.
 * Nothing is bound unless DataContext is that model type.
 */
using IxneNor.CBus.PropertyEditor.Controls;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DynamicData;
using DynamicData.Binding;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for InterlockSetChannelPriorityCustomControl.xaml
    /// </summary>
    public partial class InterlockSetChannelPriorityCustomControl : BaseReactiveView<NccInterlockSetChannelPriority>
    {
        #region Fields

        /// <summary>
        /// Removal needs more than this count: with 3 selected channels, 3 &gt; 2 enables the
        /// button; with 2 it is disabled.
        /// </summary>
        private const int MinChannelRequired = 2;

        #endregion

        #region Construction/Destruction

        public InterlockSetChannelPriorityCustomControl()
        {
            InitializeComponent();

            // ViewActivated runs on each activation and receives the callback that registers
            // disposables for that activation.
            this.WhenActivated(ViewActivated);
        }

        #endregion

        #region Methods

        private void ViewActivated(Action<IDisposable> disposable)
        {
            // If DataContext is not a PropertyEditorDynamicPropertyModel at activation, no binding
            // or handler is set up.
            if (DataContext is PropertyEditorDynamicPropertyModel model)
            {
                // ViewModel comes from the model's Value, not from DataContext itself; the as-cast
                // gives null when Value is another type.
                ViewModel = model.Value as NccInterlockSetChannelPriority;

                // Disable delete button if interlock group have minimum channel
                if (model.Target is NccInterlockSet interlockSet)
                {
                    // Following the set's NumberOfChannelsSelected keeps the button state current
                    // as channels are added or removed elsewhere.
                    disposable(interlockSet
                               .WhenAnyValue(x => x.NumberOfChannelsSelected)
                               .Select(n => n)
                               .Subscribe(n => this.RemoveButton.IsEnabled = n > MinChannelRequired));
                }

                #region One-way Binding

                // The combo box lists AvailableChannelsBindable. SelectedChannel is bound both
                // ways below, so picking an item writes it back to the view model.
                disposable(this.OneWayBind(ViewModel, vm => vm.AvailableChannelsBindable, v => v.ChannelPriorityComboBox.ItemsSource));

                #endregion

                #region Two-way Binding

                disposable(this.Bind(ViewModel, vm => vm.SelectedChannel, v => v.ChannelPriorityComboBox.SelectedItem));

                #endregion

                #region OneWayBindOrCalculate

                // Use OneWayBind because the displayed TurnOnThreshold contains '%', which can not be passed back through a Two-Way Binding
                disposable(this.OneWayBind(ViewModel,
                                           vm => vm.SelectedTurnOnThreshold,
                                           v => v.TurnOnThresholdTxtBlock.Text,
                                           selectedthreshold => $"{selectedthreshold}%"));

                // A disabled view model also disables the combo box, and the empty-channel warning
                // below is skipped in that state.
                disposable(this.OneWayBind(ViewModel,
                                           vm => vm.IsEnabled,
                                           v => v.ChannelPriorityComboBox.IsEnabled));
                #endregion

                #region Click Handlers

                // The click removes model.Value, this control's own entry. The ?. turns the click
                // into a no-op when ViewModel is null.
                disposable(this.RemoveButton
                               .Events()
                               .Click
                               .Do(_ => ViewModel?.RemoveInterlockSet(model.Value))
                               .Subscribe());

                #endregion

                #region Binding Converted

                // Combining all five values rebuilds the border and tooltip whenever any one
                // changes. WhenAnyValue also emits the current values on subscription, so the
                // tooltip is set straight away.
                disposable(
                    ViewModel.WhenAnyValue(
                         x => x.SelectedChannel,
                         x => x.SelectedTurnOnThreshold,
                         x => x.SelectedGroupAddress,
                         x => x.SelectedGroupName,
                         x => x.IsEnabled)
                        .Subscribe(combined =>
                        {
                            // The tuple order matches the selectors above. A channel counts as
                            // missing when it is null or its SelectedValue is -1.
                            var (selectedChannel, selectedThreshold, selectedAddress, selectedName, isEnalbed) =
                                combined;

                            // Checkout whether you select valid GA channel
                            var isNoSelectedChannel = (selectedChannel == null) || (selectedChannel?.SelectedValue == -1);

                            // If you have not select any GA channel, show warning msg
                            if (isNoSelectedChannel && isEnalbed)
                            {
                                // General combobox style for warning
                                this.ChannelPriorityComboBox.BorderBrush = Brushes.Red;

                                // The error text is localised. SetResourceReference makes the
                                // tooltip background follow later changes to the SEErrorBrush
                                // resource.
                                var errorMsg = IxneNor.CBus.Language.PropertyEditor.ChannelInterlockSet_EmptyError;

                                // Create a style ToolTip
                                var tooltip = new ToolTip
                                {
                                    Content = errorMsg
                                };

                                // RED for warning
                                tooltip.SetResourceReference(BackgroundProperty, "SEErrorBrush");

                                this.ChannelPriorityComboBox.ToolTip = tooltip;
                            }
                            else
                            {
                                // Remove Combobox's warning style
                                this.ChannelPriorityComboBox.BorderBrush = Brushes.Transparent;

                                // Adjust warning/unused msg style
                                // Transform address/name to info sentence
                                var infoMsg = selectedAddress == 255
                                    ? string.Format(IxneNor.CBus.Language.PropertyEditor.ChannelInterlockSet_InfoUnused,
                                                    selectedThreshold)
                                    : string.Format(IxneNor.CBus.Language.PropertyEditor.ChannelInterlockSet_Info,
                                                    selectedAddress,
                                                    selectedName,
                                                    selectedThreshold);

                                // Create a style ToolTip
                                var tooltip = new ToolTip
                                {
                                    Content = infoMsg
                                };

                                // Group address 255 picks the unused wording, formatted with the
                                // threshold only; any other address formats address, name and
                                // threshold. Each emission replaces the tooltip with a new one,
                                // and the border goes to transparent rather than back to its
                                // earlier brush.
                                this.ChannelPriorityComboBox.ToolTip = tooltip;
                            }
                        }));

                #endregion
            }
        }

        #endregion
    }
}
