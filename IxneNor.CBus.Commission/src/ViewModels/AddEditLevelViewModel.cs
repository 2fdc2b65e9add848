using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.Services;
using FluentValidation;

namespace IxneNor.CBus.Commission.ViewModels
{
	/// <summary>
	///     Provides logic for adding or editing a level of a group.
	/// </summary>
	/// <inheritdoc cref="ValidatableViewModel" />
	public class AddEditLevelViewModel : ValidatableViewModel
	{
		private readonly int               applicationAddress;
		private readonly int groupaddress;
		// Containers for the individual property validation states.
		private readonly Dictionary<string, PropertyValidationState> validationstates = new();
		private readonly AddEditLevelViewModelValidator              validator        = new();
		private ISchedulerService     schedulerservice;
		private INetworkService       networkservice;
		private bool                  disposed;
		private bool?                 dialogresult;
		private int                   leveladdress;
		private int                   currentleveladdress;
		private string                levelname;
		private bool                  iseditmode;
		private readonly int          networkaddress;
		private readonly CompositeDisposable disposables = new();

		/// <summary>
		///     Initializes a new instance of <b><see cref="AddEditLevelViewModel" /></b>.
		/// </summary>
		/// <param name="schedulersvc">Optional reference to an instance that implements <b><see cref="ISchedulerService" /></b>.</param>
		/// <param name="networksvc">Optional reference to an instance that implements <b><see cref="INetworkService" /></b>.</param>
		/// <param name="networkaddress">Network address of the network used.</param>
		/// <param name="applicationaddress">Application address of the network used.</param>
		/// <param name="groupaddress">Group address of the group used.</param>
		/// <param name="levelNameToEdit">Current level name, used when editing a level.  Also used to support validation when editing.</param>
		/// <exception cref="System.Exception">Unable to find an available level address.</exception>
		public AddEditLevelViewModel(ISchedulerService schedulersvc, INetworkService networksvc, int networkaddress, int applicationaddress, int groupaddress, string levelNameToEdit)
		{
			Log.Trace("Entered constructor AddEditLevelViewModel");
			// Services
			schedulerservice = schedulersvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
			networkservice   = networksvc   ?? Splat.Locator.Current.GetService<INetworkService>();
			// A null name is treated as empty, which marks add mode. It also keeps the Equals call
			// in the OK-enable check from running on null.
			levelNameToEdit = levelNameToEdit ?? string.Empty;

			// Networks
			this.networkaddress  = networkaddress;
			applicationAddress = applicationaddress;
			this.groupaddress    = groupaddress;
			LocalizationTexts    = LightingTypeApplicationLocalizationFactory.GetApplicationTexts(applicationaddress);

			// Load available addresses.
			AvailableLevelAddresses = networkservice
				.GetAvailableLevelAddresses(networkaddress, applicationaddress, groupaddress)
				.ToList();
			try
			{
				// On an empty list this yields 0. The availability rule then rejects 0 because it
				// is not in that list.
				Address = AvailableLevelAddresses.FirstOrDefault();
			}
			catch (InvalidOperationException ex)
			{
				throw new Exception(Networks.Error_NoAvailableApplicationAddresses, ex);
			}

			// When editing, the level's own name passes uniqueness without a network lookup. With
			// "Full" being edited, " Full " trims to "Full" and passes. Any other name goes to the
			// lookup as typed, without trimming.
			validator.IsUniqueLevelNameFunc = s =>
			{
				if (!string.IsNullOrEmpty(levelNameToEdit)) if (s?.Trim() == levelNameToEdit) return true;
				return !networkservice.LevelNameExists(networkaddress, applicationAddress, groupaddress, s);
			};
			// Checked against the list read once at construction for this group. Later changes on
			// the network are not seen.
			validator.IsAvailableLevelAddressFunc = s => AvailableLevelAddresses.Contains(s);
		// Enable validation on Address (int) and Name (string).
				EnableValidation<int>(v => v.Address);
				// Both predicates above must be set before this. Each subscription validates
				// immediately with the current value, and an unset predicate counts as a failure.
				EnableValidation<string>(v => v.Name);

			// Setup validation watcher.
			LevelAddressValidation = GetValidationState("Address");
			// These are the same instances the initial validation already filled, because states
			// are kept per property name.
			LevelNameValidation    = GetValidationState("Name");

			// OK is enabled when the address is valid or the dialog is in edit mode, the name is
			// valid, and the trimmed name differs from the one being edited. Editing "Full" and
			// typing "Full " leaves OK disabled.
			var okcommandenable = this.WhenAnyValue(x => x.LevelAddressValidation.IsValid, x => x.LevelNameValidation.IsValid,
			                                        x => x.IsEditMode, x => x.Name,
			                                        (a, b, c, d) => (a || c) && b && !levelNameToEdit.Equals(d?.Trim()));
			// OK command.
			Accept = ReactiveCommand.CreateFromTask<bool, Unit>(ExecuteAcceptAsync, okcommandenable);

			Log.Trace("Exited constructor AddEditLevelViewModel");
		}

		internal LightingTypeApplicationLocalizationModel   LocalizationTexts { get; set; }

		/// <summary>
		///     Gets or sets a logical value indicating the <b><see cref="Window.DialogResult" /></b> to return to the UI layer.
		/// </summary>
		public bool? DialogResult { get => dialogresult; set => this.RaiseAndSetIfChanged(ref dialogresult, value); }

		/// <summary>
		///     Gets or sets the address of the level.
		/// </summary>
		public int Address { get => leveladdress; set => this.RaiseAndSetIfChanged(ref leveladdress, value); }

		/// <summary>
		///     Gets or sets the active address of the level.
		/// </summary>
		public int CurrentLevelAddress { get => currentleveladdress; set => this.RaiseAndSetIfChanged(ref currentleveladdress, value); }

		public bool IsEditMode { get => iseditmode; set => this.RaiseAndSetIfChanged(ref iseditmode, value); }


		public string Name { get => levelname; set => this.RaiseAndSetIfChanged(ref levelname, value); }

		public IEnumerable<int> AvailableLevelAddresses { get; }
		public PropertyValidationState LevelAddressValidation { get; }


		/// <summary>
		///     Gets a reference to an instance that implements <b><see cref="PropertyValidationState" /></b> used to report the <b>Name</b> property validation state.
		/// </summary>
		public PropertyValidationState LevelNameValidation { get; }


		/// <summary>
		///     Accepts changes.
		/// </summary>
		public ReactiveCommand<bool, Unit> Accept { get; private set; }

		/// <summary>
		/// The command parameter, not IsEditMode, picks edit or create. Edit targets
		/// CurrentLevelAddress and create uses Address, both within the group given at
		/// construction. DialogResult is set only after the service call completes; an exception
		/// skips it and surfaces through the command.
		/// </summary>
		private async Task<Unit> ExecuteAcceptAsync(bool isedit)
		{
			try
			{
				Log.Trace("Entered ExecuteAcceptAsync");
				if (isedit)
				{
					// Edit Level.
					await networkservice.EditLevelAsync(networkaddress, applicationAddress, groupaddress, CurrentLevelAddress, Name);
				}
				else
				{
					// Create Level.
					await networkservice.CreateLevelAsync(networkaddress, applicationAddress, groupaddress, Address, Name);
				}

				DialogResult = true;
				return Unit.Default;
			}
			finally
			{
				Log.Trace("Exited ExecuteAcceptAsync");
			}
		}

		/// <inheritdoc cref="ValidatableViewModel.Validate" />
		public override void Validate(string propertyname)
		{
			if (propertyname != null)
			{
				// Only the named property's rules run, so one property's result never overwrites
				// the other's state.
				var results = validator.Validate(this, strategy => { strategy.IncludeProperties(propertyname); });

				var state = GetValidationState(propertyname);
				state.IsValid = results.IsValid;
				state.Errors  = results.Errors?.Select(f => f.ErrorMessage) ?? PropertyValidationState.Empty;
			}
		}

		/// <inheritdoc cref="AddEditNetworkViewModel.GetApplicationName" />
		public string GetApplicationName()
		{
			// Returns null when there is no service or the application is not found.
			return networkservice?.LookupApplication(networkaddress, applicationAddress)?.Name;
		}

		private void EnableValidation<TRet>(System.Linq.Expressions.Expression<Func<AddEditLevelViewModel, TRet>> property1)
		{
			// Register an observable to validate the property when it changes.
			var propertyname = property1.Body.GetMemberInfo().Name;
			this.WhenAnyValue(property1)
			    .Subscribe(value => Validate(propertyname))
			    .DisposeWith(disposables);
		}

		/// <summary>
		///     Returns an instance that implements <b><see cref="PropertyValidationState" /></b> used to report a property validation state.
		/// </summary>
		/// <param name="propertyname">Name of property, used as a storage key to return the correct instance.</param>
		/// <returns>An instance that implements <b><see cref="PropertyValidationState" /></b>.</returns>
		private PropertyValidationState GetValidationState(string propertyname)
		{
			// There is one state object per property name, created on first request and then
			// reused, so bound views keep the same instance.
			if (!validationstates.ContainsKey(propertyname))
			{
				validationstates[propertyname] = new PropertyValidationState(propertyname, schedulerservice.Dispatcher);
			}

			return validationstates[propertyname];
		}

		/// <inheritdoc cref="ValidatableViewModel.Dispose(bool)" />
		protected override void Dispose(bool disposing)
		{
			// Repeated Dispose calls return here without disposing twice.
			if (disposed) return;
			if (disposing)
			{
				// Ends the validation subscriptions made in EnableValidation.
				disposables.Dispose();
			}

			// Call base class implementation.
			base.Dispose(disposing);
			disposed = true;
		}
	}
}
