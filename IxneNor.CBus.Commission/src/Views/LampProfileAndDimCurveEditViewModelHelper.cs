using System.Collections.ObjectModel;
using OxyPlot;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Model;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Converts between the stored custom lamp profile / dimming curve details and the view models
    /// of the edit window (CustomLampProfileAndDimmingCurveWindow). The details hold what the unit
    /// stores (step sizes and half cycles, as BaseDIMDDX writes them); the view model holds seconds.
    /// </summary>
    public class LampProfileAndDimCurveEditViewModelHelper
    {
        private readonly LoadProfileDataCalculator calculator = new();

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
                // Set before the kick start values, which depend on the mains frequency. A slot
                // stored without one has the stored default (50 Hz).
                vm.FiftyHzFrequency = details.MainsFrequency != CBusConstants.MainsFrequencyOneRelevantHertz;
                vm.MinBrightness = details.MinConduction;
                vm.MaxBrightness = details.MaxConduction;
                vm.SoftTurnOn = calculator.CalculateSoftTurnFromRespectivePpAttribute(details.MinConduction, details.MaxConduction, details.FadeWhenOnStepSize, vm.MainsFrequency);
                vm.SoftTurnOff = calculator.CalculateSoftTurnFromRespectivePpAttribute(details.MinConduction, details.MaxConduction, details.FadeToOffStepSize, vm.MainsFrequency);
                vm.KickStartDurationEnabled = details.StartupDuration != 0;
                vm.KickstartDuration = details.StartupDuration == 0 ? 0 : calculator.CalculateKickStartDuration(details.StartupDuration, vm.MainsFrequency);
                vm.KickstartBrightness = details.StartupConduction;
                // Turn on and recovery both span minimum to kick start brightness: the window
                // snaps both with GetRecalculatedUiValueForKickStart.
                vm.KickstartTurnOn = calculator.CalculateKickStartFromRespectivePpAttribute(details.MinConduction, details.StartupConduction, details.StartupFadeStepSize, vm.MainsFrequency);
                vm.KickstartRecovery = calculator.CalculateKickStartFromRespectivePpAttribute(details.MinConduction, details.StartupConduction, details.StartupFadeToTargetStepSize, vm.MainsFrequency);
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
            FadeWhenOnStepSize = Convert.ToInt32(calculator.CalculateFadeStepSizePpAttribute(vm.MinBrightness, vm.MaxBrightness, vm.SoftTurnOn, vm.MainsFrequency)),
            FadeToOffStepSize = Convert.ToInt32(calculator.CalculateFadeStepSizePpAttribute(vm.MinBrightness, vm.MaxBrightness, vm.SoftTurnOff, vm.MainsFrequency)),
            StartupDuration = Convert.ToInt32(calculator.CalculateStartUpDuration(vm.KickstartDuration, vm.MainsFrequency)),
            StartupConduction = vm.KickstartBrightness,
            StartupFadeStepSize = Convert.ToInt32(calculator.CalculateStartUpFadeStepSizePpAttribute(vm.MinBrightness, vm.KickstartBrightness, vm.KickstartTurnOn, vm.MainsFrequency)),
            StartupFadeToTargetStepSize = Convert.ToInt32(calculator.CalculateStartUpFadeStepSizePpAttribute(vm.MinBrightness, vm.KickstartBrightness, vm.KickstartRecovery, vm.MainsFrequency))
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
            LoadProfileIndex = CBusConstants.InbuiltSelection,
            MinConduction = CBusConstants.MinConductionDefaultValueTE,
            MaxConduction = CBusConstants.MaxConductionDefaultValueTE,
            StartupFadeStepSize = CBusConstants.StartupFadeStepSizeDefaultValue,
            FadeToOffStepSize = CBusConstants.FadeToOffStepSizeDefaultValue,
            StartupFadeToTargetStepSize = CBusConstants.StartupFadeToTargetStepSizeDefaultValue,
            FadeWhenOnStepSize = CBusConstants.FadeWhenOnStepSizeDefaultValue,
            StartupConduction = CBusConstants.StartupConductionDefaultValue,
            StartupDuration = CBusConstants.StartupDurationDefaultValue
        };
    }
}
