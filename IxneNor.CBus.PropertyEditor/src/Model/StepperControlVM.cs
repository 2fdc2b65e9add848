/*
 * Model for a time stepper control. It decides once, in the constructor, which of hours, minutes
 * and seconds to show and derives a display format from that choice. The bounds, step intervals
 * and selected time are plain change-notifying properties with no checks between them.
 */
#nullable enable
using System;
using ReactiveUI;
namespace IxneNor.CBus.PropertyEditor.Model
{
  public class StepperControlVM : BaseCompositeVM
  {
    private TimeSpan minValidValue;
    private TimeSpan maxValidValue;
    private TimeSpan secondsChangeInterval;
    private TimeSpan minutesChangeInterval;
    private TimeSpan hoursChangeInterval;
    private TimeSpan selectedValue;

    /// <summary>
    /// The defaults show minutes and seconds.
    /// </summary>
    public StepperControlVM(bool displayHour = false,
      bool displayMinutes = true,
      bool displaySeconds = true)
    {
      // SelectedTime is handed to the base TrackProperties before any other setup.
      TrackProperties(nameof(SelectedTime));

      IsHours = displayHour;
      IsMinutes = displayMinutes;
      IsSeconds = displaySeconds;

      //If ANY are false, then the missing id must be displayed.

      if (IsHours && !IsMinutes && IsSeconds)
      {
        IsMinutes = true;
      }
      if (IsHours && !IsMinutes && !IsSeconds)
      {
        IsMinutes = true;
      }
      if (!IsHours && IsMinutes && !IsSeconds)
      {
        IsSeconds = true;
      }

      UpdateFormat();
    }

    /// <summary>
    /// These are fixed after construction, so Format never needs recomputing later.
    /// </summary>
    public bool IsHours { get; }
    public bool IsMinutes { get; }
    public bool IsSeconds { get; }
    public string Format { get; private set; }

    public TimeSpan ValidMinValue { get => minValidValue; set => this.RaiseAndSetIfChanged(ref minValidValue, value); }
    public TimeSpan ValidMaxValue { get => maxValidValue; set => this.RaiseAndSetIfChanged(ref maxValidValue, value); }
    public TimeSpan SecondsChangeInterval { get => secondsChangeInterval; set => this.RaiseAndSetIfChanged(ref secondsChangeInterval, value); }
    public TimeSpan MinutesChangeInterval { get => minutesChangeInterval; set => this.RaiseAndSetIfChanged(ref minutesChangeInterval, value); }
    public TimeSpan HoursChangeInterval { get => hoursChangeInterval; set => this.RaiseAndSetIfChanged(ref hoursChangeInterval, value); }
    public TimeSpan SelectedTime { get => selectedValue; set => this.RaiseAndSetIfChanged(ref selectedValue, value); }


    /// <summary>
    /// Maps each allowed unit combination to a pattern. For example, minutes with seconds gives "mm
    /// M : ss S". If all three are false no branch matches and Format is left unset.
    /// </summary>
    private void UpdateFormat()
    {

      if (!IsHours && !IsMinutes && IsSeconds) { Format = "ss S"; }
      if (!IsHours && IsMinutes && IsSeconds) { Format = "mm M : ss S"; }
      if (IsHours && IsMinutes && IsSeconds) { Format = "hh H : mm M : ss S"; }
      if (IsHours && IsMinutes && !IsSeconds) { Format = "hh H : mm M"; }

      this.RaisePropertyChanged(nameof(Format));
    }


  }
}
