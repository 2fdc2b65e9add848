using System;
using System.Collections.Generic;
using System.Linq;
using IxneNor.CBus.Services;
using IxneNor.CBus.Models;
using System.ComponentModel.DataAnnotations;

namespace IxneNor.CBus.Services
{
    /// <summary>
    /// This class will instantiate CBusDataObject, Project, Network, Application objects from IEnumerable of respective type
    /// </summary>
    public static class CBusDataFactory
    {
        /// <summary>
        /// The C-Bus address that marks an application or group as unused.
        /// </summary>
        public const int UnusedAddress = 255;

        /// <summary>
        /// Creatre a <see cref="CBusDataObject"/>
        /// </summary>
        /// <param name="projectName">Name of the project</param>
        /// <param name="networkAddress">Network address</param>
        /// <param name="previousapplicationaddress">The address of the application</param>
        /// <param name="groupsaddressess">The collection of group addresses</param>
        /// <returns>Returns new instance of <see cref="CBusDataObject"/> </returns>
        /// <exception cref="ArgumentNullException">Occurs when <paramref name="groupsaddressess"/> is null</exception>
        public static CBusDataObject CreateGroupsDataObject(string projectName, int networkAddress, int previousapplicationaddress, IEnumerable<int> groupsaddressess)
        {
            // Select is deferred, so a null sequence throws ArgumentNullException here, but the
            // groups are only built at ToArray below. That enumerates the input once. An empty
            // sequence gives an empty Groups array, and duplicate addresses are kept as given.
            var dogroups = groupsaddressess.Select(x => new DOGroup { Address = x} );
            // The result is a single path of one network holding one application that holds the
            // groups. NodeType Unit marks this as group-level data.
            var dataObject = new CBusDataObject()
            {
                Project = new DOProject()
                {
                    Name = projectName,
                    Networks = new DONetwork[]
                    {
                        new DONetwork()
                        {
                            Address = networkAddress,
                            Applications = new DOApplication[]
                            {
                                new DOApplication()
                                {
                                    // The value is stored as the application's own address without
                                    // change.
                                    Address = previousapplicationaddress,
                                    Groups = dogroups.ToArray()
                                }
                            }
                        }
                    }
                },
                NodeType = CBusNodeType.Unit
            };
            return dataObject;
        }

        /// <summary>
        /// Creatre a <see cref="CBusDataObject"/>
        /// </summary>
        /// <param name="projectName">Name of the project</param>
        /// <param name="networkAddress">Network address</param>
        /// <param name="applicationaddress">The address of the application</param>
        /// <param name="devicesaddressess">The collection of devices addresses</param>
        /// <returns>Returns new instance of <see cref="CBusDataObject"/> </returns>
        /// <exception cref="ArgumentNullException">Occurs when <paramref name="devicesaddressess"/> is null</exception>
        public static CBusDataObject CreateDevicesDataObject(string projectName, int networkAddress, int applicationaddress, IEnumerable<int> devicesaddressess)
        {
            // Deferred like the groups above: a null input throws here, and ToArray enumerates it
            // once. Empty input gives no devices and duplicates are kept.
            var dodevices = devicesaddressess.Select(x => new DODevice { Address = x });
            // This builds one network holding one application that holds the devices, marked with
            // NodeType Application.
            var dataObject = new CBusDataObject()
            {
                Project = new DOProject()
                {
                    Name = projectName,
                    Networks = new DONetwork[]
                    {
                        new DONetwork()
                        {
                            Address = networkAddress,
                            Applications = new DOApplication[]
                            {
                                new DOApplication()
                                {
                                    Address = applicationaddress,
                                    Devices = dodevices.ToArray()
                                }
                            }
                        }
                    }
                },
                NodeType = CBusNodeType.Application
            };
            return dataObject;
        }

        /// <summary>
        /// Creatre a <see cref="CBusDataObject"/>
        /// </summary>
        /// <param name="projectName">Name of the project</param>
        /// <param name="networkAddress">Network address</param>
        /// <param name="applicationaddress">The address of the application</param>
        /// <param name="deviceaddress">The address of the device</param>
        /// <param name="channelsaddressess">The collection of channels addresses</param>
        /// <returns>Returns new instance of <see cref="CBusDataObject"/> </returns>
        public static CBusDataObject CreateChannelsDataObject(string projectName, int networkAddress, int applicationaddress, int deviceaddress, IEnumerable<int> channelsaddressess)
        {
            // A null input throws ArgumentNullException from Select here. The channels are created
            // once, at ToArray, and empty input yields an empty Channels array.
            var dochannels = channelsaddressess.Select(x => new DOChannel() { Address = x });
            // The path goes one level deeper than the other factories: network, application, one
            // device, then its channels, marked with NodeType Device.
            var dataObject = new CBusDataObject()
            {
                Project = new DOProject()
                {
                    Name = projectName,
                    Networks = new DONetwork[]
                    {
                        new DONetwork()
                        {
                            Address = networkAddress,
                            Applications = new DOApplication[]
                            {
                                new DOApplication()
                                {
                                    Address = applicationaddress,
                                    Devices = new DODevice[]
                                    {
                                        new DODevice()
                                        {
                                            Address = deviceaddress,
                                            Channels = dochannels.ToArray()
                                        }
                                    }
                                }
                            }
                        }
                    }
                },
                NodeType = CBusNodeType.Device
            };
            return dataObject;
        }
    }
}
