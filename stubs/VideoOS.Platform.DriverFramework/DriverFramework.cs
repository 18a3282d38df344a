// Stand-in for Milestone's MIP Driver Framework (VideoOS.Platform.DriverFramework), which the
// XProtect Recording Server supplies: only the members that the driver and its host use.
using System;
using System.Collections.Generic;
using System.Security;
using VideoOS.Platform.DriverFramework.Data.Settings;
using VideoOS.Platform.DriverFramework.Definitions;
using VideoOS.Platform.DriverFramework.Managers;

namespace VideoOS.Platform.DriverFramework
{
    public abstract class DriverDefinition
    {
        private DriverInfo _driverInfo;

        public DriverInfo DriverInfo => _driverInfo ?? (_driverInfo = CreateDriverInfo());

        public Container GetContainer(Uri uri, string userName, SecureString password, ICollection<HardwareSetting> hardwareSettings)
        {
            return CreateContainer(uri, userName, password, hardwareSettings);
        }

        protected abstract Container CreateContainer(Uri uri, string userName, SecureString password, ICollection<HardwareSetting> hardwareSettings);

        protected abstract DriverInfo CreateDriverInfo();
    }

    public abstract class Container
    {
        protected Container(DriverDefinition definition)
        {
            Definition = definition;
        }

        public DriverDefinition Definition { get; }

        public ConnectionManager ConnectionManager { get; protected set; }

        public ConfigurationManager ConfigurationManager { get; protected set; }

        public OutputManager OutputManager { get; protected set; }

        public EventManager EventManager { get; } = new EventManager();
    }
}
