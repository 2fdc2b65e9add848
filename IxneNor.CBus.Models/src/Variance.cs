using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// Variance is a class to keep track on the edited value.
    /// 
    /// Only used inside the CBUS model. 
    /// Data is stored in original and sent to CBus thru CGate.
    /// While the current values is bound to the UI.  
    /// </summary>
    public class Variance<T> : BaseModel, IVariance
    {
        /// <summary>
        /// Original holds the saved value and Current the edited one; both start out equal.
        /// </summary>
        private T original;
        private T current;
        private readonly ObservableAsPropertyHelper<bool> isModifiedObservable;

        /// <summary>
        /// Create a new Variance object
        /// </summary>
        /// <param name="originalValue">The original value</param>
        public Variance(T originalValue)
        {
            Log.Trace("Entered constructor (Variance)");
            original = originalValue;
            current = originalValue;
            
            // IsModified is recomputed whenever Current or Original raises a change, so both
            // setters must keep going through RaiseAndSetIfChanged for it to stay in step.
            isModifiedObservable = this.WhenAnyValue<Variance<T>,bool, T, T>(
                x => x.Current, x => x.Original, (_, _) => isModified())
                .ToProperty(this, x => x.IsModified);

            Log.Trace("Exited constructor (Variance)");
        }

        /// <summary>
        /// Gets or sets the original model value.
        /// </summary>
        public T Original
        {
            get => original;
            set => this.RaiseAndSetIfChanged(ref original, value);
        }

        /// <summary>
        /// Gets or sets the current model value.
        ///
        /// This is typical the value shown to the user.
        /// </summary>
        public T Current
        {
            get => current;
            set => this.RaiseAndSetIfChanged(ref current, value);
        }

        /// <summary>
        /// Gets a value indicating whether this variable has been modified.
        /// </summary>
        public bool IsModified
        {
            // Returns the last value pushed by the observable rather than comparing again.
            get => isModifiedObservable.Value;
        }

        /// <summary>
        /// Resets a modified value to its original.
        /// </summary>
        internal void Reset()
        {
            // After Reset or Persist, Current and Original are equal, so IsModified turns false.
            Current = Original;
        }

        /// <summary>
        /// Persists a modifed value.
        /// </summary>
        internal void Persist()
        {
            Original = Current;
        }

        /// <summary>
        /// Check wether the original and current value of the property differ from one another.
        /// </summary>
        /// <returns>true if original and current vaklue are different</returns>
        private bool isModified()
        {
            // Two nulls count as unchanged and a single null counts as changed. Otherwise T's
            // Equals decides, so a reference type without value equality compares by identity.
            if(Current == null && Original == null)
                return false;
            if(Current == null || Original == null)
                return true;
            return !Original.Equals(Current);
        }
    }
}
