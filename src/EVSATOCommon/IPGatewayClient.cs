using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace EVSATOCommon
{
    /// <summary>
    /// Client of the HTTP interface of EVSATO's IP gateways (D-Tect IP).
    /// </summary>
    public class IPGatewayClient
    {
        /// <summary>
        /// Ends with a slash, so the relative paths below are appended with no leading slash.
        /// </summary>
        private readonly string _baseAddress;
        /// <summary>
        /// Given by the caller and never disposed here.
        /// </summary>
        private readonly HttpClient _httpClient;

        public IPGatewayClient(string host, int port, HttpClient httpClient)
        {
            _baseAddress = $"http://{host}:{port}/";
            _httpClient = httpClient;
        }

        /// <summary>
        /// Unauthorized or NotFound gives false; any other failing status throws
        /// HttpRequestException, and a transport failure in Send propagates.
        /// </summary>
        public bool VerifyCredentials(string mac, string userName, string password)
        {
            using (var response = Send(HttpMethod.Get, $"devices/{mac}", userName, password, null))
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.NotFound)
                {
                    return false;
                }
                response.EnsureSuccessStatusCode();
                return true;
            }
        }

        public void PairDevice(string mac, string userName, string password)
        {
            Read(Send(HttpMethod.Post, $"devices/{mac}/pair", userName, password, null));
        }

        public void SetOutputState(string mac, string output, bool state, string userName, string password)
        {
            // The anonymous object serialises as {"state":true} or {"state":false}; output is a
            // path segment such as "1".
            Read(Send(HttpMethod.Put, $"devices/{mac}/outputs/{output}", userName, password, new { state }));
        }

        public string CreatePullpoint(string mac)
        {
            // Expects a body such as {"id":"..."}; a body without "id" gives null.
            return (string)JObject.Parse(Read(Send(HttpMethod.Post, $"devices/{mac}/pullpoints", null, null, null)))["id"];
        }

        /// <summary>
        /// Waits on the gateway for the pullpoint's next input event.
        /// </summary>
        /// <returns>"input" (string) and "state" (int) of the event, or null when there was none.</returns>
        public Dictionary<string, object> GetEvent(string pullpointId)
        {
            using (var response = Send(HttpMethod.Get, $"pullpoints/{pullpointId}", null, null, null))
            {
                // NoContent means the wait ended with no event; the gateway in this document waits
                // up to one second before answering this way.
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return null;
                }
                var message = JObject.Parse(Read(response));
                return new Dictionary<string, object>
                {
                    ["input"] = (string)message["input"],
                    ["state"] = (int)message["state"]
                };
            }
        }

        private HttpResponseMessage Send(HttpMethod method, string path, string userName, string password, object body)
        {
            var request = new HttpRequestMessage(method, _baseAddress + path);
            if (userName != null)
            {
                // Basic credentials are "user:password" in UTF-8, then Base64; admin and secret
                // give "YWRtaW46c2VjcmV0".
                var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            }
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            // GetAwaiter().GetResult() blocks the calling thread and rethrows the original
            // exception rather than an AggregateException.
            return _httpClient.SendAsync(request).GetAwaiter().GetResult();
        }

        private static string Read(HttpResponseMessage response)
        {
            // The using disposes the response even when EnsureSuccessStatusCode throws.
            using (response)
            {
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }
    }
}
