/*
 * A base view model for rows that show one error log entry for a device channel. Assigning Error
 * raises change notification, and one WhenAnyValue stream fans out through Select into six
 * ObservableAsPropertyHelper fields. As a result ErrorCode, ErrorStatus, IsAcknowledged,
 * MostSevere, MostRecent and Severity all follow the current entry and fall back to an empty
 * string, false or 0 when Error is null. The error device type number and its display string are
 * stored separately from the entry, and GetErrorTypeString turns a numeric type into localised
 * text.
 */
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using System;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
    public abstract class BaseDeviceChannelErrorRowModel : BaseDeviceChannelRowModel
    {
        private int errordevicetype;
        private string errordevicetypestring;
        private ErrorLogData error;

        public BaseDeviceChannelErrorRowModel()
            : base()
        {
            // WhenAnyValue emits the current Error straight away, which is null at construction,
            // so every derived property starts at its fallback value rather than being unset
            // before the first assignment.
            IObservable<ErrorLogData?> observableerror = this.WhenAnyValue(x => x.Error);
             this.errorcodepropertyhelper = observableerror
                .Select(x => x?.Errorcode ?? string.Empty)
                .ToProperty(this, x => x.ErrorCode);
            this.errorstatuspropertyhelper = observableerror
                .Select(x => x?.ErrorStatus ?? string.Empty)
                .ToProperty(this, x => x.ErrorStatus);
            this.isacknowledgedpropertyhelper = observableerror
                .Select(x => x != null && x.IsAcknowledged)
                .ToProperty(this, x => x.IsAcknowledged);
            // The helper fields must be assigned here before any getter runs, because each
            // read-only property below dereferences its helper.
            this.mostseverepropertyhelper= observableerror
                .Select(x => x != null && x.MostSevere)
                .ToProperty(this, x => x.MostSevere);
            this.mostrecentpropertyhelper = observableerror
                .Select(x => x != null && x.MostRecent)
                .ToProperty(this, x => x.MostRecent);
            this.severitypropertyhelper = observableerror
                .Select(x => x == null ? default : x.Severity)
                .ToProperty(this, x => x.Severity);
        }

        /// <summary>
        /// Within this class ErrorDeviceTypeString is not derived from this number, so each is
        /// stored and notified on its own, and subclasses may override either one.
        /// </summary>
        public virtual int ErrorDeviceType {
            get => errordevicetype;
            set => this.RaiseAndSetIfChanged(ref errordevicetype, value);
        }

        public virtual string ErrorDeviceTypeString {
            get => errordevicetypestring;
            set => this.RaiseAndSetIfChanged(ref errordevicetypestring, value);
        }

        public ErrorLogData? Error {
            get => error;
            set => this.RaiseAndSetIfChanged(ref error, value);
        }


        private ObservableAsPropertyHelper<string> errorcodepropertyhelper;
        public string ErrorCode => errorcodepropertyhelper.Value;

        private ObservableAsPropertyHelper<string> errorstatuspropertyhelper;
        public string ErrorStatus => errorstatuspropertyhelper.Value;

        private ObservableAsPropertyHelper<bool> isacknowledgedpropertyhelper;
        public bool IsAcknowledged => isacknowledgedpropertyhelper.Value;

        private ObservableAsPropertyHelper<bool> mostrecentpropertyhelper;
        public bool MostRecent => mostrecentpropertyhelper.Value;

        private ObservableAsPropertyHelper<bool> mostseverepropertyhelper;
        public bool MostSevere => mostseverepropertyhelper.Value;

        private ObservableAsPropertyHelper<int> severitypropertyhelper;
        public int Severity => severitypropertyhelper.Value;


        /// <summary>
        /// Retrieves a (localised) string that describes the error type. 
        /// </summary>
        internal static string GetErrorTypeString(int x)
        {
            // A value of 253 returns the Line B error text and 127 returns the channel error text,
            // while any unlisted value, such as 128, returns an empty string.
            return x switch
            {
                254 => Networks.EReportErrorType_Unit_Error,
                253 => Networks.EReportErrorType_Line_B_Error,
                252 => Networks.EReportErrorType_Line_A_Error,
                251 => Networks.EReportErrorType_Channel_Aggregate_Error,
                127 => Networks.EReportErrorType_Channel_Error,
                _ => string.Empty,
            };
        }

    }
}
