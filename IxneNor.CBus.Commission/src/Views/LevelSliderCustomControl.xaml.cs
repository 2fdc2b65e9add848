/*
 * Code-behind for a level slider and numeric text box whose range and tick snapping come from the
 * options object behind the DataContext's property model. On activation it reads the property's
 * name and asks the options for the minimum, maximum and snap observables for that name. When
 * those calls return null, it falls back to 0, 255 and true, and binds the values to both
 * controls. If the options or the name are missing, it only logs an error and leaves the controls
 * at their defaults.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Controls;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.Commission.Views
{
    public partial class LevelSliderCustomControl : BaseReactiveView<UserControl>
    {
        /// <summary>
        /// Null when the DataContext is not a PropertyEditorDynamicPropertyModel or its Target does
        /// not implement ILevelSliderOptions.
        /// </summary>
        public ILevelSliderOptions LevelSliderOptions => (DataContext as PropertyEditorDynamicPropertyModel)?.Target as ILevelSliderOptions;

        public LevelSliderCustomControl()
        {
            this.InitializeComponent();
            this.WhenActivated(ViewActivated);
        }

        private void ViewActivated(Action<IDisposable> d)
        {
            ILevelSliderOptions levelSliderOptions = LevelSliderOptions;
            if (levelSliderOptions is null)
            {
                Log.Error($"DeviceModel of the DataContext of {nameof(LevelSliderCustomControl)} cannot be null");
            }
            else
            {
                string propName;
                // Reads the model as a CachedPropertyModelBase to get its Name; a null or empty
                // name falls to the else branch.
                if ((DataContext as PropertyEditorDynamicPropertyModel) is global::ActiproSoftware.Windows.Controls.Grids.PropertyData.CachedPropertyModelBase propModel && !string.IsNullOrEmpty(propName = propModel.Name))
                {
                    // The fallbacks apply only when the option method returns null, not when the
                    // returned observable never emits.
                    IObservable<int> min = levelSliderOptions.Minimum(propName) ?? Observable.Return<int>(0);
                    IObservable<int> max = levelSliderOptions.Maximum(propName) ?? Observable.Return<int>(255);
                    IObservable<bool> snapToCbusLevels = levelSliderOptions.SnapToCbusLevels() ?? Observable.Return<bool>(true);
                    // Each subscription passed to d is disposed when the view deactivates.
                    d(snapToCbusLevels.Subscribe(ApplySnapToCbusLevels));
                    d(min.BindTo(LevelSlider, v => v.Minimum));
                    d(max.BindTo(LevelSlider, v => v.Maximum));
                    d(min.BindTo(NumericTextBox, v => v.Minimum));
                    d(max.BindTo(NumericTextBox, v => v.Maximum));
                }
                else
                {
                    Log.Error($"DataContext of {nameof(LevelSliderCustomControl)} must be PropertyModel with Name defined");
                }
            }
        }

        /// <summary>
        /// When snapping is on, ticks are placed at PercentageToLevel of 0 through 99, because
        /// Range(0, 100) stops at 99, and the slider snaps to them. When snapping is off, the ticks
        /// are cleared so the slider moves freely.
        /// </summary>
        private void ApplySnapToCbusLevels(bool shouldSnap)
        {
            if (shouldSnap)
            {
                LevelSlider.IsSnapToTickEnabled = true;
                LevelSlider.Ticks = new DoubleCollection(Enumerable.Range(0, 100).Select(x => Convert.ToDouble(DataHelper.PercentageToLevel(x))));
            }
            else
            {
                LevelSlider.IsSnapToTickEnabled = false;
                LevelSlider.Ticks = null;
            }
        }
    }
}
