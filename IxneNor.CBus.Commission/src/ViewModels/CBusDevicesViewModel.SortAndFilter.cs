/*
 * Builds the sort options and the text search filter for two device lists in this view model:
 * devices held in the project, and devices found on the network. Each sort option pairs a label
 * from the Language.Networks resources with a DynamicData SortExpressionComparer keyed on one row
 * property. Each option is created against the options collection it will join, then added to that
 * collection. The default selection is set only after the collection is filled. The filter builder
 * returns a predicate over project rows, and the count method recomputes the project totals from
 * ProjectDevices each time it is called.
 */
using DynamicData;
using DynamicData.Binding;
using Flurl.Http;
using Newtonsoft.Json;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.Services;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Models;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class CBusDevicesViewModel : BaseViewModel
    {
        /// <summary>
        /// Fills ProjectDevicesSortParameters for CBusDeviceRowModel rows in two steps: it first
        /// assigns every container property, then adds them to the collection, then selects the
        /// default. Nothing here clears the collection first, so a second call adds another full
        /// set of options unless the collection itself rejects duplicates.
        /// </summary>
        private void ConfigureProjectDevicesSortParameters()
        {
            // Each container is given the collection it is later added to, a display label and a
            // comparer. Every property has an Ascending and a Descending version built on the same
            // key selector, so each pair differs only in direction.
            this.ProjectAddressAscending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_AddressAscending, SortExpressionComparer<CBusDeviceRowModel>.Ascending(m => m.Address));
            this.ProjectAddressDescending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_AddressDescending, SortExpressionComparer<CBusDeviceRowModel>.Descending(m => m.Address));
            // The tag-name options order rows by the Name property. Name is also the one field the
            // search filter below reads without a null check.
            this.ProjectTagNameAscending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_TagNameAscending, SortExpressionComparer<CBusDeviceRowModel>.Ascending(m => m.Name));
            this.ProjectTagNameDescending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_TagNameDescending, SortExpressionComparer<CBusDeviceRowModel>.Descending(m => m.Name));
            this.ProjectUnitTypeAscending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_UnitTypeAscending, SortExpressionComparer<CBusDeviceRowModel>.Ascending(m => m.UnitType));
            this.ProjectUnitTypeDescending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_UnitTypeDescending, SortExpressionComparer<CBusDeviceRowModel>.Descending(m => m.UnitType));
            // The catalogue-number options order rows by the Catalogue property, which the search
            // filter treats as possibly null.
            this.ProjectCatalogNumberAscending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_CatalogNumberAscending, SortExpressionComparer<CBusDeviceRowModel>.Ascending(m => m.Catalogue));
            this.ProjectCatalogNumberDescending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_CatalogNumberDescending, SortExpressionComparer<CBusDeviceRowModel>.Descending(m => m.Catalogue));
            this.ProjectDescriptionAscending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_DescriptionAscending, SortExpressionComparer<CBusDeviceRowModel>.Ascending(m => m.Description));
            this.ProjectDescriptionDescending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_DescriptionDescending, SortExpressionComparer<CBusDeviceRowModel>.Descending(m => m.Description));
            // The serial and firmware options order rows by Serial and Firmware, two properties
            // that the search filter below does not read.
            this.ProjectSerialNumberAscending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_SerialNumberAscending, SortExpressionComparer<CBusDeviceRowModel>.Ascending(m => m.Serial));
            this.ProjectSerialNumberDescending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_SerialNumberDescending, SortExpressionComparer<CBusDeviceRowModel>.Descending(m => m.Serial));
            this.ProjectFirmwareVersionAscending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_FirmwareVersionAscending, SortExpressionComparer<CBusDeviceRowModel>.Ascending(m => m.Firmware));
            this.ProjectFirmwareVersionDescending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_FirmwareVersionDescending, SortExpressionComparer<CBusDeviceRowModel>.Descending(m => m.Firmware));
            // The ExistsOnNetwork options order project rows by whether each device also appears
            // on the network.
            this.ProjectExistsOnNetworkAscending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_ExistsOnNetworkAscending, SortExpressionComparer<CBusDeviceRowModel>.Ascending(m => m.ExistsOnNetwork));
            this.ProjectExistsOnNetworkDescending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_ExistsOnNetworkDescending, SortExpressionComparer<CBusDeviceRowModel>.Descending(m => m.ExistsOnNetwork));
            // The Application1 to Application4 options order rows by those properties. The filter
            // below compares them against string codes such as "56", so these properties hold
            // text.
            this.ProjectApplication1Ascending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_Application1Ascending, SortExpressionComparer<CBusDeviceRowModel>.Ascending(m => m.Application1));
            this.ProjectApplication1Descending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_Application1Descending, SortExpressionComparer<CBusDeviceRowModel>.Descending(m => m.Application1));
            this.ProjectApplication2Ascending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_Application2Ascending, SortExpressionComparer<CBusDeviceRowModel>.Ascending(m => m.Application2));
            this.ProjectApplication2Descending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_Application2Descending, SortExpressionComparer<CBusDeviceRowModel>.Descending(m => m.Application2));
            this.ProjectApplication3Ascending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_Application3Ascending, SortExpressionComparer<CBusDeviceRowModel>.Ascending(m => m.Application3));
            this.ProjectApplication3Descending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_Application3Descending, SortExpressionComparer<CBusDeviceRowModel>.Descending(m => m.Application3));
            this.ProjectApplication4Ascending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_Application4Ascending, SortExpressionComparer<CBusDeviceRowModel>.Ascending(m => m.Application4));
            this.ProjectApplication4Descending = new SortContainer<CBusDeviceRowModel>(this.ProjectDevicesSortParameters, Language.Networks.Sort_Device_Application4Descending, SortExpressionComparer<CBusDeviceRowModel>.Descending(m => m.Application4));

            // Options are added in ascending-then-descending pairs. The order of these Add calls
            // is the order the options take in the collection, so inserting a new sort option here
            // sets its position.
            this.ProjectDevicesSortParameters.Add(this.ProjectAddressAscending);
            this.ProjectDevicesSortParameters.Add(this.ProjectAddressDescending);
            this.ProjectDevicesSortParameters.Add(this.ProjectTagNameAscending);
            this.ProjectDevicesSortParameters.Add(this.ProjectTagNameDescending);
            this.ProjectDevicesSortParameters.Add(this.ProjectUnitTypeAscending);
            this.ProjectDevicesSortParameters.Add(this.ProjectUnitTypeDescending);
            this.ProjectDevicesSortParameters.Add(this.ProjectCatalogNumberAscending);
            this.ProjectDevicesSortParameters.Add(this.ProjectCatalogNumberDescending);
            this.ProjectDevicesSortParameters.Add(this.ProjectDescriptionAscending);
            this.ProjectDevicesSortParameters.Add(this.ProjectDescriptionDescending);
            this.ProjectDevicesSortParameters.Add(this.ProjectSerialNumberAscending);
            this.ProjectDevicesSortParameters.Add(this.ProjectSerialNumberDescending);
            this.ProjectDevicesSortParameters.Add(this.ProjectFirmwareVersionAscending);
            this.ProjectDevicesSortParameters.Add(this.ProjectFirmwareVersionDescending);
            this.ProjectDevicesSortParameters.Add(this.ProjectApplication1Ascending);
            this.ProjectDevicesSortParameters.Add(this.ProjectApplication1Descending);
            this.ProjectDevicesSortParameters.Add(this.ProjectApplication2Ascending);
            this.ProjectDevicesSortParameters.Add(this.ProjectApplication2Descending);
            this.ProjectDevicesSortParameters.Add(this.ProjectApplication3Ascending);
            this.ProjectDevicesSortParameters.Add(this.ProjectApplication3Descending);
            this.ProjectDevicesSortParameters.Add(this.ProjectApplication4Ascending);
            this.ProjectDevicesSortParameters.Add(this.ProjectApplication4Descending);

            // The default is chosen after the list is filled, so SelectedItem refers to a
            // container already in ProjectDevicesSortParameters.
            this.ProjectDevicesSortParameters.SelectedItem = this.ProjectAddressAscending;
        }

        /// <summary>
        /// Fills NetworkDevicesSortParameters for CBusNetworkDeviceRowModel rows. It follows the
        /// same create, add, then select pattern as the project version. Unlike that private
        /// method, this one is public. Its rows sort by PartName where project rows sort by Name,
        /// and it also offers voltage and status options.
        /// </summary>
        public void ConfigureNetworkDevicesSortParameters()
        {
            // As in the project list, each network container is tied to
            // NetworkDevicesSortParameters, the collection it is added to further down.
            this.NetworkAddressAscending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_AddressAscending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.Address));
            this.NetworkAddressDescending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_AddressDescending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.Address));
            // The part-name options key on PartName, which takes the place of the tag name used
            // for project rows.
            this.NetworkPartNameAscending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_PartNameAscending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.PartName));
            this.NetworkPartNameDescending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_PartNameDescending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.PartName));
            this.NetworkUnitTypeAscending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_UnitTypeAscending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.UnitType));
            this.NetworkUnitTypeDescending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_UnitTypeDescending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.UnitType));
            this.NetworkCatalogNumberAscending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_CatalogNumberAscending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.Catalogue));
            this.NetworkCatalogNumberDescending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_CatalogNumberDescending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.Catalogue));
            this.NetworkDescriptionAscending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_DescriptionAscending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.Description));
            this.NetworkDescriptionDescending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_DescriptionDescending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.Description));
            this.NetworkSerialNumberAscending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_SerialNumberAscending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.Serial));
            this.NetworkSerialNumberDescending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_SerialNumberDescending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.Serial));
            this.NetworkFirmwareVersionAscending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_FirmwareVersionAscending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.Firmware));
            this.NetworkFirmwareVersionDescending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_FirmwareVersionDescending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.Firmware));
            // These options key on ExistsInProject, the network-side counterpart of the project
            // rows' ExistsOnNetwork property.
            this.NetworkExistsInProjectAscending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_ExistsOnNetworkAscending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.ExistsInProject));
            this.NetworkExistsInProjectDescending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_ExistsOnNetworkDescending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.ExistsInProject));
            this.NetworkApplication1Ascending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_Application1Ascending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.Application1));
            this.NetworkApplication1Descending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_Application1Descending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.Application1));
            this.NetworkApplication2Ascending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_Application2Ascending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.Application2));
            this.NetworkApplication2Descending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_Application2Descending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.Application2));
            this.NetworkApplication3Ascending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_Application3Ascending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.Application3));
            this.NetworkApplication3Descending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_Application3Descending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.Application3));
            this.NetworkApplication4Ascending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_Application4Ascending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.Application4));
            this.NetworkApplication4Descending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_Application4Descending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.Application4));
            // The voltage options key on the Voltage property, which only network rows are sorted
            // by here.
            this.NetworkVoltageAscending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_VoltageAscending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.Voltage));
            this.NetworkVoltageDescending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Device_VoltageDescending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.Voltage));
            // Both status containers key on the DeviceStatus property.
            this.StatusAscending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_StatusAscending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Descending(m => m.DeviceStatus));
            this.StatusDescending = new SortContainer<CBusNetworkDeviceRowModel>(this.NetworkDevicesSortParameters, Language.Networks.Sort_Status_Descending, SortExpressionComparer<CBusNetworkDeviceRowModel>.Ascending(m => m.DeviceStatus));

            // Network options are added in the same paired order as the project options, with the
            // voltage and status pairs at the end.
            this.NetworkDevicesSortParameters.Add(this.NetworkAddressAscending);
            this.NetworkDevicesSortParameters.Add(this.NetworkAddressDescending);
            this.NetworkDevicesSortParameters.Add(this.NetworkPartNameAscending);
            this.NetworkDevicesSortParameters.Add(this.NetworkPartNameDescending);
            this.NetworkDevicesSortParameters.Add(this.NetworkUnitTypeAscending);
            this.NetworkDevicesSortParameters.Add(this.NetworkUnitTypeDescending);
            this.NetworkDevicesSortParameters.Add(this.NetworkCatalogNumberAscending);
            this.NetworkDevicesSortParameters.Add(this.NetworkCatalogNumberDescending);
            this.NetworkDevicesSortParameters.Add(this.NetworkDescriptionAscending);
            this.NetworkDevicesSortParameters.Add(this.NetworkDescriptionDescending);
            this.NetworkDevicesSortParameters.Add(this.NetworkSerialNumberAscending);
            this.NetworkDevicesSortParameters.Add(this.NetworkSerialNumberDescending);
            this.NetworkDevicesSortParameters.Add(this.NetworkFirmwareVersionAscending);
            this.NetworkDevicesSortParameters.Add(this.NetworkFirmwareVersionDescending);
            this.NetworkDevicesSortParameters.Add(this.NetworkExistsInProjectAscending);
            this.NetworkDevicesSortParameters.Add(this.NetworkExistsInProjectDescending);
            this.NetworkDevicesSortParameters.Add(this.NetworkApplication1Ascending);
            this.NetworkDevicesSortParameters.Add(this.NetworkApplication1Descending);
            this.NetworkDevicesSortParameters.Add(this.NetworkApplication2Ascending);
            this.NetworkDevicesSortParameters.Add(this.NetworkApplication2Descending);
            this.NetworkDevicesSortParameters.Add(this.NetworkApplication3Ascending);
            this.NetworkDevicesSortParameters.Add(this.NetworkApplication3Descending);
            this.NetworkDevicesSortParameters.Add(this.NetworkApplication4Ascending);
            this.NetworkDevicesSortParameters.Add(this.NetworkApplication4Descending);
            this.NetworkDevicesSortParameters.Add(this.NetworkVoltageAscending);
            this.NetworkDevicesSortParameters.Add(this.NetworkVoltageDescending);
            this.NetworkDevicesSortParameters.Add(this.StatusAscending);
            this.NetworkDevicesSortParameters.Add(this.StatusDescending);

            // Address ascending is the starting order, as it is for the project list.
            this.NetworkDevicesSortParameters.SelectedItem = this.NetworkAddressAscending;
        }

        /// <summary>
        /// Returns a predicate that keeps a project row when searchterm appears in any of its
        /// checks. The row's text is lowercased but searchterm is not, so callers should pass a
        /// lowercase term. Name is read without a null check, while a null Catalogue or Description
        /// simply fails to match. The address check formats "network,address", for example
        /// networkaddress 254 and Address 12 give "254,12", which matches "254,1". A row with no
        /// address formats as "0,0". Each application code also matches a word: for example,
        /// "light" matches a row with "56" in any of its four slots.
        /// </summary>
        private Func<CBusDeviceRowModel, bool> BuildProjectDevicesFilter(string searchterm)
            => x => x.Name.ToLower().Contains(searchterm)
                                            || (x.Catalogue?.ToLower().Contains(searchterm) == true)
                                            || (x.Description?.ToLower().Contains(searchterm) == true)
                                            || string.Format("{0},{1}", x.Address.HasValue ? networkaddress : 0, x.Address.HasValue ? x.Address.Value : 0).Contains(searchterm)
                                            || (x.Application1 == "255" && "".Contains(searchterm))
                                            || (x.Application2 == "255" && "".Contains(searchterm))
                                            || (x.Application3 == "255" && "".Contains(searchterm))
                                            || (x.Application4 == "255" && "".Contains(searchterm))
                                            || (x.Application1 == "0" && "mixed".Contains(searchterm))
                                            || (x.Application2 == "0" && "mixed".Contains(searchterm))
                                            || (x.Application3 == "0" && "mixed".Contains(searchterm))
                                            || (x.Application4 == "0" && "mixed".Contains(searchterm))
                                            || (x.Application1 == "56" && "lighting".Contains(searchterm))
                                            || (x.Application2 == "56" && "lighting".Contains(searchterm))
                                            || (x.Application3 == "56" && "lighting".Contains(searchterm))
                                            || (x.Application4 == "56" && "lighting".Contains(searchterm))
                                            || (x.Application1 == "202" && "hvac".Contains(searchterm))
                                            || (x.Application2 == "202" && "hvac".Contains(searchterm))
                                            || (x.Application3 == "202" && "hvac".Contains(searchterm))
                                            || (x.Application4 == "202" && "hvac".Contains(searchterm))
                                            || (x.Application1 == "203" && "comfort".Contains(searchterm))
                                            || (x.Application2 == "203" && "comfort".Contains(searchterm))
                                            || (x.Application3 == "203" && "comfort".Contains(searchterm))
                                            || (x.Application4 == "203" && "comfort".Contains(searchterm))
                                            || (x.Application1 == "204" && "security".Contains(searchterm))
                                            || (x.Application2 == "204" && "security".Contains(searchterm))
                                            || (x.Application3 == "204" && "security".Contains(searchterm))
                                            || (x.Application4 == "204" && "security".Contains(searchterm))
                                            || (x.Application1 == "208" && "trigger".Contains(searchterm))
                                            || (x.Application2 == "208" && "trigger".Contains(searchterm))
                                            || (x.Application3 == "208" && "trigger".Contains(searchterm))
                                            || (x.Application4 == "208" && "trigger".Contains(searchterm));

        /// <summary>
        /// Recomputes ProjectDevicesCount and CheckedProjectDevicesCount from the current
        /// ProjectDevices contents. Both counts cover every device, whether or not it has an
        /// address.
        /// </summary>
        private void OnCheckedProjectDevicesChanged()
        {
            // This is a deferred LINQ query. The two lines below each enumerate it again, so both
            // of them see the contents of ProjectDevices at the moment they run.
            var noAddressDevices = this.ProjectDevices.Where(x => !x.Address.HasValue);

            // Adds the addressed and unaddressed counts. Example: three addressed devices and two
            // without an address give a total of 5.
            this.ProjectDevicesCount = this.ProjectDevices.Count(x => x.Address.HasValue) + noAddressDevices.Count();
            // In the same example, with two addressed devices checked and one unaddressed device
            // checked, the checked count is 3.
            this.CheckedProjectDevicesCount = this.ProjectDevices.Count(x => x.IsChecked && x.Address.HasValue) + noAddressDevices.Count(x => x.IsChecked);
        }
    }
}
