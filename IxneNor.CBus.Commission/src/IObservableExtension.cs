/*
 * Combines boolean observables from ReactiveUI view models. Or and And merge two streams with
 * CombineLatest. The two settings helpers fold one WhenAnyValue stream per selected boolean into a
 * single Or chain and then negate it, so their result is true only while every watched value is
 * false.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using NLog;
using System.Linq.Expressions;
using IxneNor.CBus.Commission.ViewModels;
using System.Reflection;

namespace IxneNor.CBus.Commission;

public static class IObservableExtension
{
    /// <summary>
    /// CombineLatest emits nothing until both sources have produced a value, then re-evaluates on
    /// every later value from either one.
    /// </summary>
    public static IObservable<bool> Or(this IObservable<bool> observable1, IObservable<bool> observable2)
    {
        return observable1.CombineLatest(observable2, (x, y) => x | y);
    }

    public static IObservable<bool> And(this IObservable<bool> observable1, IObservable<bool> observable2)
    {
        return observable1.CombineLatest(observable2, (x, y) => x & y);
    }

    /// <summary>
    /// Example with two expressions whose current values are false and true: the Or gives true, so
    /// the result emits false; once both are false it emits true.
    /// </summary>
    public static IObservable<bool> CreateSettingsModifiedObservableFrom<TSource>(this TSource viewModel, params Expression<Func<TSource, bool>>[] funcs)
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }
        if (funcs == null)
        {
            throw new ArgumentNullException(nameof(funcs));
        }
        if (funcs.Length == 0)
        {
            throw new ArgumentException("Array parameter does not contain any elements", nameof(funcs));
        }

        IObservable<bool> settingsModifiedObservable = null;
        foreach (Expression<Func<TSource, bool>> func in funcs)
        {
            if (settingsModifiedObservable == null)
            {
                settingsModifiedObservable = viewModel.WhenAnyValue(func);
            }
            else
            {
                settingsModifiedObservable = settingsModifiedObservable.Or(viewModel.WhenAnyValue(func));
            }
        }
        return settingsModifiedObservable.Select(x => !x);
    }

    public static IObservable<bool>? CreateSettingsModifiedObservable<TSource>(this TSource viewModel)
    {
        if (viewModel == null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }

        IObservable<bool>? settingsModifiedObservable = null;

        try
        {
            // Each matching property becomes x => x.Property.IsModified. Properties come from the
            // runtime type while the expression is built against TSource, so a property found only
            // on a derived type makes PropertyOrField throw, which is logged and gives null.
            var result = viewModel.GetType().GetProperties().Where(x => typeof(ISetting).IsAssignableFrom(x.PropertyType));
            foreach (var i in result)
            {
                var x = Expression.Parameter(typeof(TSource), "x");
                var member = Expression.PropertyOrField(x, i.Name);
                member = Expression.PropertyOrField(member, nameof(ISetting.IsModified));
                var expr = Expression.Lambda<Func<TSource, bool>>(member, x);

                if (settingsModifiedObservable == null)
                {
                    settingsModifiedObservable = viewModel.WhenAnyValue(expr);
                }
                else
                {
                    settingsModifiedObservable = settingsModifiedObservable.Or(viewModel.WhenAnyValue(expr));
                }
            }

            // With no ISetting properties the accumulator is still null and Select throws, so that
            // case also ends in the catch and returns null.
            return settingsModifiedObservable.Select(x => !x);
        }
        catch (Exception ex)
        {
            LogManager.GetCurrentClassLogger().Error($"{ex.GetType().Name} - {ex.Message}");
        }

        return null;
    }
}
