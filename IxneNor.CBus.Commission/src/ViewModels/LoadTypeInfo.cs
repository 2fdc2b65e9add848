namespace IxneNor.CBus.Commission.ViewModels
{
    /// <summary>
    /// This is a plain settable record of per-load-type dimming defaults. It checks nothing, so
    /// nothing here keeps MinBrightnessDefault at or below MaxBrightnessDefault or limits
    /// MainsFrequency to particular values.
    /// </summary>
    public class LoadTypeInfo 
    {
        /// <summary>
        /// Gets or sets the Name value
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the DimmingMode value
        /// </summary>
        public string DimmingMode { get; set; }

        /// <summary>
        /// Gets or sets the MainsFrequency value
        /// </summary>
        public int MainsFrequency { get; set; }

        /// <summary>
        /// Gets or sets the MinBrightnessDefault value
        /// </summary>
        public int MinBrightnessDefault { get; set; }

        /// <summary>
        /// Gets or sets the MaxBrightnessDefault value
        /// </summary>
        public int MaxBrightnessDefault { get; set; }

        /// <summary>
        /// Gets or sets the SoftTurnOnDefault value
        /// </summary>
        public decimal SoftTurnOnDefault { get; set; }

        /// <summary>
        /// Gets or sets the SoftTurnOffDefault value
        /// </summary>
        public decimal SoftTurnOffDefault { get; set; }

        /// <summary>
        /// Gets or sets the KickStartEnabled value
        /// </summary>
        public bool KickStartEnabled { get; set; }

        /// <summary>
        /// Gets or sets the KickStartDurationDefault value
        /// </summary>
        public decimal KickStartDurationDefault { get; set; }

        /// <summary>
        /// Gets or sets the KickStartBrightness value
        /// </summary>
        public int KickStartBrightness { get; set; }

        /// <summary>
        /// Gets or sets the KickStartTurnOnDefault value
        /// </summary>
        public decimal KickStartTurnOnDefault { get; set; }

        /// <summary>
        /// Gets or sets the KickstartRecoveryDefault value
        /// </summary>
        public decimal KickstartRecoveryDefault { get; set; }
    }
}
