// Stand-in for Milestone's MIP Driver Framework managers: only the members that the driver and its host use.
using System;
using System.Collections.Generic;
using System.Security;
using VideoOS.Platform.DriverFramework.Data.Settings;
using VideoOS.Platform.DriverFramework.Definitions;

namespace VideoOS.Platform.DriverFramework.Managers
{
    public abstract class ManagerBase
    {
        protected ManagerBase(Container container)
        {
            Container = container;
        }

        protected Container Container { get; }
    }

    public abstract class ConnectionManager : ManagerBase
    {
        protected ConnectionManager(Container container) : base(container)
        {
        }

        public abstract bool IsConnected { get; }

        public abstract void Connect(Uri uri, string userName, SecureString password, ICollection<HardwareSetting> hardwareSettings);

        public abstract void Close();
    }

    public abstract class ConfigurationManager : ManagerBase
    {
        protected ConfigurationManager(Container container) : base(container)
        {
        }

        public ProductInformation GetProductInformation() => FetchProductInformation();

        public ICollection<DeviceDefinitionBase> GetDevices() => BuildDevices();

        public IDictionary<string, string> GetHardwareSettings() => BuildHardwareSettings();

        public ICollection<ISetupField> GetFields() => BuildFields();

        public ICollection<EventDefinition> GetHardwareEvents() => BuildHardwareEvents();

        protected abstract ProductInformation FetchProductInformation();

        protected abstract ICollection<DeviceDefinitionBase> BuildDevices();

        protected abstract IDictionary<string, string> BuildHardwareSettings();

        protected abstract ICollection<ISetupField> BuildFields();

        protected abstract ICollection<EventDefinition> BuildHardwareEvents();
    }

    public abstract class OutputManager : ManagerBase
    {
        protected OutputManager(Container container) : base(container)
        {
        }

        public abstract bool? IsActivated(string deviceId);

        public abstract void TriggerOutput(string deviceId, int durationMs);

        public abstract void ActivateOutput(string deviceId);

        public abstract void DeactivateOutput(string deviceId);
    }

    public interface IEventManager
    {
        void NewEvent(string deviceId, EventId eventId);
    }

    /// <summary>The framework's own event manager: hands each event of the driver on to the host.</summary>
    public class EventManager : IEventManager
    {
        public event Action<string, EventId> EventRaised;

        public void NewEvent(string deviceId, EventId eventId)
        {
            EventRaised?.Invoke(deviceId, eventId);
        }
    }
}
