using System.Collections.ObjectModel;
using OxyPlot;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.PropertyEditor.Model;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Converts between the stored custom lamp profile / dimming curve details and the view models
    /// of the edit window (CustomLampProfileAndDimmingCurveWindow).
    /// </summary>
    public class LampProfileAndDimCurveEditViewModelHelper
    {
        /// <summary>
        /// Edit view model of a lamp profile. With no details only the selection is set.
        /// </summary>
        public CustomLoadProfileViewModel GetCustomLampProfileViewModel(CustomLoadProfileDetails details, int channelDimmingMode, int profileSelection, bool isNetworkDevice)
        {
            var vm = new CustomLoadProfileViewModel(channelDimmingMode) { LampProfileSelection = profileSelection };
            if (details != null)
            {
                vm.LoadBrand = details.LoadBrand;
                vm.LoadModel = details.LoadModel;
                vm.LoadQuantity = details.LoadQuantity;
                vm.CustomNotes = details.CustomNotes;
                if (vm.LoadTypes != null && details.LoadTypeName != null)
                {
                    vm.SelectedLoadType = vm.LoadTypes.FirstOrDefault(x => x.Name.Equals(details.LoadTypeName));
                }

                vm.SelectedDimmingMode = details.DimmingModeName;
                // Set before the kick start values, which depend on the mains frequency.
                vm.FiftyHzFrequency = details.MainsFrequency == 50;
                vm.MinBrightness = details.MinConduction;
                vm.MaxBrightness = details.MaxConduction;
                vm.SoftTurnOn = details.FadeWhenOnStepSize;
                vm.SoftTurnOff = details.FadeToOffStepSize;
                vm.KickStartDurationEnabled = details.StartupDuration != 0;
                vm.KickstartDuration = details.StartupDuration;
                vm.KickstartBrightness = details.StartupConduction;
                vm.KickstartTurnOn = details.StartupFadeStepSize;
                vm.KickstartRecovery = details.StartupFadeToTargetStepSize;
            }

            vm.UpdateInitalValues();
            return vm;
        }

        /// <summary>
        /// Edit view model of a dimming curve over the given lamp profile. With no details the curve
        /// keeps its default points.
        /// </summary>
        public CustomDimmingCurveViewModel GetCustomDimmingCurveViewModel(CustomDimmingCurveDetails details, CustomLoadProfileViewModel loadProfileViewModel, int curveSelection)
        {
            var vm = new CustomDimmingCurveViewModel(loadProfileViewModel) { CurveIndex = curveSelection };
            if (details?.CurvePoints != null && details.CurvePoints.Any())
            {
                vm.DimmingCurveChartPoints = new ObservableCollection<DataPoint>(details.CurvePoints.Select(p => new DataPoint(p.X, p.Y)));
            }

            return vm;
        }

        public CustomLoadProfileDetails GetCustomLampProfileDetails(CustomLoadProfileViewModel vm) => new()
        {
            LoadProfileIndex = vm.LampProfileSelection,
            LoadBrand = vm.LoadBrand,
            LoadModel = vm.LoadModel,
            LoadQuantity = vm.LoadQuantity,
            CustomNotes = vm.CustomNotes,
            LoadTypeName = vm.SelectedLoadType?.Name,
            DimmingModeName = vm.SelectedDimmingMode,
            MainsFrequency = vm.MainsFrequency,
            MinConduction = vm.MinBrightness,
            MaxConduction = vm.MaxBrightness,
            FadeWhenOnStepSize = vm.SoftTurnOn,
            FadeToOffStepSize = vm.SoftTurnOff,
            StartupDuration = vm.KickstartDuration,
            StartupConduction = vm.KickstartBrightness,
            StartupFadeStepSize = vm.KickstartTurnOn,
            StartupFadeToTargetStepSize = vm.KickstartRecovery
        };

        public CustomDimmingCurveDetails GetCustomDimmingCurveDetails(CustomDimmingCurveViewModel vm)
        {
            var details = new CustomDimmingCurveDetails { CurveIndex = vm.CurveIndex };
            foreach (var point in vm.DimmingCurveChartPoints)
            {
                details.AddCurvePoints(Convert.ToInt32(point.X), Convert.ToInt32(point.Y));
            }

            return details;
        }

        /// <summary>
        /// The inbuilt lamp profile's values (the ones a new custom profile slot starts with).
        /// </summary>
        public CustomLoadProfileDetails GetDefaultLampProfileDetails() => new()
        {
            LoadProfileIndex = 0,
            MinConduction = 1800,
            MaxConduction = 8000,
            StartupFadeStepSize = 100m,
            FadeToOffStepSize = 124m,
            StartupFadeToTargetStepSize = 200m,
            FadeWhenOnStepSize = 124m,
            StartupConduction = 3000,
            StartupDuration = 0m
        };
    }
}
