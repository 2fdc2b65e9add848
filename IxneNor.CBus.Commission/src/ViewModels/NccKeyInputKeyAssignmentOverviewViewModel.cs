/*
 * Presents the key assignments of one profile as a list of tiles, one per key, and lets the user
 * step each tile through that key's widgets. The key sections for every profile come from a
 * per-profile array passed in through the window arguments. Changing SelectedProfile clears the
 * tiles and rebuilds them from that profile's entry, with each tile starting on the key's first
 * widget. SelectNextWidget and SelectPreviousWidget swap a tile for a new one built from the
 * neighbouring widget, wrapping at both ends. A static factory picks the tile class by widget
 * type, and helpers resolve group and action selector names, falling back to placeholder text.
 */
using DynamicData;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class NccKeyInputKeyAssignmentOverviewViewModel : BaseViewModel
    {
        private readonly SourceCache<NccKeyInputProfile, int> _profileCache;
        /// <summary>
        /// Holds one key section collection per profile and is indexed by SelectedProfile. Within a
        /// collection, the tile methods index by key index.
        /// </summary>
        private readonly ReadOnlyObservableCollection<NccKeyInputWidgetKeySection>[] _arrayKeySectionCollection;

        private ObservableCollection<BaseKeyAssignmentOverviewTileViewModel> _keyAssignmentTiles;
        private int _selectedProfile;

        public NccKeyInputKeyAssignmentOverviewViewModel(NccKeyInputKeyAssignmentOverviewWindowArgs args)
        {
            _profileCache = args.profileCache;
            _arrayKeySectionCollection = args.arrayKeySectionCollection;

            // Profile 0 is shown first, so the array needs at least one entry.
            _selectedProfile = 0;
            _keyAssignmentTiles = new ObservableCollection<BaseKeyAssignmentOverviewTileViewModel>();

            InitialiseKeyAssignmentTiles();

            // Rebuilds the tiles whenever the profile changes. WhenAnyValue also emits the current
            // value on subscribing, so this runs once more during construction.
            this.WhenAnyValue(x => x.SelectedProfile)
                .Subscribe(x => InitialiseKeyAssignmentTiles());

            this.WhenActivated(ViewModelActivated);
        }

        public int SelectedProfile
        {
            get => _selectedProfile;
            set => this.RaiseAndSetIfChanged(ref _selectedProfile, value);
        }

        public ObservableCollection<BaseKeyAssignmentOverviewTileViewModel> KeyAssignmentTiles => _keyAssignmentTiles;

        private void ViewModelActivated(CompositeDisposable d)
        {
        }

        /// <summary>
        /// Replaces the tile for the given key and current widget with a tile for the key's next
        /// widget, wrapping from the last widget to the first. A matching tile must exist, because
        /// First throws when none does. A widget index not found in the key's widgets leaves the
        /// list untouched.
        /// </summary>
        public void SelectNextWidget(int keyIndex, int widgetIndex)
        {
            var objectToReplace = KeyAssignmentTiles.First(x => x.KeyIndex == keyIndex && x.WidgetIndex == widgetIndex);

            // keyIndex is used as the position in the profile's key collection, so it must match
            // the section's place there.
            var keySection = _arrayKeySectionCollection[SelectedProfile][keyIndex];

            var widgetSelected = keySection.WidgetsCollection
                .FirstOrDefault(x => x.Widget.WidgetIndex == widgetIndex);
            if (widgetSelected == null) return;

            var indexOfCurrentWidgetSelected = keySection.WidgetsCollection.IndexOf(widgetSelected);

            // With three widgets, position 2 equals Count - 1 and wraps to position 0, while
            // position 1 moves to 2.
            var newWidgetSelected = indexOfCurrentWidgetSelected >= keySection.WidgetsCollection.Count - 1
                                        ? keySection.WidgetsCollection[0]
                                        : keySection.WidgetsCollection[indexOfCurrentWidgetSelected + 1];

            var keyName = keySection.DisplayName;
            var widgetType = newWidgetSelected.WidgetTypeSelected;
            var widgetFunctionType = newWidgetSelected.KeyFunctionProxy;
            var updatedWidget = newWidgetSelected.Widget;
            var objectToReplaceWith = CreateKeyAssignmentOverviewTileViewModel(keyIndex, keyName, updatedWidget, widgetType, widgetFunctionType, keySection.WidgetsCollection);

            // DynamicData's Replace puts the new tile at the old tile's position, so the tile
            // keeps its place in the list.
            KeyAssignmentTiles.Replace(objectToReplace, objectToReplaceWith);
        }

        /// <summary>
        /// Does the same as SelectNextWidget but steps to the previous widget, wrapping from the
        /// first widget to the last.
        /// </summary>
        public void SelectPreviousWidget(int keyIndex, int widgetIndex)
        {
            var objectToReplace = KeyAssignmentTiles.First(x => x.KeyIndex == keyIndex && x.WidgetIndex == widgetIndex);

            var keySection = _arrayKeySectionCollection[SelectedProfile][keyIndex];

            var widgetSelected = keySection.WidgetsCollection
                .FirstOrDefault(x => x.Widget.WidgetIndex == widgetIndex);
            if (widgetSelected == null) return;

            var indexOfCurrentWidgetSelected = keySection.WidgetsCollection.IndexOf(widgetSelected);

            // With three widgets, position 0 wraps to Count - 1 = 2, while position 2 moves to 1.
            var newWidgetSelected = indexOfCurrentWidgetSelected <= 0
                                        ? keySection.WidgetsCollection[keySection.WidgetsCollection.Count - 1]
                                        : keySection.WidgetsCollection[indexOfCurrentWidgetSelected - 1];

            var keyName = keySection.DisplayName;
            var widgetType = newWidgetSelected.WidgetTypeSelected;
            var widgetFunctionType = newWidgetSelected.KeyFunctionProxy;
            var updatedWidget = newWidgetSelected.Widget;
            var objectToReplaceWith = CreateKeyAssignmentOverviewTileViewModel(keyIndex, keyName, updatedWidget, widgetType, widgetFunctionType, keySection.WidgetsCollection);

            KeyAssignmentTiles.Replace(objectToReplace, objectToReplaceWith);
        }

        /// <summary>
        /// Rebuilds every tile from the selected profile's key sections, in collection order, with
        /// each tile showing the key's first widget.
        /// </summary>
        private void InitialiseKeyAssignmentTiles()
        {
            // Clearing first stops tiles from the previous profile mixing with the new ones.
            KeyAssignmentTiles.Clear();

            var widgetKeyCollection = _arrayKeySectionCollection[SelectedProfile];

            foreach(var keySection in widgetKeyCollection)
            {
                var keyIndex = keySection.KeyIndex;
                var keyName = keySection.DisplayName;

                if(keySection.WidgetsCollection.Any())
                {
                    var widgetSelected = keySection.WidgetsCollection.First();

                    var widgetType = widgetSelected.WidgetTypeSelected;
                    var widgetFunctionType = widgetSelected.KeyFunctionProxy;
                    var widget = widgetSelected.Widget;

                    var tileVM = CreateKeyAssignmentOverviewTileViewModel(keyIndex, keyName, widget, widgetType, widgetFunctionType, keySection.WidgetsCollection);
                    // The factory returns null for widget types it has no tile for, and such keys
                    // get no tile.
                    if(tileVM != null)
                    {
                        KeyAssignmentTiles.Add(tileVM);
                    }
                }
                else
                {
                    // A key with no widgets still gets a tile. NotSupported with a null widget
                    // yields a default tile with widget index 0 and the placeholder group name.
                    KeyAssignmentTiles.Add(CreateKeyAssignmentOverviewTileViewModel(keyIndex, keyName, null, NccKeyInputWidgetType.NotSupported, NccKeyInputWidgetCustomFunctionType.NotSupported, keySection.WidgetsCollection));
                }
            }
        }

        /// <summary>
        /// Maps a widget type to its tile class and gathers the names that class shows. A null
        /// widget is handled for NotSupported, because its name lookup reaches the placeholder
        /// without touching the widget.
        /// </summary>
        private static BaseKeyAssignmentOverviewTileViewModel CreateKeyAssignmentOverviewTileViewModel(
            int keyIndex, 
            string keyName, 
            BaseNccKeyInputWidget widget, 
            NccKeyInputWidgetType widgetType,
            NccKeyInputWidgetCustomFunctionType functionType, 
            ReadOnlyObservableCollection<NccKeyInputWidgetIndexTypeSection> widgetsCollection)
        {
            var widgetIndex = widget == null ? 0 : widget.WidgetIndex;

            switch (widgetType)
            {
                case NccKeyInputWidgetType.Lighting:
                case NccKeyInputWidgetType.Timer:
                case NccKeyInputWidgetType.ShutterRelay:
                case NccKeyInputWidgetType.Enable:
                case NccKeyInputWidgetType.FanCycle:
                case NccKeyInputWidgetType.NotSupported:
                {
                    var wgName = GetWidgetGroupName(widget, widgetType);

                    return new DefaultKeyAssignmentOverviewTileViewModel(keyIndex, keyName, widgetIndex, widgetType, functionType, wgName, widgetsCollection);
                }
                case NccKeyInputWidgetType.Scene:
                case NccKeyInputWidgetType.Sequence:
                {
                    var wgName = GetWidgetGroupName(widget, widgetType);
                    var asName = GetActionSelectorName(widget, widgetType);

                    return new SceneAndSequenceAssignmentOverviewTileViewModel(keyIndex, keyName, widgetIndex, widgetType, functionType, wgName, asName, widgetsCollection);
                }
                // Audio tiles read their own fields from the widget, so the cast widget is passed
                // on instead of being resolved to names here.
                case NccKeyInputWidgetType.Audio:
                {
                    var castedWidget = widget as NccKeyInputWidgetAudio;

                    return new AudioKeyAssignmentOverviewTileViewModel(keyIndex, keyName, widgetType, functionType, castedWidget, widgetsCollection);
                }
                // Any other widget type yields no tile.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the name of the widget's group, or the placeholder text when there is no group,
        /// no selection or no matching entry. Each cast follows the widget type passed in, so the
        /// type and the widget must agree.
        /// </summary>
        private static string GetWidgetGroupName(BaseNccKeyInputWidget widget, NccKeyInputWidgetType widgetType)
        {
            switch (widgetType)
            {
                case NccKeyInputWidgetType.Lighting:
                {
                    var castedWidget = widget as NccKeyInputWidgetLighting;
                    return castedWidget.Group?.SelectedGroup?.Name ?? "<Unused>";
                }
                case NccKeyInputWidgetType.Timer:
                {
                    var castedWidget = widget as NccKeyInputWidgetTimer;
                    return castedWidget.Group?.SelectedGroup?.Name ?? "<Unused>";
                }
                case NccKeyInputWidgetType.ShutterRelay:
                {
                    var castedWidget = widget as NccKeyInputWidgetShutterRelay;
                    return castedWidget.Group?.SelectedGroup?.Name ?? "<Unused>";
                }
                case NccKeyInputWidgetType.Enable:
                {
                    var castedWidget = widget as NccKeyInputWidgetEnable;
                    // When Group is null, the whole chain is null and the placeholder is returned.
                    // Otherwise the first item whose Address equals the selected address supplies
                    // the name, with 255 used when no address is available.
                    var address = castedWidget.Group?.SelectedGroupAddress ?? 255;
                    return castedWidget.Group?.GroupItemsSource.FirstOrDefault(x => x.Address == address)?.Name ?? "<Unused>";
                }
                case NccKeyInputWidgetType.FanCycle:
                {
                    var castedWidget = widget as NccKeyInputWidgetFanCycle;
                    return castedWidget.Group?.SelectedGroup?.Name ?? "<Unused>";
                }
                case NccKeyInputWidgetType.Scene:
                {
                    var castedWidget = widget as NccKeyInputWidgetScene;
                    // Scene and sequence widgets run the same address lookup as Enable, but on the
                    // trigger group.
                    var address = castedWidget.TriggerGroup?.SelectedGroupAddress ?? 255;
                    return castedWidget.TriggerGroup?.GroupItemsSource.FirstOrDefault(x => x.Address == address)?.Name ?? "<Unused>";
                }
                case NccKeyInputWidgetType.Sequence:
                {
                    var castedWidget = widget as NccKeyInputWidgetSequence;
                    var address = castedWidget.TriggerGroup?.SelectedGroupAddress ?? 255;
                    return castedWidget.TriggerGroup?.GroupItemsSource.FirstOrDefault(x => x.Address == address)?.Name ?? "<Unused>";
                }
                default:
                {
                    return "<Unused>";
                }
            }
        }

        /// <summary>
        /// Returns the name of the selected action selector level for scene and sequence widgets,
        /// matched by address with 256 as the fallback. Every other type, and any case with no
        /// match, gives the placeholder.
        /// </summary>
        private static string GetActionSelectorName(BaseNccKeyInputWidget widget, NccKeyInputWidgetType widgetType)
        {
            switch (widgetType)
            {
                case NccKeyInputWidgetType.Scene:
                {
                    var castedWidget = widget as NccKeyInputWidgetScene;
                    var address = castedWidget.ActionSelector?.SelectedLevelAddress ?? 256;
                    return castedWidget.ActionSelector?.LevelItemsSource.FirstOrDefault(x => x.Address == address)?.Name ?? "<Unused>";
                }
                case NccKeyInputWidgetType.Sequence:
                {
                    var castedWidget = widget as NccKeyInputWidgetSequence;
                    var address = castedWidget.ActionSelector?.SelectedLevelAddress ?? 256;
                    return castedWidget.ActionSelector?.LevelItemsSource.FirstOrDefault(x => x.Address == address)?.Name ?? "<Unused>";
                }
            }
            return "<Unused>";
        }
    }
}
