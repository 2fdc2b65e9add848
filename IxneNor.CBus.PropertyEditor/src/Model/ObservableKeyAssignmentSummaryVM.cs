/*
 * Exposes a command that opens the key assignment overview as a secondary window. The window gets
 * the profile cache and the array of key section collections supplied at construction. Running the
 * command calls ShowKeyAssignmentOverviewWindow, which packs both into window arguments and passes
 * them to the shared DisplaySecondaryWindow interaction.
 */
using DynamicData;
using ReactiveUI;
using Splat;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class ObservableKeyAssignmentSummaryVM : BaseKeyAssignmentSummaryVM
    {
        readonly SourceCache<NccKeyInputProfile, int> _profileCache;
        readonly ReadOnlyObservableCollection<NccKeyInputWidgetKeySection>[] _arrayKeySectionCollection;
        readonly ReactiveCommand<Unit, Unit> _manageKeyAssignmentOverviewWindow;

        public ObservableKeyAssignmentSummaryVM(
            SourceCache<NccKeyInputProfile, int> profileCache,
            ReadOnlyObservableCollection<NccKeyInputWidgetKeySection>[] arrayKeySectionCollection)
        {
            Log.Trace("Entered ObservableKeyAssignmentSummaryVM");

            // The command is created before the fields below are assigned, which works because it
            // reads them only when executed. Registering it with _modelDisposable ties its
            // lifetime to the model's disposables.
            _manageKeyAssignmentOverviewWindow = ReactiveCommand.CreateFromTask(ShowKeyAssignmentOverviewWindow)
               .DisposeWith(_modelDisposable);

            _profileCache = profileCache;
            _arrayKeySectionCollection = arrayKeySectionCollection;

            Log.Trace("Exited ObservableKeyAssignmentSummaryVM");
        }

        public override ReactiveCommand<Unit, Unit> ManageKeyAssignmentOverviewWindow => _manageKeyAssignmentOverviewWindow;

        async Task ShowKeyAssignmentOverviewWindow()
        {

            var keyAssignmentOverviewWindowArgs = new NccKeyInputKeyAssignmentOverviewWindowArgs(_profileCache, _arrayKeySectionCollection);
            var args = new SecondaryWindowArgs(SecondaryWindow.NccKeyInputKeyAssignmentOverview, keyAssignmentOverviewWindowArgs);

            // Awaiting the interaction keeps the command executing until a handler has finished
            // with the request.
            await Interactions.DisplaySecondaryWindow.Handle(args);
        }
    }
}
