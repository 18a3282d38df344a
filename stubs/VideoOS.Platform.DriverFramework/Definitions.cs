// Stand-in for Milestone's MIP Driver Framework definitions: only the members that the driver and its host use.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform.DriverFramework.Definitions
{
    public class DriverInfo
    {
        public DriverInfo(Guid id, string name, string groupName, string version, ProductDefinition[] supportedProducts)
        {
            Name = name;
            GroupName = groupName;
            Version = version;
            SupportedProducts = supportedProducts;
        }

        public string Name { get; }

        public string GroupName { get; }

        public string Version { get; }

        public IEnumerable<ProductDefinition> SupportedProducts { get; }
    }

    public class ProductDefinition
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }

    public class ProductInformation
    {
        public Guid ProductId { get; set; }

        public string ProductName { get; set; }

        public string ProductVersion { get; set; }

        public string MacAddress { get; set; }

        public string SerialNumber { get; set; }

        public string Firmware { get; set; }

        public string FirmwareVersion { get; set; }

        public string HardwareName { get; set; }
    }

    public abstract class DeviceDefinitionBase
    {
        public string DisplayName { get; set; }

        public string DeviceId { get; set; }
    }

    public class OutputDeviceDefinition : DeviceDefinitionBase
    {
        public bool SupportSetState { get; set; }

        public bool SupportTrigger { get; set; }
    }

    public class InputDeviceDefinition : DeviceDefinitionBase
    {
    }

    public class EventDefinition
    {
    }

    public interface ISetupField
    {
    }

    public enum EventId
    {
        InputActivated,
        InputDeactivated,
        OutputActivated,
        OutputDeactivated
    }
}
