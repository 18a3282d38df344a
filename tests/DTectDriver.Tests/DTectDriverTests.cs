using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using DTectDriver;
using DTectGateway;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Data.Settings;
using VideoOS.Platform.DriverFramework.Definitions;
using VideoOS.Platform.DriverFramework.Exceptions;
using Xunit;

namespace DTectDriver.Tests
{
    /// <summary>Joins the driver as the Recording Server does, to a gateway stand-in on a free loopback port.</summary>
    public sealed class Host : IDisposable
    {
        public readonly Gateway Gateway;
        public readonly Container Container;
        /// <summary>
        /// A BlockingCollection, because the driver adds events from its own thread while the test
        /// thread waits for them.
        /// </summary>
        public readonly BlockingCollection<(string DeviceId, EventId EventId)> Events = new BlockingCollection<(string, EventId)>();

        /// <summary>
        /// Only the driver receives this password; the gateway always expects "secret", so any
        /// other value tests a wrong password.
        /// </summary>
        public Host(string password = "secret")
        {
            // Port 0 makes the operating system pick a free port; the listener is stopped at once
            // so the Gateway can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Gateway = new Gateway(port, "AA-BB-CC-DD-EE-FF", "admin", "secret");
            Gateway.Start();

            // The host part joins the loopback address and the gateway's MAC in lower case with
            // hyphens; the gateway's Normalize strips hyphens and colons and upper-cases MACs
            // before comparing them.
            var uri = new Uri($"http://127.0.0.1-aa-bb-cc-dd-ee-ff:{port}/");
            var securePassword = new NetworkCredential(string.Empty, password).SecurePassword;
            Container = new DTectDriverDriverDefinition().GetContainer(uri, "admin", securePassword, new List<HardwareSetting>());
            // Subscribed before Connect so that events raised while connecting are queued too.
            Container.EventManager.EventRaised += (deviceId, eventId) => Events.Add((deviceId, eventId));
            Container.ConnectionManager.Connect(uri, "admin", securePassword, new List<HardwareSetting>());
            // A pullpoint can only exist once the driver has asked the gateway for one. With a
            // wrong password the driver reports not connected instead, which ends the wait early.
            // SpinUntil gives false after 5000 ms, failing the assertion.
            Assert.True(SpinWait.SpinUntil(() => Gateway.Pullpoints > 0 || !Container.ConnectionManager.IsConnected, 5000));
        }

        public (string, EventId) NextEvent()
        {
            // Waits up to 5000 ms, so a missing event fails the test with "no event" rather than
            // hanging.
            Assert.True(Events.TryTake(out var next, 5000), "no event");
            return next;
        }

        public void Dispose()
        {
            Container.ConnectionManager.Close();
            Gateway.Stop();
        }
    }

    public class DTectDriverTests
    {
        /// <summary>
        /// Device ids are kept as strings because the output manager's calls take string ids.
        /// </summary>
        private static readonly string Output1 = Constants.Output1Id.ToString();
        private static readonly string Output2 = Constants.Output2Id.ToString();

        [Fact]
        public void DriverInfo_NamesTheDriverAndItsProduct()
        {
            var info = new DTectDriverDriverDefinition().DriverInfo;

            Assert.Equal(("D-Tect", "EVSATO", "1.0"), (info.Name, info.GroupName, info.Version));
            // Assert.Single fails unless there is exactly one supported product.
            Assert.Equal("D-Tect Driver", Assert.Single(info.SupportedProducts).Name);
        }

        [Fact]
        public void Connect_WithTheRightCredentials_IsConnected()
        {
            using var host = new Host();

            Assert.True(host.Container.ConnectionManager.IsConnected);
        }

        [Fact]
        public void Connect_WithAWrongPassword_IsNotConnectedPollsNoInputsAndProductInformationFails()
        {
            using var host = new Host("wrong");

            Assert.False(host.Container.ConnectionManager.IsConnected);
            // Gives the driver time to open a pullpoint if it were going to, so the zero count
            // that follows shows none was opened.
            Thread.Sleep(500);
            Assert.Equal(0, host.Gateway.Pullpoints);
            Assert.Throws<ConnectionLostException>(() => host.Container.ConfigurationManager.GetProductInformation());
        }

        [Fact]
        public void ProductInformation_PairsTheDeviceAndTellsItsMac()
        {
            using var host = new Host();

            // The MAC was given to the gateway with hyphens, but the driver reports it with
            // colons, and the same value serves as the serial number.
            var product = host.Container.ConfigurationManager.GetProductInformation();

            Assert.True(host.Gateway.Paired);
            Assert.Equal(("AA:BB:CC:DD:EE:FF", "AA:BB:CC:DD:EE:FF"), (product.MacAddress, product.SerialNumber));
            Assert.Equal(("D-Tect Driver", "D-Tect IP", "2.0"), (product.ProductName, product.Firmware, product.FirmwareVersion));
        }

        [Fact]
        public void ProductInformation_WhenPairingFails_ThrowsConnectionLost()
        {
            using var host = new Host();
            // With the gateway gone, the pairing request inside GetProductInformation fails, which
            // must surface as ConnectionLostException with the message "Pairing failed".
            host.Gateway.Stop();

            var exception = Assert.Throws<ConnectionLostException>(() => host.Container.ConfigurationManager.GetProductInformation());
            Assert.Equal("Pairing failed", exception.Message);
        }

        [Fact]
        public void Devices_AreTwoOutputsAndFourInputs_WithNoHardwareSettingsFieldsOrEvents()
        {
            using var host = new Host();
            var configuration = host.Container.ConfigurationManager;

            var devices = configuration.GetDevices();

            // Assert.Equal compares the sequences in order, so the device order is checked as well
            // as the names.
            Assert.Equal(new[] { "Digital output 1", "Digital output 2", "Tamper", "Temperature", "PIR Detection", "Low light detection" }, devices.Select(d => d.DisplayName));
            // Both outputs must support both setting a state and triggering.
            Assert.Equal(2, devices.OfType<OutputDeviceDefinition>().Count(d => d.SupportSetState && d.SupportTrigger));
            Assert.Empty(configuration.GetHardwareSettings());
            Assert.Empty(configuration.GetFields());
            Assert.Empty(configuration.GetHardwareEvents());
        }

        [Fact]
        public void Output_OnAndOff_SetsTheGatewayOutputAndRaisesEvents()
        {
            using var host = new Host();
            var outputs = host.Container.OutputManager;

            outputs.ActivateOutput(Output1);
            // Checks three things at once: the gateway's output 1 is on, the driver reports it
            // activated and output 2 is untouched.
            Assert.Equal((true, true, false), (host.Gateway.Outputs["1"], outputs.IsActivated(Output1), host.Gateway.Outputs["2"]));
            Assert.Equal((Output1, EventId.OutputActivated), host.NextEvent());

            outputs.DeactivateOutput(Output1);
            Assert.Equal((false, false), (host.Gateway.Outputs["1"], outputs.IsActivated(Output1)));
            Assert.Equal((Output1, EventId.OutputDeactivated), host.NextEvent());
        }

        [Fact]
        public void Output_Trigger_TurnsTheOutputOnThenOffByItself()
        {
            using var host = new Host();
            var outputs = host.Container.OutputManager;

            // A 200 ms pulse. The first NextEvent gets the activation, and the second waits up to
            // five seconds for the deactivation that the driver raises by itself once the pulse
            // ends.
            outputs.TriggerOutput(Output2, 200);
            Assert.Equal((true, false), (host.Gateway.Outputs["2"], host.Gateway.Outputs["1"]));
            Assert.Equal((Output2, EventId.OutputActivated), host.NextEvent());

            Assert.Equal((Output2, EventId.OutputDeactivated), host.NextEvent());
            Assert.Equal((false, false), (host.Gateway.Outputs["2"], outputs.IsActivated(Output2)));
        }

        [Fact]
        public void OutputCalls_ForADeviceThatIsNoOutput_AreRefused()
        {
            using var host = new Host();
            var outputs = host.Container.OutputManager;
            var tamper = Constants.TamperInput.ToString();

            Assert.Throws<MIPDriverException>(() => outputs.ActivateOutput(tamper));
            Assert.Throws<MIPDriverException>(() => outputs.DeactivateOutput(tamper));
            Assert.Throws<MIPDriverException>(() => outputs.TriggerOutput(tamper, 100));
            // ThrowsAny is used because any exception type is accepted for IsActivated on an input
            // device.
            Assert.ThrowsAny<Exception>(() => outputs.IsActivated(tamper));
        }

        [Fact]
        public void Inputs_ReachTheHostAsEventsOfTheirDevice_AndUnknownInputsAreIgnored()
        {
            using var host = new Host();

            // "door" is not a known input, so the first event must come from "tamp". State 1 maps
            // to InputActivated and 0 to InputDeactivated, and events must arrive in the order the
            // inputs were raised.
            host.Gateway.RaiseInput("door", 1);
            host.Gateway.RaiseInput("tamp", 0);
            host.Gateway.RaiseInput("temp", 1);
            host.Gateway.RaiseInput("pir", 1);
            host.Gateway.RaiseInput("lld", 0);

            Assert.Equal((Constants.TamperInput.ToString(), EventId.InputDeactivated), host.NextEvent());
            Assert.Equal((Constants.TemperatureInput.ToString(), EventId.InputActivated), host.NextEvent());
            Assert.Equal((Constants.PirId.ToString(), EventId.InputActivated), host.NextEvent());
            Assert.Equal((Constants.LowLightId.ToString(), EventId.InputDeactivated), host.NextEvent());
        }

        [Fact]
        public void Close_EndsTheConnectionAndStopsTheInputPoller()
        {
            using var host = new Host();

            host.Container.ConnectionManager.Close();
            // Longer than the gateway's one-second pullpoint wait, so any poll still in flight has
            // returned before the input is raised.
            Thread.Sleep(1500);
            host.Gateway.RaiseInput("pir", 1);

            Assert.False(host.Container.ConnectionManager.IsConnected);
            // No event may arrive within 1500 ms of the input, which shows that no poller is
            // reading the pullpoint anymore.
            Assert.False(host.Events.TryTake(out _, 1500));
        }
    }
}
