// Does the XProtect Recording Server's part, and no more: loads the D-Tect driver, connects it to a gateway,
// syncs the hardware, prints the driver's events and drives its outputs from commands on standard input.
using System.Net;
using DTectDriver;
using VideoOS.Platform.DriverFramework.Data.Settings;
using VideoOS.Platform.DriverFramework.Definitions;

namespace RecordingServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Arguments are used by position with no checks: args[0] is the gateway URI, args[1]
            // the user name and args[2] the password.
            var uri = new Uri(args[0]);
            // A NetworkCredential with an empty user name turns the plain password into the
            // SecureString that GetContainer and Connect take.
            var password = new NetworkCredential(string.Empty, args[2]).SecurePassword;
            // The same empty settings list is passed to both GetContainer and Connect.
            var settings = new List<HardwareSetting>();
            var definition = new DTectDriverDriverDefinition();
            var info = definition.DriverInfo;
            Console.WriteLine($"Driver {info.Name}, group {info.GroupName}, version {info.Version}, products: {string.Join(", ", info.SupportedProducts.Select(p => p.Name))}");

            var container = definition.GetContainer(uri, args[1], password, settings);
            // Stays null until the device list is read, so an event that arrives earlier prints
            // its raw device id through the null-conditional chain.
            List<DeviceDefinitionBase> devices = null;
            // Subscribed before Connect because EventRaised reaches only the handlers present when
            // an event is raised, so events raised while connecting would otherwise be lost.
            container.EventManager.EventRaised += (deviceId, eventId) =>
                Console.WriteLine($"Event: {devices?.FirstOrDefault(d => d.DeviceId == deviceId)?.DisplayName ?? deviceId} {eventId}");
            container.ConnectionManager.Connect(uri, args[1], password, settings);
            Console.WriteLine($"Connected: {container.ConnectionManager.IsConnected}");

            var configuration = container.ConfigurationManager;
            // A failure here is printed rather than thrown, so the device list and command loop
            // still run, for example after a wrong password, which the tests show makes this call
            // throw ConnectionLostException.
            try
            {
                var product = configuration.GetProductInformation();
                Console.WriteLine($"Product: {product.ProductName} {product.ProductVersion}, MAC {product.MacAddress}, serial {product.SerialNumber}, firmware {product.Firmware} {product.FirmwareVersion}, hardware {product.HardwareName}");
            }
            catch (Exception exception)
            {
                Console.WriteLine($"Product information failed: {exception.GetType().Name}: {exception.Message}");
            }
            // Command numbers are 1-based positions in this list, as printed below, so "on 1"
            // addresses devices[0].
            devices = configuration.GetDevices().ToList();
            for (var i = 0; i < devices.Count; i++)
            {
                Console.WriteLine($"{i + 1}. {devices[i].DisplayName} ({devices[i].GetType().Name})");
            }
            Console.WriteLine($"Hardware settings: {configuration.GetHardwareSettings().Count}, fields: {configuration.GetFields().Count}, hardware events: {configuration.GetHardwareEvents().Count}");

            var outputs = container.OutputManager;
            string line;
            // Ends on end of input, when ReadLine gives null, or on "quit" with any surrounding
            // spaces.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // RemoveEmptyEntries lets words be separated by several spaces.
                var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // A bad number, a missing word, an out-of-range index such as "on 0", or a driver
                // exception lands in the catch below, which prints it with the usage and keeps the
                // loop going.
                try
                {
                    // The device is looked up before the command word is checked, so a command
                    // with no number reports the missing-index error.
                    var device = devices[int.Parse(parts[1]) - 1];
                    switch (parts[0])
                    {
                        case "on":
                            outputs.ActivateOutput(device.DeviceId);
                            break;
                        case "off":
                            outputs.DeactivateOutput(device.DeviceId);
                            break;
                        case "trigger":
                            // The third word is the duration in milliseconds, as in "trigger 2
                            // 200".
                            outputs.TriggerOutput(device.DeviceId, int.Parse(parts[2]));
                            break;
                        case "state":
                            // IsActivated returns bool?; a null answer prints as "off".
                            Console.WriteLine($"{device.DisplayName}: {(outputs.IsActivated(device.DeviceId) == true ? "on" : "off")}");
                            break;
                        default:
                            throw new ArgumentException("unknown command");
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine($"Error: {exception.Message} (commands: on N, off N, trigger N MS, state N, quit)");
                }
            }
            container.ConnectionManager.Close();
        }
    }
}
