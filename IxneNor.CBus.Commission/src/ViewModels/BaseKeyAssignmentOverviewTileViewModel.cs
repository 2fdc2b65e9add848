/*
 * Defines the data behind one tile of the key-assignment overview. The base tile holds the key and
 * widget identity and turns the widget type and function type into display text. It also keeps the
 * key's whole widget list, so the view can tell whether stepping between widgets is possible. Two
 * subclasses add either a group name or the trigger group and action selector names; the
 * overview's factory chooses between them by widget type.
 */
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class BaseKeyAssignmentOverviewTileViewModel : BaseViewModel
    {
        public BaseKeyAssignmentOverviewTileViewModel(int keyIndex,
                                                        string keyName,
                                                        int widgetIndex,
                                                        NccKeyInputWidgetType widgetType,
                                                        NccKeyInputWidgetCustomFunctionType functionType,
                                                        ReadOnlyObservableCollection<NccKeyInputWidgetIndexTypeSection> widgetsCollection)
        {
            KeyIndex = keyIndex;
            KeyName = keyName;
            WidgetIndex = widgetIndex;
            // Both enums are stored as display strings through NccKeyInputWidgetConstants, so the
            // tile holds no enum values after construction.
            WidgetType = NccKeyInputWidgetConstants.ToDisplayNccKeyInputWidgetType(widgetType);
            KeyFunctionType = NccKeyInputWidgetConstants.ToDisplayNccKeyInputWidgetFunctionType(functionType);
            WidgetsCollection = widgetsCollection;
            // This is true only when the key has at least two widgets, since with zero or one
            // there is nothing to cycle to. It is computed once and does not follow later changes
            // to the collection.
            CanSelectWidget = widgetsCollection.Count > 1;
        }

        public int KeyIndex { get; set; }
        /// <summary>
        /// Shows the zero-based WidgetIndex as one-based inside parentheses: WidgetIndex 2 is
        /// passed as 3 to the localised widget label.
        /// </summary>
        public string DisplayKeyIndex => $"({string.Format(Language.PropertyEditor.KeyInputUnit_WidgetX, WidgetIndex + 1)})";
        public string KeyName { get; set; }
        public int WidgetIndex { get; set; }
        public string WidgetType { get; set; }
        public string KeyFunctionType { get; set; }
        public ReadOnlyObservableCollection<NccKeyInputWidgetIndexTypeSection> WidgetsCollection { get; set; }
        public bool CanSelectWidget { get; set; }
    }

    /// <summary>
    /// Tile for widget types that show a single group name. It is also used for keys with no
    /// widgets, where the name is the placeholder text.
    /// </summary>
    public class DefaultKeyAssignmentOverviewTileViewModel : BaseKeyAssignmentOverviewTileViewModel
    {
        public DefaultKeyAssignmentOverviewTileViewModel(int keyIndex,
                                                        string keyName,
                                                        int widgetIndex,
                                                        NccKeyInputWidgetType widgetType,
                                                        NccKeyInputWidgetCustomFunctionType functionType,
                                                        string groupName,
                                                        ReadOnlyObservableCollection<NccKeyInputWidgetIndexTypeSection> widgetsCollection)
            : base(keyIndex, keyName, widgetIndex, widgetType, functionType, widgetsCollection)
        {
            GroupName = groupName;
        }

        public string GroupName { get; set; }
    }

    /// <summary>
    /// Tile for scene and sequence widgets, which show both the trigger group name and the name of
    /// the selected action selector level.
    /// </summary>
    public class SceneAndSequenceAssignmentOverviewTileViewModel : BaseKeyAssignmentOverviewTileViewModel
    {
        public SceneAndSequenceAssignmentOverviewTileViewModel(int keyIndex,
                                                                string keyName,
                                                                int widgetIndex,
                                                                NccKeyInputWidgetType widgetType,
                                                                NccKeyInputWidgetCustomFunctionType functionType,
                                                                string triggerGroupName,
                                                                string actionSelectorName,
                                                                ReadOnlyObservableCollection<NccKeyInputWidgetIndexTypeSection> widgetsCollection)
            : base(keyIndex, keyName, widgetIndex, widgetType, functionType, widgetsCollection)
        {
            TriggerGroupName = triggerGroupName;
            ActionSelectorName = actionSelectorName;
        }

        public string TriggerGroupName { get; set; }
        public string ActionSelectorName { get; set; }
    }
}
