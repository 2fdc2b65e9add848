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
	///     Provides logic for adding or editing a <b><see cref="Models.ApplicationGroup" /></b>.
	/// </summary>
	/// <inheritdoc cref="ValidatableViewModel" />
	public class AddEditGroupViewModel : ValidatableViewModel
	{
		private readonly int               applicationAddress;
		// Containers for the individual property validation states.
		private readonly Dictionary<string, PropertyValidationState> validationstates = new();
		private readonly AddEditGroupViewModelValidator              validator        = new();
		private ISchedulerService     schedulerservice;
		private INetworkService       networkservice;
		private bool                  disposed;
		private bool?                 dialogresult;
		private int                   groupaddress;
		private int                   currentgroupaddress;
		private string                groupname;
		private bool                  iseditmode;
		private readonly int          networkaddress;
		private readonly CompositeDisposable disposables = new();

		/// <summary>
		///     Initializes a new instance of <b><see cref="AddEditGroupViewModel" /></b>.
		/// </summary>
		/// <param name="schedulersvc">Optional reference to an instance that implements <b><see cref="ISchedulerService" /></b>.</param>
		/// <param name="networksvc">Optional reference to an instance that implements <b><see cref="INetworkService" /></b>.</param>
		/// <param name="networkaddress">Network address of the network used.</param>
		/// <param name="applicationaddress">Application address of the network used.</param>
		/// <param name="groupNameToEdit">Current group name, used when editing a group.  Also used to support validation when editing.</param>
		/// <exception cref="System.Exception">Unable to find an available group address.</exception>
		public AddEditGroupViewModel(ISchedulerService schedulersvc, INetworkService networksvc, int networkaddress, int applicationaddress, string groupNameToEdit)
		{
			Log.Trace("Entered constructor AddEditGroupViewModel");
			// Services
			schedulerservice = schedulersvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
			networkservice   = networksvc   ?? Splat.Locator.Current.GetService<INetworkService>();
			// A null name is treated as empty, which marks add mode. It also keeps the Equals call
			// in the OK-enable check from running on null.
			groupNameToEdit = groupNameToEdit ?? string.Empty;

			// Networks
			this.networkaddress  = networkaddress;
			applicationAddress = applicationaddress;
			LocalizationTexts  = LightingTypeApplicationLocalizationFactory.GetApplicationTexts(applicationaddress);

			// Load available addresses.
			AvailableGroupAddresses = networkservice
				.GetAvailableGroupAddresses(networkaddress, applicationaddress)
				.ToList();
			try
			{
				// On an empty list this yields 0. The availability rule then rejects 0 because it
				// is not in the list.
				Address = AvailableGroupAddresses.FirstOrDefault();
			}
			catch (InvalidOperationException ex)
			{
				throw new Exception(Networks.Error_NoAvailableApplicationAddresses, ex);
			}

			// When editing, the group's own name passes uniqueness without asking the network
			// service. With "Hall" being edited, " Hall " trims to "Hall" and passes. Any other
			// name is trimmed before the lookup.
			validator.IsUniqueGroupNameFunc = s =>
			{
				if (!string.IsNullOrEmpty(groupNameToEdit)) if (s?.Trim() == groupNameToEdit) return true;
				return !networkservice.GroupNameExists(networkaddress, applicationAddress, s?.Trim());
			};
			// Checked against the list read once at construction. Addresses taken or freed on the
			// network afterwards are not seen.
			validator.IsAvailableGroupAddressFunc = s => AvailableGroupAddresses.Contains(s);
			// Enable validation on Address (int) and Name (string).
			EnableValidation<int>(v => v.Address);
			// Both predicates above must be set before this. Each subscription validates straight
			// away with the current value, and an unset predicate counts as a failure.
			EnableValidation<string>(v => v.Name);

			// Setup validation watcher.
			GroupAddressValidation = GetValidationState("Address");
			// These are the same instances the initial validation already filled, because states
			// are kept per property name.
			GroupNameValidation    = GetValidationState("Name");

			// OK is enabled when the address is valid or the dialog is in edit mode, the name is
			// valid, and the trimmed name differs from the one being edited. Editing "Hall" and
			// typing "Hall " leaves OK disabled.
			var okcommandenable = this.WhenAnyValue(x => x.GroupAddressValidation.IsValid, x => x.GroupNameValidation.IsValid,
			                                        x => x.IsEditMode, x => x.Name,
			                                        (a, b, c, d) => (a || c) && b && !groupNameToEdit.Equals(d?.Trim()));
			// OK command.
			Accept = ReactiveCommand.CreateFromTask<bool, Unit>(ExecuteAcceptAsync, okcommandenable);

			Log.Trace("Exited constructor AddEditGroupViewModel");
		}
		
		internal LightingTypeApplicationLocalizationModel   LocalizationTexts { get; set; }
		public bool? DialogResult { get => dialogresult; set => this.RaiseAndSetIfChanged(ref dialogresult, value); }
		public int                            Address             { get => groupaddress;         set => this.RaiseAndSetIfChanged(ref groupaddress, value); }

		public int CurrentGroupAddress { get => currentgroupaddress; set => this.RaiseAndSetIfChanged(ref currentgroupaddress, value); }
		public bool IsEditMode { get => iseditmode; set => this.RaiseAndSetIfChanged(ref iseditmode, value); }
		public string Name { get => groupname; set => this.RaiseAndSetIfChanged(ref groupname, value); }
		public IEnumerable<int>             AvailableGroupAddresses { get; }
		public PropertyValidationState GroupAddressValidation  { get; }


		/// <summary>
		///     Gets a reference to an instance that implements <b><see cref="PropertyValidationState" /></b> used to report the <b>Name</b> property validation state.
		/// </summary>
		public PropertyValidationState GroupNameValidation  { get; }

		/// <summary>
		///     Accepts changes.
		/// </summary>
		public ReactiveCommand<bool, Unit> Accept { get; private set; }

		/// <summary>
		/// The command parameter, not IsEditMode, picks edit or create. Edit targets
		/// CurrentGroupAddress and create uses Address. DialogResult is set only after the service
		/// call completes; an exception skips it and surfaces through the command.
		/// </summary>
		private async Task<Unit> ExecuteAcceptAsync(bool isedit)
		{
			try
			{
				Log.Trace("Entered ExecuteAcceptAsync");
				if (isedit)
				{
					// Edit Group.
					await networkservice.EditGroupAsync(networkaddress, applicationAddress, CurrentGroupAddress, Name);
				}
				else
				{
					// Create Group.
					await networkservice.CreateGroupAsync(networkaddress, applicationAddress, Address, Name);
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
				// Only the named property's rules run, so validating Name leaves the Address state
				// as it was.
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

		private void EnableValidation<TRet>(System.Linq.Expressions.Expression<Func<AddEditGroupViewModel, TRet>> property1)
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
			// There is one state object per property name, created on first request and reused
			// afterwards, so bound views keep observing the same instance.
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
