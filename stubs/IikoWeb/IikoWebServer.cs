// Stand-in for the iikoWeb server: an HTTP server on 127.0.0.1 that serves, per terminal code, the fries sales plan
// (Data/<code>.json, iikoWeb's IikoSalesPlanResponse) and the number of past orders between two times of the day
// (Data/<code>.orders.json: orders per 15-minute interval start "HH:mm").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace IikoWeb
{
    public class IikoWebServer : IDisposable
    {
        public const string NotFoundBody = "{\"error\":true,\"errorMessage\":\"Terminal with provided code not found!\"}";
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFolder;

        public IikoWebServer(int port, string dataFolder)
        {
            this.dataFolder = dataFolder;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                try
                {
                    var (status, body) = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString["terminal"],
                        context.Request.QueryString["from"], context.Request.QueryString["to"]);
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("iikoWeb stand-in: " + e.Message);
                    context.Response.Abort();
                }
            }
        }

        public (int, string) Answer(string path, string terminal, string from, string to)
        {
            var code = Path.GetFileName(terminal ?? string.Empty);
            var planFile = Path.Combine(dataFolder, code + ".json");
            if (string.IsNullOrEmpty(code) || !File.Exists(planFile))
                return (404, NotFoundBody);
            switch (path)
            {
                case "/api/internal/fri/data":
                    return (200, File.ReadAllText(planFile));
                case "/api/internal/fri/orders":
                    if (!TimeSpan.TryParse(from, CultureInfo.InvariantCulture, out var start) || !TimeSpan.TryParse(to, CultureInfo.InvariantCulture, out var end))
                        return (400, "{\"error\":true,\"errorMessage\":\"from and to must be HH:mm\"}");
                    var ordersFile = Path.Combine(dataFolder, code + ".orders.json");
                    var perInterval = File.Exists(ordersFile)
                        ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(ordersFile))
                        : new Dictionary<string, int>();
                    var count = perInterval.Where(p => TimeSpan.TryParse(p.Key, CultureInfo.InvariantCulture, out var t) && t >= start && (t < end || end <= start)).Sum(p => p.Value);
                    return (200, $"{{\"error\":false,\"data\":{count}}}");
                default:
                    return (404, "{\"error\":true,\"errorMessage\":\"Not found\"}");
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            var data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "Data");
            using var server = new IikoWebServer(port, data);
            server.Start();
            Console.WriteLine($"iikoWeb stand-in on http://127.0.0.1:{port}/ serving {data}; Enter or end of input stops it.");
            if (Console.ReadLine() == null)
                Task.Delay(-1).Wait();
        }
    }
}
