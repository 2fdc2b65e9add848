/*
 * Hosts the general, C-Bus and DALI settings controls, gives each one its part of
 * SettingsViewModel, and binds the Apply, Cancel and Reset buttons to its commands. IViewFor is
 * implemented by hand on a dependency property. An expander handler keeps the general-settings and
 * C-Gate sections from being open together.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Expression = System.Linq.Expressions.Expression;
using NLog;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using Unit = System.Reactive.Unit;

namespace IxneNor.CBus.Commission.Views;

public partial class SettingsControl : BaseView, IViewFor<SettingsViewModel>
{
    /// <summary>
    /// A dependency property backs ViewModel so that WPF binding and change notification apply to
    /// it.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register("ViewModel", typeof(SettingsViewModel), typeof(SettingsControl));

    public SettingsControl()
    {
        Log.Trace("Entered constructor (SettingsControl)");
        InitializeComponent();
        DataContext = ViewModel;
        this.WhenActivated(disposable => ViewActivated(disposable));
        Log.Trace("Exited constructor(SettingsControl)");
    }

    private void LoggingOptionsExpander_Expanded(object sender, RoutedEventArgs e)
    {
        // This guards against the handler running before both named expanders are assigned.
        if (GeneralSettingsExpander == null || CGateOptionsExpander == null)
        {
            return;
        }

        // Opening either expander closes the other one. Any other sender, such as a third
        // expander, changes nothing.
        if (sender == GeneralSettingsExpander)
        {
            CGateOptionsExpander.IsExpanded = false;
        }
        else if (sender == CGateOptionsExpander)
        {
            GeneralSettingsExpander.IsExpanded = false;
        }
    }

    private new void ViewActivated(Action<IDisposable> disposable)
    {
        Log.Trace("Entered ViewActivated");

        if (disposable == null)
        {
            Log.Warn("Parameter disposable is null");
        }

        // The two-way binds make each child control's ViewModel follow the matching sub-view-model
        // of the parent.
        this.Bind
        (
            ViewModel,
            viewmodel => viewmodel.GeneralSettingsViewModel,
            view => view.GeneralSettingsControl.ViewModel
        );

        this.Bind
        (
            ViewModel,
            viewmodel => viewmodel.CBusSettingsViewModel,
            view => view.CBusSettingsControl.ViewModel
        );

        this.Bind
        (
            ViewModel,
            viewmodel => viewmodel.DaliSettingsViewModel,
            view => view.DaliSettingsControl.ViewModel
        );

        this.BindCommand
        (
            ViewModel,
            viewmodel => viewmodel.Apply,
            view => view.ApplyButton
        );

        this.BindCommand
        (
            ViewModel,
            viewmodel => viewmodel.Cancel,
            view => view.CancelButton
        );

        this.BindCommand
        (
            ViewModel,
            viewmodel => viewmodel.Reset,
            view => view.ResetButton
        );

        Log.Trace("Exited ViewActivated");
    }

    public SettingsViewModel ViewModel
    {
        get => (SettingsViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        // The 'as' cast turns any value that is not a SettingsViewModel into null, which clears
        // the property.
        set => ViewModel = value as SettingsViewModel;
    }

}
