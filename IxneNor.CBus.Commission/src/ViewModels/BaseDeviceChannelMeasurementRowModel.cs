/*
 * A base view model for rows that show a live measurement for a device channel, plus a value
 * comparer for such rows. Assigning Measurement raises notification, and a WhenAnyValue pipeline
 * projects it into the read-only CurrentValue, which is an empty string while no measurement is
 * set. The constructor also builds UnitTypeSource, a per-row list of unit choices drawn from the
 * measurement unit table. The comparer judges rows by their identity and configuration fields and
 * ignores the live reading.
 */
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
    public abstract class BaseDeviceChannelMeasurementRowModel : BaseDeviceChannelRowModel
    {
        private int timeoutperiod;
        private string unitcode;
        private MeasurementLogData measure;

        public BaseDeviceChannelMeasurementRowModel()
            : base()
        {
            IObservable<MeasurementLogData?> observablemeasurement = this.WhenAnyValue(x => x.Measurement);
            this.measurementvaluepropertyhelper = observablemeasurement
               .Select(x => x?.CurrentValue ?? string.Empty)
               .ToProperty(this, x => x.CurrentValue);

            // Each unit table key becomes the SelectedValue and its Unit text the DisplayValue.
            // ToList builds the list once per row, so the projection does not run again each time
            // a view enumerates the source.
            this.UnitTypeSource = IxneNor.CBus.Core.Classes.MeasurementLogDataHelper.MeasuremeUnitsWithDecimalValue.Select(x => new StringKeyValueSelectionPair()
            { DisplayValue = x.Value.Unit, SelectedValue = x.Key })
                .ToList();
        }

        public int TimeoutPeriod {
            get => timeoutperiod;
            set => this.RaiseAndSetIfChanged(ref timeoutperiod, value);
        }

        public string UnitCode {
            get => unitcode;
            set => this.RaiseAndSetIfChanged(ref unitcode, value);
        }

        private ObservableAsPropertyHelper<string> measurementvaluepropertyhelper;
        public string CurrentValue => measurementvaluepropertyhelper.Value;

        private IEnumerable<StringKeyValueSelectionPair> unittypesource;

        public IEnumerable<StringKeyValueSelectionPair> UnitTypeSource {
            get => unittypesource;
            set => this.RaiseAndSetIfChanged(ref unittypesource, value);
        }

        public MeasurementLogData? Measurement {
            get => measure;
            set => this.RaiseAndSetIfChanged(ref measure, value);
        }

    }


    /// <summary>
    /// Equals and GetHashCode use the same six fields, so rows that compare equal always hash
    /// alike, as hashed collections require.
    /// </summary>
    public class BaseDeviceChannelMeasurementRowModelComparer : IEqualityComparer<BaseDeviceChannelMeasurementRowModel>
    {
        public bool Equals(BaseDeviceChannelMeasurementRowModel? x, BaseDeviceChannelMeasurementRowModel? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;
            // Measurement, CurrentValue, IsChecked and UnitTypeSource are not compared, so two
            // rows with different readings but the same channel, device, timeout and unit count as
            // equal.
            return y.ChannelID == x.ChannelID &&
                   y.DeviceID == x.DeviceID &&
                   y.ChannelName == x.ChannelName &&
                   y.DeviceName == x.DeviceName &&
                   y.TimeoutPeriod == x.TimeoutPeriod &&
                   y.UnitCode == x.UnitCode;
        }

        public int GetHashCode(BaseDeviceChannelMeasurementRowModel obj)
        {
            // Each step multiplies by 23 and adds the next field's hash, starting from 17. For
            // example ChannelID 1 gives 17*23+1 = 392 before the next field. A null string adds 0,
            // and in the default unchecked context large values wrap around without throwing.
            int hash = 17;
            hash = hash * 23 + obj.ChannelID.GetHashCode();
            hash = hash * 23 + (obj.ChannelName?.GetHashCode() ?? 0);
            hash = hash * 23 + obj.DeviceID.GetHashCode();
            hash = hash * 23 + (obj.DeviceName?.GetHashCode() ?? 0);
            hash = hash * 23 + obj.TimeoutPeriod.GetHashCode();
            hash = hash * 23 + (obj.UnitCode?.GetHashCode() ?? 0);
            return hash;
        }
    }
}
