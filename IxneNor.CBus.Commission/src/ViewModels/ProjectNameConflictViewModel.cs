/*
 * Backs a dialog that settles a clash between a new project name and an existing one. Each
 * non-null change to Name runs the "Name" rule set of a ProjectValidator, whose uniqueness check
 * is answered by the project service, and the outcome sets IsNameValid and NameErrors. Comparing
 * Name with ExistingProjectName sets IsNameNotUnique. Rename is gated by IsNameValid and Replace
 * by IsNameNotUnique, and those two commands, like Cancel, finish by setting DialogResult.
 */
using static Splat.DependencyResolverMixins;
using FluentValidation;
using ReactiveUI;
using IxneNor.CBus.Models.Validation;
using IxneNor.CBus.Services;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class ProjectNameConflictViewModel : ValidatableViewModel
    {
        public ProjectNameConflictViewModel(string projectname = "", IDialogService dialogsvc = default, IProjectService projectsvc = default)
        {
            Log.Trace("Entered constructor");
            dialogservice = dialogsvc ?? Splat.Locator.Current.GetService<IDialogService>();
            projectservice = projectsvc ?? Splat.Locator.Current.GetService<IProjectService>();

            // WhenAnyValue emits the current value on subscription, but name is still null then,
            // so the filter drops it. After that, each non-null Name, including an empty one,
            // triggers validation of the "Name" rule set. The trimmed value is not passed on,
            // because Validate reads Name itself.
            this.WhenAnyValue(x => x.Name).Where(name => name != null).Select(name => name.Trim()).Subscribe(name => Validate(nameof(Name)));

            // Assigned after the subscription so the starting name is validated at once. Even the
            // default "" is validated, since the change from null to "" raises a notification.
            Name = projectname;

            IObservable<bool> canReplace = this.WhenAnyValue(x => x.IsNameValid);
            // Rename stays disabled until validation reports no errors on Name.
            Rename = ReactiveCommand.Create(ExecuteRename, canReplace);

            IObservable<bool> canRename = this.WhenAnyValue(x => x.IsNameNotUnique);
            // Replace is enabled only while IsNameNotUnique is true.
            Replace = ReactiveCommand.Create(ExecuteReplace, canRename);

            Cancel = ReactiveCommand.Create(ExecuteCancel);

            // Each helper mirrors its command's IsExecuting, so IsCancelling, IsRenaming and
            // IsReplacing are true only while that command runs.
            iscancelling = Cancel.IsExecuting.ToProperty(this, x => x.IsCancelling);
            isrenaming = Rename.IsExecuting.ToProperty(this, x => x.IsRenaming);
            isreplacing = Replace.IsExecuting.ToProperty(this, x => x.IsReplacing);

            Log.Trace("Exited constructor");
        }


        public string CurrentName 
        {
            get => currentname;
            set => this.RaiseAndSetIfChanged(ref currentname, value);
        }

        public string Name
        {
            get => name;
            set
            {
                // The uniqueness flag is recomputed from the incoming value before the field
                // changes.
                UpdateisNameNotUnique(value);
                this.RaiseAndSetIfChanged(ref name, value);
            }
        }

        /// <summary>
        /// Uses ordinal, case-sensitive equality. With ExistingProjectName "Site A", the value
        /// "Site A" sets the flag true, while "site a" or "Site A " sets it false.
        /// </summary>
        private void UpdateisNameNotUnique(string projectName)
        {
            if (projectName == ExistingProjectName)
            {
                IsNameNotUnique = true;
            }
            else
            {
                IsNameNotUnique = false;
            }
        }

        public string ExistingProjectName 
        {
            get => existingProjectName;
            set 
            {
              // Marks the name as clashing without comparing it to Name, so Replace stays enabled
              // until Name next changes.
              IsNameNotUnique = true;
              this.RaiseAndSetIfChanged(ref existingProjectName, value);
            }
        }

        public string NameConflictCaption
        {
            get => nameConflictCaption;
            set => this.RaiseAndSetIfChanged(ref nameConflictCaption, value);
        }

        public string NameConflictMessage
        {
            get => nameConflictMessage;
            set => this.RaiseAndSetIfChanged(ref nameConflictMessage, value);
        }

        public string ConflictResolveInstructions
        {
            get => conflictResolveInstructions;
            set => this.RaiseAndSetIfChanged(ref conflictResolveInstructions, value);
        }

        /// <summary>
        /// Null until a command runs. Rename and Replace set it to true, and Cancel sets it to
        /// false.
        /// </summary>
        public bool? DialogResult
        {
            get => dialogresult;
            set => this.RaiseAndSetIfChanged(ref dialogresult, value);
        }

        public bool IsCancelling => iscancelling.Value;

        public bool IsNameValid
        {
            get => isnewnamevalid;
            set => this.RaiseAndSetIfChanged(ref isnewnamevalid, value);
        }

        public bool IsNameNotUnique
        {
            get => isnamenotunique;
            set => this.RaiseAndSetIfChanged(ref isnamenotunique, value);
        }

        public bool IsRenaming => isrenaming.Value;

        public bool IsReplacing => isreplacing.Value;

        public string NameErrors
        {
            get => newnameerrors;
            set => this.RaiseAndSetIfChanged(ref newnameerrors, value);
        }

        /// <summary>
        /// Handles the validator's uniqueness event by writing the project service's answer for the
        /// candidate name into the event args.
        /// </summary>
        private void CheckNameIsUnique(object sender, ProjectValidationEventArgs args)
        {
            args.IsUnique = projectservice.IsProjectNameUnique(args.ProjectName);
        }
        protected override IValidator GetValidator()
        {
            var validator = new ProjectValidator();
            // Each call builds a fresh validator and attaches the handler, so its uniqueness rules
            // reach projectservice through CheckNameIsUnique.
            validator.CheckProjectNameUniquenessEvent += CheckNameIsUnique;
            return validator;
        }

        /// <summary>
        /// Matches the nameof(Name) passed in by the constructor's subscription.
        /// </summary>
        const string PROPERTY_NAME = "Name";

        public override void Validate(string propertyname)
        {
            Log.Trace($"Entered Validate()");
            try
            {
                // A throwaway Project carries the name to validate. Trimming this copy means
                // surrounding spaces are ignored by the rules, while Name itself keeps them.
                var project = new global::IxneNor.CBus.Models.Project(Name, string.Empty, DateTime.Now, string.Empty);
                if (!string.IsNullOrEmpty(project.Name))
                {
                    project.Name = project.Name.Trim();
                }

                var validator = Validator as ProjectValidator;

                // Only rules in the rule set named by propertyname run, so a call with "Name"
                // checks just the name rules.
                var results = validator.Validate(project, options => options.IncludeRuleSets(propertyname));
                if (propertyname == PROPERTY_NAME)
                {
                    // The name is valid when no error targets Name; errors on other properties are
                    // ignored.
                    IsNameValid = results.Errors.FirstOrDefault(x => x.PropertyName == PROPERTY_NAME) == null;
                    NameErrors = IsNameValid ? "" : ValidationErrorsToString(results.Errors.Where(x => x.PropertyName == PROPERTY_NAME));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null validator from the cast, is logged and swallowed,
                // leaving IsNameValid and NameErrors at their previous values.
                Log.Error(ex);
            }
            finally
            {
                Log.Trace($"Exited Validate()");
            }
        }

        public ReactiveCommand<Unit, Unit> Replace { get; private set; }
        public ReactiveCommand<Unit, Unit> Rename { get; private set; }

        private void ExecuteRename()
        {
            Log.Trace($"Entered { nameof(ExecuteRename)}");
            DialogResult = true;
            Log.Debug($"{nameof(DialogResult)} = {DialogResult}");
            Log.Trace($"Exited {nameof(ExecuteRename)}");
        }

        private void ExecuteReplace()
        {
            Log.Trace($"Entered { nameof(ExecuteRename)}");
            DialogResult = true;
            Log.Debug($"{nameof(DialogResult)} = {DialogResult}");
            Log.Trace($"Exited {nameof(ExecuteRename)}");
        }

        public ReactiveCommand<Unit, Unit> Cancel { get; set; }
        public void ExecuteCancel()
        {
            Log.Trace($"Entered {nameof(ExecuteCancel)}");
            DialogResult = false;
            // Clearing Name re-runs validation through the subscription and recomputes
            // IsNameNotUnique against ExistingProjectName.
            Name = string.Empty;
            Log.Debug($"{nameof(DialogResult)} = {DialogResult}");
            Log.Trace($"Exited {nameof(ExecuteCancel)}");
        }

        private string currentname;
        private string nameConflictCaption;
        private string nameConflictMessage;
        private string conflictResolveInstructions;
        private string name;
        private string existingProjectName;
        private bool? dialogresult;
        private readonly IDialogService dialogservice;
        private readonly ObservableAsPropertyHelper<bool> iscancelling;
        private bool isnewnamevalid;
        private readonly ObservableAsPropertyHelper<bool> isrenaming;
        private readonly ObservableAsPropertyHelper<bool> isreplacing;
        private string newnameerrors;
        private bool isnamenotunique = false;
        private readonly IProjectService projectservice;
    }
}
