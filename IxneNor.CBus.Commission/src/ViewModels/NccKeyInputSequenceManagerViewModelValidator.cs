using FluentValidation;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.PropertyEditor.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxneNor.CBus.Core;
using System.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// Validates the whole sequence list for duplicate trigger pairs, duplicate labels and invalid
    /// labels. It also validates the label of the currently selected sequence on its own.
    /// </summary>
    public class NccKeyInputSequenceManagerViewModelValidator : AbstractValidator<NccKeyInputSequenceManagerViewModel>
    {
        public NccKeyInputSequenceManagerViewModelValidator()
        {
            // Each uniqueness rule has a message method that rebuilds the same grouping, so it can
            // name the offending rows. The skip conditions and keys in the predicate and its
            // message method must stay in step.
            _ = RuleFor(x => x.SequencesCollection)
                .Must(IsUniqueActionSelectorSequencesCollection)
                .WithMessage(IsUniqueActionSelectorSequencesCollection_Message);

            _ = RuleFor(x => x.SequencesCollection)
                .Must(IsUniqueLabelSequencesCollection)
                .WithMessage(IsUniqueLabelSequencesCollection_Message);

            _ = RuleFor(x => x.SequencesCollection)
                .Must(IsValidSequencesCollection)
                .WithMessage(IxneNor.CBus.Language.PropertyEditor.KeyInputUnit_SequenceManagerWindow_InvalidSequenceItem);

            _ = RuleFor(x => x.SelectedSequence)
                .Must(IsValidSequenceNameWithRespectToLevelName)
                .WithMessage(IxneNor.CBus.Language.PropertyEditor.CannotRenameActionSelectorWithSequenceName);

            // The label limits are split into separate child rules so that each failing limit
            // reports its own message.
            _ = RuleFor(x => x.SelectedSequence)
                .ChildRules(x =>
                {
                    x.RuleFor(x => x.Label)
                        .NotEmpty()
                        .WithMessage(Networks.Validation_NotEmpty);
                });

            _ = RuleFor(x => x.SelectedSequence)
                .ChildRules(x =>
                {
                    x.RuleFor(x => x.Label)
                        .MaximumLength(32)
                        .WithMessage(Networks.Validation_MaxLength);
                });

            _ = RuleFor(x => x.SelectedSequence)
                .ChildRules(x =>
                {
                    x.RuleFor(x => x.Label)
                        .Must(ValidationPredicates.BeValidCGateParameter)
                        .WithMessage(Networks.Validation_AllowedCharacters);
                });
        }

        /// <summary>
        /// Checks to see if the <paramref name="sequences"/> collection consists of
        /// items whose pairs of GroupAddress and ActionSelector (additionally, jump ActionSelector) are unique
        /// </summary>
        /// <param name="sequences">The sequences collection to be examined</param>
        /// <returns>True if the <paramref name="sequences"/> collection consists of
        /// items whose pairs of GroupAddress and ActionSelector (additionally, jump ActionSelector) are unique,
        /// otherwise false</returns>
        private bool IsUniqueActionSelectorSequencesCollection(ReadOnlyObservableCollection<NccKeyInputSequenceVM> sequences)
        {
            // The key is the group address and action selector pair. The value collects the Index
            // of every sequence using that pair, so a count above one marks a duplicate.
            Dictionary<(int groupAddress, int actionSelector), List<int>> groupAddressActionSelectorPair = new();

            // Enumerating a ToList copy means a change to the observable collection during the
            // loop cannot break the enumeration.
            foreach (NccKeyInputSequenceVM sequenceVM in sequences.ToList())
            {
                // Entries with group address 255 or action selector value 256 are left out of the
                // check, so any number of them may share a pair without failing the rule.
                if (sequenceVM.GroupAddress == 255 || sequenceVM.ActionSelectorValue == 256)
                {
                    continue;
                }

                (int groupAddress, int actionSelector) = (GroupAddress: sequenceVM.GroupAddress, ActionSelector: sequenceVM.ActionSelectorValue);

                if (!groupAddressActionSelectorPair.ContainsKey((groupAddress, actionSelector)))
                {
                    groupAddressActionSelectorPair[(groupAddress, actionSelector)] = new List<int>();
                }

                groupAddressActionSelectorPair[(groupAddress, actionSelector)].Add(sequenceVM.Index);
            }

            bool isDuplicate = groupAddressActionSelectorPair.Any(x => x.Value.Count > 1);

            return !isDuplicate;
        }

        /// <summary>
        /// Generates an error message if any <see cref="NccKeyInputSequenceVM.GroupAddress"/> and <see cref="NccKeyInputSequenceVM.ActionSelectorValue"/> 
        /// pairs from the <see cref="ReadOnlyObservableCollection{NccKeyInputSequenceVM}"/> of sequences are duplicates
        /// </summary>
        /// <param name="vm">The <see cref="NccKeyInputSequenceManagerViewModel"/> containing the sequences to check</param>
        /// <param name="sequences">The <see cref="ReadOnlyObservableCollection{NccKeyInputSequenceVM}"/> containing the sequences to be checked</param>
        /// <returns>A string containing all duplicate <see cref="NccKeyInputSequenceManagerViewModel"/> actions at each group address and action selector</returns>
        private string IsUniqueActionSelectorSequencesCollection_Message(NccKeyInputSequenceManagerViewModel vm, ReadOnlyObservableCollection<NccKeyInputSequenceVM> sequences)
        {
            Dictionary<(int groupAddress, int actionSelector), List<int>> groupAddressActionSelectorPair
                = new Dictionary<(int groupAddress, int actionSelector), List<int>>();

            foreach (NccKeyInputSequenceVM sequenceVM in sequences.ToList())
            {
                if (sequenceVM.GroupAddress == 255 || sequenceVM.ActionSelectorValue == 256)
                {
                    continue;
                }

                (int groupAddress, int actionSelector) = (GroupAddress: sequenceVM.GroupAddress, ActionSelector: sequenceVM.ActionSelectorValue);

                if (!groupAddressActionSelectorPair.ContainsKey((groupAddress, actionSelector)))
                {
                    groupAddressActionSelectorPair[(groupAddress, actionSelector)] = new List<int>();
                }

                groupAddressActionSelectorPair[(groupAddress, actionSelector)].Add(sequenceVM.Index);
            }

            // Each sequence Index is zero-based and is shown one-based. For example, if Index 0
            // and Index 3 share a pair, the message lists "1, 4". Every member of every duplicate
            // group is listed.
            IEnumerable<int> result = groupAddressActionSelectorPair
                .Where(x => x.Value.Count > 1)
                .SelectMany(x => x.Value)
                .Select(x => x + 1);

            string duplicateActionSelectors = string.Join(", ", result);

            // With no duplicates the join yields an empty string, so the message is empty rather
            // than a formatted text with nothing in it.
            string result_message = string.IsNullOrEmpty(duplicateActionSelectors) ? string.Empty
                : string.Format(IxneNor.CBus.Language.PropertyEditor.KeyInputUnit_SequenceManagerWindow_DuplicateActionSelector_ErrorMessage, duplicateActionSelectors);

            return result_message;
        }

        /// <summary>
        /// Checks whether the <see cref="NccKeyInputSequenceVM.Label"/> from the <see cref="ReadOnlyObservableCollection{NccKeyInputSequenceVM}"/> is a duplicate
        /// </summary>
        /// <param name="sequences">The <see cref="ReadOnlyObservableCollection{NccKeyInputSequenceVM}"/> to check for duplicate <see cref="NccKeyInputSequenceVM.Label"/></param>
        /// <returns>False if <see cref="NccKeyInputSequenceVM.Label"/> from the <see cref="ReadOnlyObservableCollection{NccKeyInputSequenceVM}"/> is a duplicate, otherwise true</returns>
        private bool IsUniqueLabelSequencesCollection(ReadOnlyObservableCollection<NccKeyInputSequenceVM> sequences)
        {
            Dictionary<string, List<int>> sequenceLabelTracker = new Dictionary<string, List<int>>();

            foreach (NccKeyInputSequenceVM sequenceVM in sequences.ToList())
            {
                // Only null labels are skipped. Two empty labels still count as a duplicate. Keys
                // use the default string comparer, so "Lamp" and "lamp" are distinct labels.
                if (sequenceVM.Label is null)
                {
                    continue;
                }

                string label = sequenceVM.Label;

                if (!sequenceLabelTracker.ContainsKey(label))
                {
                    sequenceLabelTracker[label] = new List<int>();
                }
                sequenceLabelTracker[label].Add(sequenceVM.Index);
            }

            bool isDuplicate = sequenceLabelTracker.Any(x => x.Value.Count > 1);

            return !isDuplicate;
        }

        /// <summary>
        /// Generates an error message if any <see cref="NccKeyInputSequenceVM.Label"/> from the <see cref="ReadOnlyObservableCollection{NccKeyInputSequenceVM}"/> are duplicates
        /// </summary>
        /// <param name="vm">The <see cref="NccKeyInputSequenceManagerViewModel"/> which contains the sequences to check</param>
        /// <param name="sequences">The <see cref="ReadOnlyObservableCollection{NccKeyInputSequenceVM}"/> of sequences to check for duplicate <see cref="NccKeyInputSequenceVM.Label"/></param>
        private string IsUniqueLabelSequencesCollection_Message(NccKeyInputSequenceManagerViewModel vm, ReadOnlyObservableCollection<NccKeyInputSequenceVM> sequences)
        {
            Dictionary<string, List<int>> sequenceLabelTracker = new Dictionary<string, List<int>>();

            foreach (NccKeyInputSequenceVM sequenceVM in sequences.ToList())
            {
                if (sequenceVM.Label is null)
                {
                    continue;
                }

                string label = sequenceVM.Label;

                if (!sequenceLabelTracker.ContainsKey(label))
                {
                    sequenceLabelTracker[label] = new List<int>();
                }
                sequenceLabelTracker[label].Add(sequenceVM.Index);
            }

            IEnumerable<int> result = sequenceLabelTracker
                .Where(x => x.Value.Count > 1)
                .SelectMany(x => x.Value)
                .Select(x => x + 1);

            string duplicateSequenceLabels = string.Join(", ", result);

            string result_message = string.IsNullOrEmpty(duplicateSequenceLabels) ? string.Empty
                : string.Format(IxneNor.CBus.Language.PropertyEditor.KeyInputUnit_SequenceManagerWindow_DuplicateLabel_ErrorMessage, duplicateSequenceLabels);

            return result_message;
        }

        /// <summary>
        /// Checks if the <see cref="ReadOnlyObservableCollection{NccKeyInputSequenceVM}"/> contain sequences with valid names
        /// </summary>
        /// <param name="sequences">The <see cref="ReadOnlyObservableCollection{NccKeyInputSequenceVM}"/> containing the sequences to be checked</param>
        /// <returns>True if <see cref="ReadOnlyObservableCollection{NccKeyInputSequenceVM}"/> contain sequences with valid names, otherwise false</returns>
        private bool IsValidSequencesCollection(ReadOnlyObservableCollection<NccKeyInputSequenceVM> sequences)
        {
            // A null collection fails this rule. An empty collection passes, since All is true
            // when there are no items.
            return sequences is not null && sequences.All(x => IsValidSequence(x));
        }

        /// <summary>
        /// Checks if the <see cref="NccKeyInputSequenceVM"/> has a valid name
        /// </summary>
        /// <param name="sequence">The <see cref="NccKeyInputSequenceVM"/> to be examined</param>
        /// <returns>True if the <see cref="NccKeyInputSequenceVM"/> has a valid name, otherwise false</returns>
        private bool IsValidSequence(NccKeyInputSequenceVM sequence)
        {
            // This applies the same limits as the SelectedSequence child rules, but to every item
            // in the collection: the label must be non-blank, at most 32 characters long and
            // accepted by BeValidCGateParameter. A null sequence fails.
            return !string.IsNullOrWhiteSpace(sequence?.Label)
                && sequence is not null
                && sequence.Label?.Length <= 32
                && ValidationPredicates.BeValidCGateParameter(sequence?.Label);
        }

        /// <summary>
        /// Checks if the <see cref="NccKeyInputSequenceVM"/> has a valid sequence name with respect to the <see cref="PropertyModel"/>.<see cref="Level"/> name 
        /// </summary>
        /// <param name="vm">The <see cref="NccKeyInputSequenceManagerViewModel"/> containing the <see cref="PropertyModel"/> level name</param>
        /// <param name="sequence">The <see cref="NccKeyInputSequenceVM"/> to be examined</param>
        /// <returns>True if the <see cref="NccKeyInputSequenceVM"/> has a valid sequence name with respect to the 
        /// <see cref="PropertyModel"/>.<see cref="Level"/> name, otherwise false</returns>
        private bool IsValidSequenceNameWithRespectToLevelName(NccKeyInputSequenceManagerViewModel vm, NccKeyInputSequenceVM sequence)
        {
            int applicationAddress = vm.ActionSelectorModelProvider.PropertyModelValue.ApplicationAddress;
            int levelAddress = vm.ActionSelectorModelProvider.PropertyModelValue.SelectedLevelAddress;
            // This is the name a level carries by default for this application and level address.
            // It is compared with the level's current name below.
            string defaultSequenceLabel = CBusConstants.GetFormattedLevelName(applicationAddress, levelAddress);

            string? levelNameFromList = vm.ActionSelectorModelProvider.PropertyModelValue.LevelItemsSource.FirstOrDefault(x => x.Address.Equals(levelAddress))?.Name;

            // A selected level address with no matching item in LevelItemsSource passes the rule.
            if (levelNameFromList is null) return true;
            // The level-name clash is only checked once the default sequence label has been
            // changed and the level still carries its formatted default name. In every other case
            // the rule passes.
            if (!vm.IsDefaultSequenceLabelUpdated || !levelNameFromList.Equals(defaultSequenceLabel)) return true;

            // The selected sequence fails if its label exactly equals the name of any level in the
            // list. A null SelectedSequence yields a null label, which matches no name, so it
            // passes.
            bool result = vm.ActionSelectorModelProvider.PropertyModelValue.LevelItemsSource.Any(x => x.Name.Equals(vm.SelectedSequence?.Label));
            return !result;
        }
    }
}
