// Stand-in for the Brarovo Front POS program: sets up PluginContext on the in-memory POS, plays the plugins the
// fries plugin talks to, creates the fries plugin (IxleMexPlugin) as the POS would, and reads typed commands (see Usage) that drive them through RemoteController.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Kitchen;
using Brarovo.Front.Api.Pos;
using Brarovo.Front.Api.RemoteControl.Client;
using Brarovo.Front.Api.RemoteControl.Contracts;
using Brarovo.Front.Api.RemoteControl.Models;
using Brarovo.Front.Api.RemoteControl.Server;
using Newtonsoft.Json;

namespace Brarovo.Front
{
    public static class Program
    {
        private const string Usage = "commands: order FILE | orders | plugins | switchmenu N | guests+ N | guests- N | kvs N | status N [timeoutSec] | help | quit  (N = number in the last 'plugins' list)";

        public static int Main(string[] args)
        {
            var logPath = Path.Combine(AppContext.BaseDirectory, "Brarovo.Front.log");
            using var logWriter = new StreamWriter(logPath, append: true) { AutoFlush = true };
            var dataFolder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "Data");
            var pos = new InMemoryPos("POS-1");
            PluginContext.Initialize(pos, pos, new PosLog(logWriter));
            Console.WriteLine($"Brarovo Front stand-in on terminal {pos.HostTerminal.Name}; data: {dataFolder}; log: {logPath}");
            using var balancer = new KdsBalancer(pos, JsonConvert.DeserializeObject<KdsBalancer.Routing>(File.ReadAllText(Path.Combine(dataFolder, "routing.json"))));
            foreach (var file in Directory.GetFiles(Path.Combine(dataFolder, "orders"), "*.json").OrderBy(f => f))
                pos.AddOrUpdateKitchenOrder(ReadOrder(file));

            using var uhcClient = new RemoteClient(PluginType.Uhc);
            uhcClient.RegisterOperations(new SimpleRemoteControlProvider(pos, PluginContext.Log, "UHC1",
                ModuleIdProvider.KdsBalanserModuleId, ModuleIdProvider.UhcModuleId));

            pos.PublishExternalNotification("CloudApiConnectionStatus", "Alive");
            using var friesPlugin = new Api.IxleMex.IxleMexPlugin();
            if (PluginContext.ShutdownReason != null)
                Console.WriteLine("the fries plugin shut down: " + PluginContext.ShutdownReason);

            var controller = new RemoteController(new ModuleIdProvider());
            var found = new List<IPluginInfo>();
            Console.WriteLine(Usage);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                try
                {
                    Console.WriteLine(RunOrderCommand(pos, words) ?? Run(controller, found, words) ?? Usage);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            return 0;
        }

        private static KitchenOrder ReadOrder(string file) => JsonConvert.DeserializeObject<KitchenOrder>(File.ReadAllText(file));

        private static string RunOrderCommand(InMemoryPos pos, string[] words)
        {
            if (words[0] == "order" && words.Length > 1)
            {
                var order = ReadOrder(words[1]);
                pos.AddOrUpdateKitchenOrder(order);
                return $"kitchen order {order.Number} ({order.Id}) added";
            }
            if (words[0] != "orders") return null;
            var orders = pos.GetKitchenOrders(false).ToList();
            return orders.Count == 0 ? "no kitchen orders" : string.Join(Environment.NewLine, orders.Select(o =>
                $"{o.Number} {o.Id} items={o.Items.Count} routing={pos.TryGetKitchenOrderExternalDataByKey(o, KdsBalancer.DataKey)}"));
        }

        private static string Run(IRemoteController controller, List<IPluginInfo> found, string[] words)
        {
            if (words[0] == "plugins")
            {
                var result = controller.FindAvailableTerminals();
                if (result.Status != OperationResultStatus.Success) return Describe(result);
                found.Clear();
                found.AddRange(result.Result);
                return found.Count == 0
                    ? "no plugins found"
                    : string.Join(Environment.NewLine, found.Select((p, i) =>
                        $"{i + 1}. {p.TerminalName} code={p.TerminalCode} mode={p.TerminalMode} module={p.ModuleId} active={p.IsActive} operation={p.RegisteredExternalOperation}"));
            }
            if (words.Length < 2 || !int.TryParse(words[1], out var number) || number < 1 || number > found.Count)
                return null;
            var plugin = found[number - 1];
            switch (words[0])
            {
                case "switchmenu": return Describe(controller.SwitchMenu(plugin));
                case "guests+": return Describe(controller.IncreaseGuestNumber(plugin));
                case "guests-": return Describe(controller.DecreaseGuestNumber(plugin));
                case "kvs": return Describe(controller.Zoom(plugin));
                case "status":
                    var timeout = words.Length > 2 && int.TryParse(words[2], out var t) ? t : 5;
                    var status = controller.GetTerminalLoadingStatus(plugin, timeout);
                    return status.Status == OperationResultStatus.Success ? status.Result : Describe(status);
                default: return null;
            }
        }

        private static string Describe(IOperationResult result)
            => result.Status == OperationResultStatus.Success ? "ok" : $"{result.Status}: {result.ErrorMessage}";
    }
}
