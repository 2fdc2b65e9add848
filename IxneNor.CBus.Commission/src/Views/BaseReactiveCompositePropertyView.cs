using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ReactiveUI;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Base Class for Reactive Views used for the PropertyGrid
/// Handles IPropertyModelProvider binding to context of view
/// </summary>
/// <typeparam name="TViewModel">Type of context the view -> ViewModel</typeparam>
/// <typeparam name="TTargetType">Type the <seealso cref="IPropertyModelProvider{TViewModel,TTargetType}"/> which provides the ViewModel is providing the value for</typeparam>
public class BaseReactiveCompositePropertyView<TViewModel, TTargetType> : BaseReactiveView<TViewModel> where TViewModel : ReactiveObject where TTargetType : class
{
    public BaseReactiveCompositePropertyView()
    {
        Log.Trace($"Entered constructor");
        // Set here so BindProviderToViewModel always has a provider to fall back on. It reads
        // DataContext only when asked, so DataContext may be bound after construction.
        FallbackProvider = new DefaultPropertyModelProvider(this);
        Log.Trace($"Exited constructor");
    }

    /// <summary>
    /// PropertyModelBase of DataContext, DataContext needs to be passed down from GenericTypeEditor
    /// </summary>
    public CachedPropertyModelBase PropertyModelBase => DataContext as CachedPropertyModelBase;
    /// <summary>
    /// PropertyModelBase cast to PropertyDescriptorPropertyModel, that is a PropertyModelBase of a single Property of a target
    /// </summary>
    public PropertyDescriptorPropertyModel PropertyModelSingle => DataContext as PropertyDescriptorPropertyModel;
    /// <summary>
    /// PropertyModelBase cast to MergedPropertyModel, that is a PropertyModelBase of multiple Properties of a single target (merged)
    /// </summary>
    public MergedPropertyModel PropertyModelMerged => DataContext as MergedPropertyModel;

    /// <summary>
    /// Fallback Provider used to extract Data from DataContext (PropertyModelBase)
    /// </summary>
    protected IPropertyModelProvider<TViewModel, TTargetType> FallbackProvider { get; set; }
    /// <summary>
    /// Provider used to read and write data from / to target
    /// </summary>
    public IPropertyModelProvider<TViewModel, TTargetType> PropertyModelProvider
    {
        get => (IPropertyModelProvider<TViewModel, TTargetType>)GetValue(PropertyModelProviderProperty);
        set => SetValue(PropertyModelProviderProperty, value);
    }
    public static readonly DependencyProperty PropertyModelProviderProperty = DependencyProperty.Register(
      "PropertyModelProvider", typeof(IPropertyModelProvider<TViewModel, TTargetType>), typeof(BaseReactiveCompositePropertyView<TViewModel, TTargetType>),
      new FrameworkPropertyMetadata(null, OnPropertyModelProviderChanged));

    public static void OnPropertyModelProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a new provider instance triggers a rebind. Setting the same instance again leaves
        // ViewModel as it is.
        if (d is BaseReactiveCompositePropertyView<TViewModel, TTargetType> view && e.OldValue != e.NewValue)
        {
            view.BindProviderToViewModel();
        }
    }

    /// <summary>
    /// Binds PropertyModelProvider to ViewModel so that data is shown on the view.
    /// If PropertyModelProvider is null, uses FallbackProvider 
    /// </summary>
    protected void BindProviderToViewModel()
    {
        // FallbackProvider has a protected setter and may be null. In that case ViewModel is set
        // to null.
        var activeProvider = PropertyModelProvider ?? FallbackProvider;
        ViewModel = activeProvider?.PropertyModelValue!;
    }

    /// <summary>
    /// Rebinds on activation so that a DataContext or provider assigned after construction reaches
    /// the ViewModel.
    /// </summary>
    protected virtual void ViewActivated(CompositeDisposable d)
    {
        Log.Trace($"Entered {nameof(ViewActivated)}");
        BindProviderToViewModel();
        Log.Trace($"Exited {nameof(ViewActivated)}");
    }

    /// <summary>
    /// Default implementation for <see cref="IPropertyModelProvider{ViewModel,TargetType}"/> used as Fallback if <see cref="BaseReactiveCompositePropertyView{TViewModel,TTargetType}.PropertyModelProvider"/> is empty.
    /// Initializes View's ViewModel based on view's PropertyModelBase. This means the View's Datacontext needs to be bound if this provider is used!
    /// Is automatically bound in initialization of view
    /// </summary>
    public class DefaultPropertyModelProvider : IPropertyModelProvider<TViewModel, TTargetType>
    {
        public DefaultPropertyModelProvider(BaseReactiveCompositePropertyView<TViewModel, TTargetType> view)
        {
            View = view;
        }
        public BaseReactiveCompositePropertyView<TViewModel, TTargetType> View { get; init; }

        /// <summary>
        /// Gives null when DataContext is not a CachedPropertyModelBase. Throws
        /// InvalidCastException when the target is not a TTargetType.
        /// </summary>
        public TTargetType PropertyModelTarget => (TTargetType)View?.PropertyModelBase?.Target!;

        /// <summary>
        /// Only the first entry of Values is used. An empty Values throws
        /// InvalidOperationException, and a value that is not a TViewModel fails the cast.
        /// </summary>
        public TViewModel PropertyModelValue => (TViewModel)View?.PropertyModelBase?.Values.First()!;
    }
}
