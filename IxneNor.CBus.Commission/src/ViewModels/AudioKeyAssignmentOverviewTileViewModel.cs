/*
 * Builds the overview tile for a key whose selected widget is audio. The widget index comes from
 * the audio widget itself, and the base tile supplies the shared display fields. The widget's
 * multiplexer, zone and source numbers are copied into plain properties.
 */
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Collections.ObjectModel;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class AudioKeyAssignmentOverviewTileViewModel : BaseKeyAssignmentOverviewTileViewModel
    {
        public AudioKeyAssignmentOverviewTileViewModel(int keyIndex,
                                                        string keyName,
                                                        NccKeyInputWidgetType widgetType,
                                                        NccKeyInputWidgetCustomFunctionType functionType,
                                                        NccKeyInputWidgetAudio castedWidget,
                                                        ReadOnlyObservableCollection<NccKeyInputWidgetIndexTypeSection> widgetsCollection)
            : base(keyIndex, keyName, castedWidget.WidgetIndex, widgetType, functionType, widgetsCollection)
        {
            // These values are snapshots taken at construction, so the tile does not follow later
            // changes to the widget.
            Multiplexer = castedWidget.Multiplexer;
            ZoneNumber = castedWidget.ZoneNumber;
            SourceNumber = castedWidget.SourceNumber;
        }

        public int Multiplexer { get; set; }
        public int ZoneNumber { get; set; }
        public int SourceNumber { get; set; }
    }
}
