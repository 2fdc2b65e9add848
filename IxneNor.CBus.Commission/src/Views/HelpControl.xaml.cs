/*
 * Hosts the help content as a ReactiveUI view for HelpViewModel, keeping the view model in a
 * dependency property and exposing it through both the generic and the non-generic IViewFor
 * members. Activation is registered but only traces entry and exit and warns on a null callback.
 */
using System;
using System.Windows;
using IxneNor.CBus.Commission.ViewModels;
using ReactiveUI;

namespace IxneNor.CBus.Commission.Views
{
  /// <summary>
  /// Interaction logic for views/HelpControl.xaml
  /// </summary>
  public partial class HelpControl : BaseView, IViewFor<HelpViewModel>
  {
    /// <summary>
    /// Dependency property that stores the view model; it is registered without metadata, so its
    /// default value is null.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(HelpViewModel), typeof(HelpControl));
    public HelpControl()
    {
      Log.Trace("Entered constructor");
      InitializeComponent();

      // DataContext takes whatever ViewModel holds at this point in construction, and nothing in
      // this class copies a later ViewModel assignment into it.
      DataContext = ViewModel;

      // WhenActivated runs ViewActivated each time the view activates; the disposable callback is
      // only checked and nothing is registered with it.
      this.WhenActivated(disposable => ViewActivated(disposable));
      Log.Trace("Exited constructor");
    }

    private void ViewActivated(Action<IDisposable> disposable)
    {
      Log.Trace("Entered ViewActivated");

      if (disposable == null)
        Log.Warn("Parameter disposable is null");
      Log.Trace("Exited ViewActivated");
    }

    #region IViewFor implementation
    public HelpViewModel ViewModel
    {
      get => (HelpViewModel)GetValue(ViewModelProperty);
      set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
      get => ViewModel;
      // The non-generic setter casts with as, so assigning an object of any other type stores null
      // rather than throwing.
      set => ViewModel = value as HelpViewModel;
    }
    #endregion
  }
}
