/*
 * Wraps one setting value and keeps its original and current versions side by side. IsModified is
 * worked out again each time Current changes. For example, new Setting<bool>(false) followed by
 * Current = true gives IsModified true, and setting Current back to false gives false. Changing
 * Original alone does not update IsModified, because only Current is watched. The logger is
 * created on first use and named after the runtime type.
 */
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels;

public class Setting<T>: ReactiveObject, ISetting
{
    #region Private members    

    private T original;
    private T current;
    private NLog.Logger logger;
    private ObservableAsPropertyHelper<bool> isModifiedObservable;

    #endregion

    #region Constructors  
    public Setting(T originalValue)
    {
        Log.Trace("Entered constructor (Setting)");
        original = originalValue;
        current = originalValue;
        // WhenAnyValue emits the starting Current value at once, so IsModified begins as false.
        isModifiedObservable = this.WhenAnyValue(x => x.Current)
            .Select(x => isModified())
            .ToProperty(this, x => x.IsModified);
        Log.Trace("Exited constructor (Setting)");
    }

    #endregion

    #region Properties
    public T Original
    {
        get => original;
        set => this.RaiseAndSetIfChanged(ref original, value);
    }

    public T Current
    {
        get => current;
        set => this.RaiseAndSetIfChanged(ref current, value);
    }

    public bool IsModified
    {
        get => isModifiedObservable.Value;
    }

    public NLog.Logger Log
    {
        get
        {
            if (logger == null)
            {
                logger = NLog.LogManager.GetLogger(GetType().Name);
            }

            return logger;
        }
    }
    #endregion
    #region Methods 
    private bool isModified()
    {
        // Two nulls count as unchanged, and a single null counts as changed. This check comes
        // first so that Equals is never called on a null Original.
        if (Current == null && Original == null)
        {
            return false;
        }
        if (Current == null || Original == null)
        {
            return true;
        }
        // Uses T's own Equals, so reference types without value equality are compared by identity.
        return !Original.Equals(Current);
    }
    #endregion

}
