/*
 * Builds one driver container and gives it its output, connection and configuration managers; the
 * connection manager goes into the base property and is read back through a typed property.
 */
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Managers;

namespace DTectDriver
{
    public class DTectDriverContainer : Container
    {
        public new DTectDriverConnectionManager ConnectionManager => base.ConnectionManager as DTectDriverConnectionManager;

        public DTectDriverContainer(DriverDefinition definition) : base(definition)
        {
            OutputManager = new DTectDriverOutputManager(this);
            base.ConnectionManager = new DTectDriverConnectionManager(this);
            ConfigurationManager = new DTectDriverConfigurationManager(this);
        }
    }
}
