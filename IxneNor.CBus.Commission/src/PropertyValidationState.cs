using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;

namespace IxneNor.CBus.Commission
{
    /// <summary>
    /// The validation state of one property of a view model or row: its errors and warnings, and
    /// whether it is valid. A validator's Validate(propertyname) fills it; views bind to it.
    /// </summary>
    public class PropertyValidationState : ReactiveObject
    {
        /// <summary>
        /// The empty message list, used where a validation result carries no failures.
        /// </summary>
        public static readonly IEnumerable<string> Empty = Enumerable.Empty<string>();

        private readonly ObservableAsPropertyHelper<string> errorstring;
        private IEnumerable<string> errors = Empty;
        private IEnumerable<string> warnings = Empty;
        private bool isvalid = true;

        public PropertyValidationState(string propertyname, IScheduler dispatcher)
        {
            this.PropertyName = propertyname;
            // The errors joined one per line, for tool tips and combined error texts.
            this.errorstring = this.WhenAnyValue(x => x.Errors)
                .Select(x => string.Join("\r\n", x ?? Empty))
                .ToProperty(this, nameof(this.ErrorString), string.Empty, scheduler: dispatcher ?? CurrentThreadScheduler.Instance);
        }

        public string PropertyName { get; }

        public IEnumerable<string> Errors
        {
            get => this.errors;
            set => this.RaiseAndSetIfChanged(ref this.errors, value);
        }

        public IEnumerable<string> Warnings
        {
            get => this.warnings;
            set => this.RaiseAndSetIfChanged(ref this.warnings, value);
        }

        public bool IsValid
        {
            get => this.isvalid;
            set => this.RaiseAndSetIfChanged(ref this.isvalid, value);
        }

        public string ErrorString => this.errorstring.Value;
    }
}
