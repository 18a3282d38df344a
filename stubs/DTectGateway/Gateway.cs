// Stand-in for EVSATO's D-Tect IP gateway device: serves its HTTP interface on 127.0.0.1 for one device,
// with two outputs and the inputs that lines such as "pir 1" on standard input raise.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;

namespace DTectGateway
{
    public class Gateway
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, BlockingCollection<string>> _pullpoints = new ConcurrentDictionary<string, BlockingCollection<string>>();
        private readonly string _mac;
        private readonly string _authorization;

        public Gateway(int port, string mac, string userName, string password)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _mac = Normalize(mac);
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
        }

        public bool Paired { get; private set; }

        public int Pullpoints => _pullpoints.Count;

        public ConcurrentDictionary<string, bool> Outputs { get; } = new ConcurrentDictionary<string, bool> { ["1"] = false, ["2"] = false };

        public static void Main(string[] args)
        {
            var gateway = new Gateway(int.Parse(args[0]), args[1], args[2], args[3]);
            gateway.Start();
            Console.WriteLine($"D-Tect IP gateway on http://127.0.0.1:{args[0]}/ with device {args[1]}; type '<input> <state>' to raise an input");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && int.TryParse(parts[1], out var state))
                {
                    gateway.RaiseInput(parts[0], state);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await _listener.GetContextAsync();
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Stop()
        {
            _listener.Close();
        }

        public void RaiseInput(string input, int state)
        {
            var message = JsonSerializer.Serialize(new { input, state });
            foreach (var queue in _pullpoints.Values)
            {
                queue.Add(message);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            var status = HttpStatusCode.NotFound;
            string answer = null;
            if (path.Length == 2 && path[0] == "pullpoints" && _pullpoints.TryGetValue(path[1], out var queue))
            {
                status = queue.TryTake(out answer, 1000) ? HttpStatusCode.OK : HttpStatusCode.NoContent;
            }
            else if (path.Length >= 2 && path[0] == "devices" && Normalize(path[1]) == _mac)
            {
                var action = request.HttpMethod + " " + string.Join("/", path.Skip(2));
                if (action == "POST pullpoints")
                {
                    var id = Guid.NewGuid().ToString("N");
                    _pullpoints[id] = new BlockingCollection<string>();
                    answer = JsonSerializer.Serialize(new { id });
                    status = HttpStatusCode.OK;
                }
                else if (request.Headers["Authorization"] != _authorization)
                {
                    status = HttpStatusCode.Unauthorized;
                }
                else if (action == "GET ")
                {
                    status = HttpStatusCode.OK;
                }
                else if (action == "POST pair")
                {
                    Paired = true;
                    Console.WriteLine("Device paired");
                    status = HttpStatusCode.OK;
                }
                else if (path.Length == 4 && action.StartsWith("PUT outputs/") && Outputs.ContainsKey(path[3]))
                {
                    using var reader = new StreamReader(request.InputStream);
                    var state = JsonDocument.Parse(reader.ReadToEnd()).RootElement.GetProperty("state").GetBoolean();
                    Outputs[path[3]] = state;
                    Console.WriteLine($"Output {path[3]} {(state ? "on" : "off")}");
                    status = HttpStatusCode.OK;
                }
            }
            context.Response.StatusCode = (int)status;
            if (answer != null)
            {
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer));
            }
            context.Response.Close();
        }

        private static string Normalize(string mac)
        {
            return mac.Replace("-", "").Replace(":", "").ToUpperInvariant();
        }
    }
}
