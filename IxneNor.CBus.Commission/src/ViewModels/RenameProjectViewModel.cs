using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using FluentValidation;
using FluentValidation.Results;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>A view model for the "rename a project" modal window.</summary>
public class RenameProjectViewModel : ValidatableViewModel
{
	#region Fields

	private string currentname;
	private bool? dialogresult;
	private readonly IDialogService dialogservice;
	private readonly ObservableAsPropertyHelper<bool> iscancelling;
	private bool isnewnamevalid;
	private readonly ObservableAsPropertyHelper<bool> isrenaming;
	private string name;
	private string newnameerrors;
	private readonly IProjectService projectservice;

	#endregion

	#region Constructors

	/// <summary>The constructor for the "rename a project" modal view model.</summary>
	/// <param name="dialogsvc">The service for displaying modal dialogs.</param>
	/// <param name="projectsvc">The service for working with CBus projects.</param>
	public RenameProjectViewModel(IDialogService dialogsvc = null, IProjectService projectsvc = null)
	{
		Log.Trace("Entered constructor");

		//	Configure the services: (accept params in unit tests.)
		dialogservice  = dialogsvc  ?? Locator.Current.GetService<IDialogService>();
		// The project service is set before the Name subscription below, because validation asks
		// it whether a name is unique through CheckNameIsUnique.
		projectservice = projectsvc ?? Locator.Current.GetService<IProjectService>();

		//	Validate the Name property when the user types in the TextBox control.
		this.WhenAnyValue(x => x.Name)
			.Where(name => name != null)
			.Select(name => name.Trim())
			.Subscribe(name => Validate("Name"));

		//	Test if the new project name can be saved.
		var canExecute = this.WhenAnyValue(x => x.IsNameValid);

		//	Define the command to rename the project.
		Rename = ReactiveCommand.Create(ExecuteRename, canExecute);

		//	Use an OAPH object to update the view bound to the command.
		Rename.IsExecuting
			  .ToProperty(this, x => x.IsRenaming, out isrenaming);
		
		//	Test if the command "Cancel" can be executed.
		var canCancelExecute = this.WhenAnyValue(x => x.IsRenaming, renaming => !renaming);

		//	Use an OAPH object to update the view bound to the command when it changes.
		Cancel = ReactiveCommand.Create(ExecuteCancel, canCancelExecute);
		// IsCancelling follows Cancel's execution state, and Cancel stays disabled while Rename is
		// executing.
		Cancel.IsExecuting
			  .ToProperty(this, x => x.IsCancelling, out iscancelling);

		Log.Trace("Exited constructor");
	}

	#endregion

	#region Public Properties

	/// <summary>This indicates what should happen after the modal window is closed.</summary>
	/// <value>A flag indicating how the dialog was exited, usually "true" for OK and "false" for Cancel.</value>
	public bool? DialogResult
	{
		get => dialogresult;
		set => this.RaiseAndSetIfChanged(ref dialogresult, value);
	}

	public string CurrentName
	{
		get => currentname;
		set => this.RaiseAndSetIfChanged(ref currentname, value);
	}

	public bool IsCancelling => iscancelling.Value;

	/// <summary>Indicates whether the new name is valid.</summary>
	/// <value>Boolean flag, yes if it's valid; no if it's invalid.</value>
	public bool IsNameValid
	{
		get => isnewnamevalid;
		set => this.RaiseAndSetIfChanged(ref isnewnamevalid, value);
	}

	public bool IsRenaming => isrenaming.Value;

	/// <summary>Gets or sets the name of the new project data.</summary>
	/// <value>The name of the new project data.</value>
	public string Name
	{
		get => name;
		set => this.RaiseAndSetIfChanged(ref name, value);
	}

	/// <summary>Stores validation errors for the new project name.</summary>
	/// <value>The validation errors in a newline-seperated format.</value>
	public string NameErrors
	{
		get { return newnameerrors; }
		set { this.RaiseAndSetIfChanged(ref newnameerrors, value); }
	}

	#endregion

	#region Validation Methods

	/// <summary>This function handles the event where the new project name validation event is unhandled in the validtaor class - usually because the validation process can't access the project service object.</summary>
	/// <remarks>This function also checks that the new project name in unique among the user's existing project data.</remarks>
	/// <param name="sender">The validator firing the validation event AND containing the method this function handles. Disregarded in this function.</param>
	/// <param name="args">The arguments for the new name validation event that need to be processed.</param>
	private void CheckNameIsUnique(object sender, ProjectValidationEventArgs args)
	{
		// Raised by ProjectValidator during validation; the answer is passed back by writing it
		// into args.
		args.IsUnique = projectservice.IsProjectNameUnique(args.ProjectName);
	}

	protected override IValidator GetValidator()
	{
		// Uniqueness is answered through this event, so the handler is attached before the
		// validator is handed out.
		ProjectValidator result = new ProjectValidator();

		//	The project validator should raise an event if checking that the new project name is unique.
		result.CheckProjectNameUniquenessEvent += CheckNameIsUnique;
		return result;
	}

	/// <summary>Check that a property passes its validation tests. Used when the name changes.</summary>
	/// <param name="propertyname">The property name to validate.</param>
	public override void Validate(string propertyname)
	{
		Log.Trace("Entered Validate()");
		try
		{
			// The candidate exists only to run the rules against; only its Name comes from the
			// user.
			Project candidate = new
				(Name, string.Empty, DateTime.Now, string.Empty);
			// A null or empty Name is validated as it is. Otherwise surrounding spaces are
			// removed, so "  Office " is checked, uniqueness included, as "Office".
			if ( !string.IsNullOrEmpty(candidate.Name) )
			{
				candidate.Name = candidate.Name.Trim();
			}

			//	We need the correct type of validator in order to make the correct Validate call (FluentValidation API bug.)
			ProjectValidator validator = Validator as ProjectValidator;
			// Only the rule set named after the property runs, so "Name" checks the Name rules
			// alone.
			ValidationResult validationResult = validator.Validate(candidate, options => options.IncludeRuleSets(propertyname));

			if ( propertyname == nameof(Name) )
			{
				// The name counts as valid when no error is reported against "Name"; errors on
				// other properties are ignored.
				IsNameValid  = validationResult.Errors.FirstOrDefault(x => x.PropertyName == "Name") == null;
				// NameErrors is cleared when the name is valid.
				NameErrors   = ( IsNameValid ) ? "" : ValidationErrorsToString(validationResult.Errors.Where(x => x.PropertyName == "Name"));
			}
		}
		catch ( Exception e )
		{
			// Exceptions are logged and swallowed, leaving IsNameValid and NameErrors at their
			// previous values.
			Log.Error(e);
		}
		finally
		{
			Log.Trace("Exited Validate()");
		}
	}

	#endregion

	#region Initialising Methods

	/// <summary>Command to rename the project to the new name and exit. Returning "true" to the dialog service object.</summary>
	public ReactiveCommand<Unit, Unit> Rename { get; private set; }

	/// <summary>Method called by the command to rename the project to the new name and exit (returning "true" to the dialog service object.)</summary>
	private void ExecuteRename()
	{
		Log.Trace("Entered ExecuteRename");

		// This command only sets DialogResult to true; no project is changed in this class.
		DialogResult = true;
		Log.Debug($"{nameof(DialogResult)} = {DialogResult}");

		Log.Trace("Exited ExecuteRename");
	}

	/// <summary>Command to cancel renaming the project and exit. Returning "false" to the dialog service object.</summary>
	public ReactiveCommand<Unit, Unit> Cancel { get; set; }

	/// <summary>Method called by the command to cancel renaming the project and exit (returning "false" to the dialog service object.)</summary>
	public void ExecuteCancel()
	{
		Log.Trace("Entered ExecuteCancel");

		// False tells the dialog the rename was cancelled.
		DialogResult = false;
		Log.Debug($"{nameof(DialogResult)} = {DialogResult}");

		Log.Trace("Exited ExecuteCancel");
	}

	#endregion
}
