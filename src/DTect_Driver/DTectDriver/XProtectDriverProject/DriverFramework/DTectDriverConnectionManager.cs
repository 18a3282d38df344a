/*
 * Connects to a gateway whose host name also carries the device MAC, checks the credentials
 * through IPGatewayClient and, on success, starts an InputPoller that is given the container's
 * event manager and this manager. The other public methods pass calls to that same client, with
 * the stored MAC and credentials, so they need a Connect call that has already created the client.
 * IsConnected reports the flag that Connect sets and Close clears.
 */
using EVSATOCommon;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Data.Settings;
using VideoOS.Platform.DriverFramework.Exceptions;
using VideoOS.Platform.DriverFramework.Managers;

namespace DTectDriver
{
    public class DTectDriverConnectionManager : ConnectionManager
    {
        private InputPoller _inputPoller;
        private Uri _uri;
        private string _userName;
        private SecureString _password;

        private string _mac;
        private bool _connected;

		private IPGatewayClient _client;


        private HttpClient _httpClient = new HttpClient();

        public DTectDriverConnectionManager(DTectDriverContainer container) : base(container)
        {

        }

        public override void Connect(
            Uri uri, 
            string userName, 
            SecureString password,
            ICollection<HardwareSetting> hardwareSettings)
        {
            // Guard against multiple connects
            if (_connected)
            {
                return;
            }

            _uri = uri;
            _userName = userName;
            _password = password;

            var hostMac = ParseUri(uri);
            _client = new IPGatewayClient(hostMac[0], uri.Port, _httpClient);
            _mac = hostMac[1];
            // _connected becomes true only when the gateway accepts the credentials; if it does
            // not, no poller starts and a later Connect call tries again instead of returning
            // early.
            _connected = _client.VerifyCredentials(_mac, _userName, _password.ToRawString());

            if (!_connected)
            {
                return;
            }

            _inputPoller = new InputPoller(Container.EventManager, this);
            _inputPoller.Start();
        }

        public string CreatePullpoint()
        {
            return _client.CreatePullpoint(_mac);
        }

        public Dictionary<string, object> GetMessage(string pullpointId)
        {
            return _client.GetEvent(pullpointId);
        }

        public void SetOutputState(string output, bool state)
        {
            _client.SetOutputState(_mac, output, state, _userName, _password.ToRawString());
        }

        public void PairDevice()
        {
            _client.PairDevice(_mac, _userName, _password.ToRawString());
        }

        private string[] ParseUri(Uri uri)
        {
            // The host text before the first '-' is the gateway host and the rest is the MAC in
            // upper case, so 'host-0a-1b' gives 'host' and '0A-1B'. A host with no '-' makes this
            // Substring throw.
            var host = uri.Host.Substring(0, uri.Host.IndexOf('-'));
            var mac = uri.Host.Substring(uri.Host.IndexOf('-') + 1).ToUpper();
            return new[] { host, mac };
        }

        public override void Close()
        {
            _inputPoller?.Stop();
            _connected = false;
        }

        public string Mac
        {
            // The stored form '0A-1B' is returned as '0A:1B'.
            get { return _mac.Replace('-', ':').ToUpper(); }
        }

        public override bool IsConnected => _connected;
    }
}
