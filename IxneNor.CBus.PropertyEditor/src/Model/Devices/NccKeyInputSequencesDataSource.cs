/*
 * Holds key input sequence settings for editing: a sequence collection, four labels and eight
 * strings. Labels and strings live in DynamicData source lists, which are mirrored on the
 * dispatcher scheduler into observable collections exposed for binding. Initialise overwrites the
 * values in place, and Serialise hands back the collection and both bound collections.
 */
using Splat;
using DynamicData;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using System.Reactive;
using System.Reactive.Linq;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class NccKeyInputSequencesDataSource : ReactiveUI.ReactiveObject
    {
        private readonly ISchedulerService _schedulerService;
        private NccKeyInputSequenceCollection _sequenceCollection = new();
        private readonly SourceList<string> _sequenceLabels = new();
        private readonly SourceList<string> _sequenceStrings = new();
        private readonly DynamicData.Binding.ObservableCollectionExtended<string> _sequenceLabelsCollection = new();
        private readonly DynamicData.Binding.ObservableCollectionExtended<string> _sequenceStringsCollection = new();

        public NccKeyInputSequencesDataSource()
        {
            // Needs an ISchedulerService registered with Splat before construction. Its Dispatcher
            // scheduler drives both bindings below.
            _schedulerService = Splat.Locator.Current.GetService<ISchedulerService>()!;

            // The lists are sized here, 4 labels and 8 strings, and Initialise only replaces their
            // entries by index.
            var labels = new string[4];
            for (int i = 0; i < 4; i++)
            {
                labels[i] = CBusConstants.KeyInputUnitSequenceLabelCustomPropertyDefaultValues[i];
            }
            _sequenceLabels.AddRange(labels);

            var strings = new string[8];
            for (int i = 0; i < 8; i++)
            {
                strings[i] = "";
            }
            _sequenceStrings.AddRange(strings);

            _sequenceLabels.Connect().ObserveOn(_schedulerService.Dispatcher).Bind(_sequenceLabelsCollection).Subscribe();
            _sequenceStrings.Connect().ObserveOn(_schedulerService.Dispatcher).Bind(_sequenceStringsCollection).Subscribe();
        }

        /// <summary>
        /// The setter raises a property change only when a different collection is assigned.
        /// </summary>
        public NccKeyInputSequenceCollection SequenceCollection { get => _sequenceCollection; set => this.RaiseAndSetIfChanged(ref _sequenceCollection, value); }
        public DynamicData.Binding.ObservableCollectionExtended<string> LabelsCollection { get => _sequenceLabelsCollection; }
        public DynamicData.Binding.ObservableCollectionExtended<string> StringsCollection { get => _sequenceStringsCollection; }

        public void Initialise(NccKeyInputSequenceCollection sequenceCollection, string[] sequenceLabels, string[] sequenceStrings)
        {
            SequenceCollection = sequenceCollection;

            // Copies as many entries as each list holds, so the arrays need at least 4 labels and
            // 8 strings, and any extra entries are ignored. The bound collections update through
            // the dispatcher and may lag this call.
            _sequenceLabels.Edit(l => { for (int i = 0; i < l.Count; i++) l[i] = sequenceLabels[i]; });
            _sequenceStrings.Edit(l => { for (int i = 0; i < l.Count; i++) l[i] = sequenceStrings[i]; });
        }

        public (NccKeyInputSequenceCollection, IEnumerable<string>, IEnumerable<string>) Serialise()
        {
            // Returns the live bound collections, not snapshots.
            return (SequenceCollection, LabelsCollection, StringsCollection);
        }

    }
}
