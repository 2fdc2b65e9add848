/*
 * Validates the selected scene label's name for the custom scene manager. The rules check that it
 * does not clash with level names, is not empty, has at most 32 characters, contains only
 * characters accepted by BeValidCGateParameter, and is unique. A predicate that the owner assigns
 * decides uniqueness.
 */
using System;
using System.Linq;
using FluentValidation;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Language;
using static IxneNor.CBus.Models.Validation.ValidationPredicates;

namespace IxneNor.CBus.Commission.ViewModels
{
	public class SceneManagerViewModelValidator : AbstractValidator<CustomSceneManagerViewModel>
	{
		public SceneManagerViewModelValidator()
		{
			RuleFor(x => x.SelectedSceneLabel.Name).Must(IsValidSceneNameWithRespectToLevelName).WithMessage(Language.PropertyEditor.CannotRenameActionSelectorWithSequenceName);
			RuleFor(x => x.SelectedSceneLabel.Name).NotEmpty().WithMessage(Networks.Validation_NotEmpty);
			RuleFor(x => x.SelectedSceneLabel.Name).MaximumLength(32).WithMessage(Networks.Validation_MaxLength);
			RuleFor(x => x.SelectedSceneLabel.Name).Must(BeValidCGateParameter).WithMessage(Networks.Validation_AllowedCharacters);
			RuleFor(x => x.SelectedSceneLabel.Name).Must(BeUniqueSceneLabel).WithMessage(Networks.Validation_Unique);
		}

		/// <summary>
		/// Must be set before validation runs. While it is null, BeUniqueSceneLabel returns false,
		/// so every name fails as not unique.
		/// </summary>
		public Predicate<string>? IsUniqueSceneLabelFunc;
		private bool BeUniqueSceneLabel(string s)
		{
			return IsUniqueSceneLabelFunc?.Invoke(s) ?? false;
		}
		/// <summary>
		/// Passes when the selected level has no entry in LevelItemsSource. It fails only when the
		/// default scene label was updated, the level's label still equals the formatted default
		/// name, and the scene name matches the name of any level item.
		/// </summary>
		private bool IsValidSceneNameWithRespectToLevelName(CustomSceneManagerViewModel vm, string sceneName)
		{
			var connectNumber = vm.ActionSelectorModelProvider.PropertyModelValue.ApplicationAddress;
			var levelAddress = vm.ActionSelectorModelProvider.PropertyModelValue.SelectedLevelAddress;
			var defaultSceneName = CBusConstants.GetFormattedLevelName(connectNumber, levelAddress);
			var levelLabel = vm.ActionSelectorModelProvider.PropertyModelValue.LevelItemsSource.FirstOrDefault(x => x.Address.Equals(levelAddress))?.Name;
			if (levelLabel is null) return true;

			if (vm.IsDefaultSceneLableUpdated && levelLabel.Equals(defaultSceneName))
			{
				var itemMatch = vm.ActionSelectorModelProvider.PropertyModelValue.LevelItemsSource.Any(x => x.Name.Equals(sceneName));
				return !itemMatch;
			}
			return true;
		}
	}
}
