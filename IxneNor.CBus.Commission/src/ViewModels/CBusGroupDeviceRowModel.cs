/*
 * Builds a tree row for a device group: it reuses the base row's service setup and reactive
 * wiring, fills group id, catalogue number and name from a group summary, and gives a description
 * that prefers the group's own text over the catalogue entry.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class CBusGroupDeviceRowModel :CBusDeviceRowModel
    {
        /// <summary>
        /// Constructor initialises the row based on discovery response.
        /// </summary>
        public CBusGroupDeviceRowModel(NacDeviceGroupSummary nacDeviceGroupSummary, string CatalogueNumber, int networkAddress, INetworkService networkservice, ICatalogService catalogservice, IDeviceService deviceService) : base(null)
        {
            if (networkservice is null)
            {
                throw new ArgumentNullException(nameof(networkservice));
            }

            if (catalogservice is null)
            {
                throw new ArgumentNullException(nameof(catalogservice));
            }

            // int.Parse throws when the group id is null or not a decimal integer. base(null) runs
            // the services constructor, so both services come from the Splat locator.
            DeviceGroupId = int.Parse(nacDeviceGroupSummary.DeviceGroupId);
            Catalogue = CatalogueNumber;
            Name = nacDeviceGroupSummary.DeviceName;
            
            descriptionpropertyhelper = this.WhenAnyValue(x => x.UnitType)
                        .Select(unittype =>
                        {
                            var device = catalogservice.ObservableDeviceCatalogCache?.Items.FirstOrDefault(d => d.UnitType?.Equals(unittype) ?? false);
                            // UnitType is not set in this constructor, so until it is, no
                            // catalogue entry matches; the result is then the group description,
                            // or a single space when that is empty.
                            if (device == null)
                                return string.IsNullOrEmpty(nacDeviceGroupSummary.Description) ? " " : nacDeviceGroupSummary.Description;
                            else
                                return string.IsNullOrEmpty(nacDeviceGroupSummary.Description) ? device.Description : nacDeviceGroupSummary.Description;
                        })
                        .ToProperty(this, x => x.Description, deferSubscription: true);
        }

    }
}
