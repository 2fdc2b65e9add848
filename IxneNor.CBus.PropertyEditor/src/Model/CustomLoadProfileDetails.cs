/*
 * Notifying model of a custom lamp load profile: descriptive lamp details plus conduction limits,
 * soft fade settings and startup settings. Several properties serialise under different JSON names
 * through JsonPropertyName, so the C# names and the stored names differ. Equality looks only at
 * the numeric dimming settings.
 */
using System.Text.Json.Serialization;

using ReactiveUI;

using IxneNor.CBus.Models;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class CustomLoadProfileDetails: ValidatableModel
    {
        private string lampBrand;
        private string lampModel;
        private int lampQuantity;
        private string customNotes;
        private string loadTypeName;
        private string dimmingMode;
        private int mainsFrequency;
        /// <summary>
        /// These fields back MinConduction and MaxConduction, and the kickstart and soft fields
        /// back the renamed startup and fade properties, so the field names follow the serialised
        /// names rather than the property names.
        /// </summary>
        private int minBrightness;
        private int maxBrigtness;
        private decimal softTurnOn;
        private decimal softTurnOff;
        private decimal kickstartDuration;
        private int kickstartBrightness;
        private decimal kickstartTurnOn;
        private decimal kickstartRecovery;

        public int LoadProfileIndex { get; set; }

        public string LoadBrand
        {
            get => lampBrand;
            set => this.RaiseAndSetIfChanged(ref lampBrand, value);
        }
        public string LoadModel
        {
            get => lampModel;
            set => this.RaiseAndSetIfChanged(ref lampModel, value);
        }
        public int LoadQuantity
        {
            get => lampQuantity;
            set => this.RaiseAndSetIfChanged(ref lampQuantity, value);
        }
        public string CustomNotes
        {
            get => customNotes;
            set => this.RaiseAndSetIfChanged(ref customNotes, value);
        }
        public string LoadTypeName
        {
            get => loadTypeName;
            set => this.RaiseAndSetIfChanged(ref loadTypeName, value);
        }
        public string DimmingModeName
        {
            get => dimmingMode;
            set => this.RaiseAndSetIfChanged(ref dimmingMode, value);
        }

        public int MainsFrequency
        {
            get => mainsFrequency;
            set => this.RaiseAndSetIfChanged(ref mainsFrequency, value);
        }
        /// <summary>
        /// Serialised as MinBrightness, so renaming the property keeps the JSON key. Changing the
        /// attribute would leave this value at its default when reading data written under the old
        /// key.
        /// </summary>
        [JsonPropertyName("MinBrightness")]
        public int MinConduction
        {
            get => minBrightness;
            set => this.RaiseAndSetIfChanged(ref minBrightness, value);
        }
        [JsonPropertyName("MaxBrightness")]
        public int MaxConduction
        {
            get => maxBrigtness;
            set => this.RaiseAndSetIfChanged(ref maxBrigtness, value);
        }
        //softdim times
        [JsonPropertyName("SoftTurnOn")]
        public decimal FadeWhenOnStepSize
        {
            get => softTurnOn;
            set => this.RaiseAndSetIfChanged(ref softTurnOn, value);
        }
        /// <summary>
        /// The fade and startup step values are decimal, so Equals compares them exactly by value;
        /// 0.5 and 0.50 compare equal.
        /// </summary>
        [JsonPropertyName("SoftTurnOff")]
        public decimal FadeToOffStepSize
        {
            get => softTurnOff;
            set => this.RaiseAndSetIfChanged(ref softTurnOff, value);
        }
        //startup time
        [JsonPropertyName("KickStartDuration")]
        public decimal StartupDuration
        {
            get => kickstartDuration;
            set => this.RaiseAndSetIfChanged(ref kickstartDuration, value);
        }
        /// <summary>
        /// The startup values map to the KickStart JSON names; StartupConduction is the only
        /// integer among them.
        /// </summary>
        [JsonPropertyName("KickStartBrightness")]
        public int StartupConduction
        {
            get => kickstartBrightness;
            set => this.RaiseAndSetIfChanged(ref kickstartBrightness, value);
        }
        [JsonPropertyName("KickStartTurnOn")]
        public decimal StartupFadeStepSize
        {
            get => kickstartTurnOn;
            set => this.RaiseAndSetIfChanged(ref kickstartTurnOn, value);
        }
        [JsonPropertyName("KickStartRecovery")]
        public decimal StartupFadeToTargetStepSize
        {
            get => kickstartRecovery;
            set => this.RaiseAndSetIfChanged(ref kickstartRecovery, value);
        }
        /// <summary>
        /// Compares only the eight conduction, fade and startup values. Brand, model, quantity,
        /// notes, load type, dimming mode, mains frequency and LoadProfileIndex are ignored, so two
        /// profiles for different lamps with the same settings are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (obj is CustomLoadProfileDetails loadProfileToCompare)
            {
                return
                    MinConduction == loadProfileToCompare.MinConduction &&
                    MaxConduction == loadProfileToCompare.MaxConduction &&
                    FadeWhenOnStepSize == loadProfileToCompare.FadeWhenOnStepSize &&
                    FadeToOffStepSize == loadProfileToCompare.FadeToOffStepSize &&
                    StartupDuration == loadProfileToCompare.StartupDuration &&
                    StartupConduction == loadProfileToCompare.StartupConduction &&
                    StartupFadeStepSize == loadProfileToCompare.StartupFadeStepSize &&
                    StartupFadeToTargetStepSize == loadProfileToCompare.StartupFadeToTargetStepSize;
            }
            return false;
        }
    }
}
