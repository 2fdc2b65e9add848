/*
 * Pairs a lamp profile view model and a dimming curve view model that share one data source, and
 * rescales the selected custom dimming curve whenever the lamp profile selection changes. Both
 * child view models are bound to the parent's modified state, and a CBusDevice parent's
 * IsNetworkDevice is mirrored here. UpdateSelectedDimmingCurve reads the chosen profile's
 * conduction window, maps the current curve's points into it and writes the result back through
 * the curve view model.
 */
using ReactiveUI;
using System.Drawing;
using System.Reactive.Linq;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class ObservableLampProfileAndDimmingCurve : BaseLampProvieAndDimmingCurveVM
    {
        private BaseLampProfileVM lampProfileVm;
        private BaseDimmingCurveVM dimmingCurveVm;
        private bool isnetworkDevice;
        private int dimmingMode;

        public ObservableLampProfileAndDimmingCurve(
            IPropertyEditorObject parentPEObject,
            ObservableLampProfileAndDimmingCurvesDataSource dataSource,
            ISchedulerService svc = null)
        {
            lampProfileVm = new ObservableLampProfiles(dataSource);
            lampProfileVm.BindIsModifiedTo(parentPEObject);

            dimmingCurveVm = new ObservableDimmingCurves(dataSource);
            dimmingCurveVm.BindIsModifiedTo(parentPEObject);

            // Only a CBusDevice parent feeds IsNetworkDevice, so for any other parent it keeps its
            // default of false.
            if (parentPEObject is CBusDevice parentDevice)
                parentDevice.WhenAnyValue(x => x.IsNetworkDevice).Subscribe(x => IsNetworkDevice = x);

            // WhenAnyValue emits the current value when subscribed, so the curve update also runs
            // once here. The subscription is on the instance held now, and a view model assigned
            // later through the setter is not observed.
            LampProfileViewModel.WhenAnyValue(x => x.ProfileSelection).Subscribe(UpdateSelectedDimmingCurve);
        }

        public override BaseLampProfileVM LampProfileViewModel
        {
            get => lampProfileVm;
            set => this.RaiseAndSetIfChanged(ref lampProfileVm, value);
        }
        public override BaseDimmingCurveVM DimmingCurveViewModel
        {
            get => dimmingCurveVm;
            set => this.RaiseAndSetIfChanged(ref dimmingCurveVm, value);
        }

        public override bool IsNetworkDevice
        {
            get => isnetworkDevice;
            set => this.RaiseAndSetIfChanged(ref isnetworkDevice, value);
        }

        public override int ChannelDimmingMode
        {
            get => dimmingMode;
            set => this.RaiseAndSetIfChanged(ref dimmingMode, value);
        }

        private void UpdateSelectedDimmingCurve(int lampProfileSelection)
        {
            // Selection 0 is the inbuilt linear curve in the data source's list, and custom curve
            // details are created only for indexes 4 to 7.
            if (DimmingCurveViewModel.CurveSelection == 0) return;

            // This fallback window applies when the selected profile has no custom details, as for
            // the inbuilt profiles. The values match the defaults the data source gives each
            // custom profile.
            double minConductionPercentage = 1800;
            double maxConductionPercentage = 8000;

            var profileAtIndex = LampProfileViewModel.CustomProfileDetails.FirstOrDefault(profile =>
                profile.LoadProfileIndex.Equals(lampProfileSelection));

            if (profileAtIndex != null)
            {
                minConductionPercentage = profileAtIndex.MinConduction;
                maxConductionPercentage = profileAtIndex.MaxConduction;
            }

            var currentDimmingCurve = DimmingCurveViewModel.CustomCurveDetails.First(curve =>
                curve.CurveIndex.Equals(DimmingCurveViewModel.CurveSelection));

            var oldCurvePoints = currentDimmingCurve.CurvePoints;
            var minConduction = currentDimmingCurve.MinConduction;
            var maxConduction = currentDimmingCurve.MaxConduction;
            var updatedCurveDetails = new CustomDimmingCurveDetails
            {
                CurveIndex = DimmingCurveViewModel.CurveSelection,
                MinConduction = (int)minConductionPercentage,
                MaxConduction = (int)maxConductionPercentage
            };

            // Equal old limits would make the rescale below divide by zero, so such curves are
            // filtered rather than rescaled.
            if (minConduction == maxConduction)
            {
                // Builds the same eight points the data source gives a fresh custom curve, so the
                // current curve can be compared with that shape through
                // CustomDimmingCurveDetails.Equals.
                var linearCurve = new CustomDimmingCurveDetails();
                linearCurve.AddCurvePoints(0xffff, 0x251c);

                for (int i = 1; i < 8; i++)
                {
                    linearCurve.AddCurvePoints(0xffff, 0xffff);
                }

                if (currentDimmingCurve.Equals(linearCurve))
                {
                    for (int i = 0; i < oldCurvePoints.Count; i++)
                    {
                        Point point = oldCurvePoints.ElementAt(i);
                        updatedCurveDetails.CurvePoints.Add(point); // Add all points (no excluded)
                    }
                }
                else
                {
                    // Points inside the new window are kept and points below it are raised to its
                    // minimum. Points above it are left out, so the result can hold fewer points
                    // than the old curve.
                    for (int i = 0; i < oldCurvePoints.Count; i++)
                    {
                        Point point = oldCurvePoints.ElementAt(i);
                        if (point.Y <= maxConductionPercentage && point.Y >= minConductionPercentage)
                        {
                            // Points in the dimmer's window
                            updatedCurveDetails.CurvePoints.Add(point);
                            continue;
                        }

                        if (point.Y < minConductionPercentage)
                        {
                            // Point below the dimmer window passed from device
                            updatedCurveDetails.CurvePoints.Add(new Point(point.X, (int)minConductionPercentage));
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < oldCurvePoints.Count; i++)
                {
                    var point = oldCurvePoints.ElementAt(i);
                    if (point.Equals(new Point(0xffff, 0xffff))) //excluded point value
                    {
                        updatedCurveDetails.CurvePoints.Add(point);
                        continue;
                    }

                    // Maps Y to its percentage position in the old window and then to the same
                    // position in the new one, keeping X. For example, with an old window of 1800
                    // to 8000, Y 4900 sits at 50, and a new window of 2000 to 6000 turns that into
                    // 4000.
                    var pointRelativePosition = (point.Y - minConduction) * 100 / (maxConduction - minConduction);
                    double updatedPointValue = ((maxConductionPercentage - minConductionPercentage) * pointRelativePosition / 100) + minConductionPercentage;
                    updatedCurveDetails.CurvePoints.Add(new Point(point.X, (int)updatedPointValue));
                }
            }

            // The new details carry the profile's limits, so the next rescale starts from this
            // window.
            DimmingCurveViewModel.UpdateDataSource(DimmingCurveViewModel.CurveSelection, updatedCurveDetails);
        }
    }
}
