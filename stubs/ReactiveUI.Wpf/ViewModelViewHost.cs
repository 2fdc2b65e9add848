// Stand-in for ReactiveUI.Wpf: shows the view that the view locator finds for the hosted view model.
using System.Windows;
using System.Windows.Controls;

namespace ReactiveUI
{
    /// <summary>Content control whose content is the registered view for <see cref="ViewModel"/>.</summary>
    public class ViewModelViewHost : ContentControl, IViewFor
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(object), typeof(ViewModelViewHost),
            new PropertyMetadata(null, (d, _) => ((ViewModelViewHost)d).ShowView()));

        public object? ViewModel
        {
            get => GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        private void ShowView()
        {
            // Nothing is shown for no view model, or for one that has no registered view.
            var viewModel = ViewModel;
            var view = viewModel == null ? null : ViewLocator.Current.ResolveView(viewModel);
            if (view != null)
            {
                view.ViewModel = viewModel;
            }

            Content = view;
        }
    }
}
