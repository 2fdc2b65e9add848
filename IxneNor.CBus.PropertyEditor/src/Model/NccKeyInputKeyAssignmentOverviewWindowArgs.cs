/*
 * Argument record carrying a profile cache keyed by int, plus an array of read-only key-section
 * collections.
 */
using System.Collections.ObjectModel;

namespace IxneNor.CBus.PropertyEditor.Model;

using Devices;
using DynamicData;

public record NccKeyInputKeyAssignmentOverviewWindowArgs(SourceCache<NccKeyInputProfile, int> profileCache, ReadOnlyObservableCollection<NccKeyInputWidgetKeySection>[] arrayKeySectionCollection);
