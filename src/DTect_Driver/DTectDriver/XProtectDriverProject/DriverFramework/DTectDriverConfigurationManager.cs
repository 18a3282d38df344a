using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Definitions;
using VideoOS.Platform.DriverFramework.Exceptions;
using VideoOS.Platform.DriverFramework.Managers;

namespace DTectDriver
{
    /// <summary>
    /// Describes the D-Tect hardware to the framework: product data, two digital outputs and four
    /// inputs. It offers no settings, setup fields or hardware events.
    /// </summary>
    public class DTectDriverConfigurationManager : ConfigurationManager
    {
        /// <summary>
        /// Firmware, version and hardware name are fixed values and are not read from the device.
        /// </summary>
        private const string _firmware = "D-Tect IP";
        private const string _firmwareVersion = "2.0";
        private const string _hardwareName = "D-Tect IP";

        /// <summary>
        /// Typed view of the base container. The only constructor takes a DTectDriverContainer, so
        /// the cast holds.
        /// </summary>
        private new DTectDriverContainer Container => base.Container as DTectDriverContainer;

        public DTectDriverConfigurationManager(DTectDriverContainer container) : base(container)
        {

        }

        /// <summary>
        /// Build the information describing the hardware.
        /// 
        /// Called when the user clicks on the recorder, and when the server sync the hardware.
        /// </summary>
        /// <returns>The product info.</returns>
        protected override ProductInformation FetchProductInformation()
        {
            // Product data cannot be built without a live connection, so the framework gets a
            // ConnectionLostException rather than partial data.
            if (!Container.ConnectionManager.IsConnected)
            {
                throw new ConnectionLostException("Connection not established");
            }

            // Pair device
            try
            {
                // Pairing runs each time product data is fetched, and any failure in it is
                // reported as a lost connection.
                Container.ConnectionManager.PairDevice();
            }
            catch (Exception)
            {
                throw new ConnectionLostException("Pairing failed");
            }
            
            DriverInfo driverInfo = Container.Definition.DriverInfo;
            // The driver info lists only Constants.Product1, so the first entry is that product.
            ProductDefinition product = driverInfo.SupportedProducts.FirstOrDefault();
            // Mac is already colon-separated and upper case, and it serves as both the MAC address
            // and the serial number.
            string mac = Container.ConnectionManager.Mac;

            return new ProductInformation
            {
                ProductId = product.Id,
                ProductName = product.Name,
                ProductVersion = driverInfo.Version,
                MacAddress = mac,
                FirmwareVersion = _firmwareVersion,
                Firmware = _firmware,
                HardwareName = _hardwareName,
                SerialNumber = mac
            };
        }

        /// <summary>
        /// Build the hardware settings.
        /// 
        /// These setting can be used by the driver, for example to overrides default timeouts
        /// 
        /// </summary>
        /// <returns>The settings. If no settings, should return an empty collection.</returns>
        protected override IDictionary<string, string> BuildHardwareSettings()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Build the collection of setup fields, that allow to get and/or set the camera setup.
        /// </summary>
        /// <returns>The setup fields.</returns>
        protected override ICollection<ISetupField> BuildFields()
        {
            return new List<ISetupField>();
        }

        /// <summary>
        /// Build the list of events
        /// 
        /// This list is used in the event mapping in the rule engine.
        /// 
        /// Only hardware events are in this list, device events are linked to the device event category
        /// </summary>
        protected override ICollection<EventDefinition> BuildHardwareEvents()
        {
            return new List<EventDefinition>(); 
        }

        /// <summary>
		/// Build the devices of the hardware
		/// 
		/// Called when a user does a refresh, or when the server sync the hardware.
		/// </summary>

	    protected override ICollection<DeviceDefinitionBase> BuildDevices()
        {
            // Device IDs are Guid strings. The output manager parses them back with new Guid and
            // compares them to Output1Id and Output2Id, so they must stay Guid-formatted.
            List<DeviceDefinitionBase> list = new List<DeviceDefinitionBase>();
            list.Add(new OutputDeviceDefinition
            {
                DisplayName = "Digital output 1",
                DeviceId = Constants.Output1Id.ToString(),
                SupportSetState = true,
                SupportTrigger = true
            });

            list.Add(new OutputDeviceDefinition
            {
                DisplayName = "Digital output 2",
                DeviceId = Constants.Output2Id.ToString(),
                SupportSetState = true,
                SupportTrigger = true
            });

            // Input devices only report state; none of them declares support for being set or
            // triggered.
            list.Add(new InputDeviceDefinition
            {
                DisplayName = "Tamper",
                DeviceId = Constants.TamperInput.ToString()
            });

            list.Add(new InputDeviceDefinition
            {
                DisplayName = "Temperature",
                DeviceId = Constants.TemperatureInput.ToString()
            });

            list.Add(new InputDeviceDefinition
            {
                DisplayName = "PIR Detection",
                DeviceId = Constants.PirId.ToString()
            });

            list.Add(new InputDeviceDefinition
            {
                DisplayName = "Low light detection",
                DeviceId = Constants.LowLightId.ToString()
            });

            return list;
        }

        /// <summary>
        /// Build the events of the devices.
        /// 
        /// This list is used in the event mapping in the rule engine.
        /// 
        /// Device that support standard events such as 'Output activated/deactivated/changed' and 'Input activated/deactivated/changed' get the standard events automatically in the rule engine.
        /// </summary>
        private static ICollection<EventDefinition> BuildDeviceEvents()
        {
            return new List<EventDefinition>(); 
        }
    }
}
