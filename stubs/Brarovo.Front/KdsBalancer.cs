// Stand-in for the KDS balancer plugin (module 21016318, service Brarovo.Front.Api.KDSBalancerPlugin): it routes each
// new kitchen order's items to terminal codes by product number (Data/routing.json), keeps the routing JSON as the order's
// external data and publishes it as a notification, answers GetTerminalStatus and takes bumped orders off a terminal (the order then changes).
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Kitchen;
using Brarovo.Front.Api.Pos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brarovo.Front
{
    public class KdsBalancer : IDisposable
    {
        public const string ServiceName = "Brarovo.Front.Api.KDSBalancerPlugin";
        public const string DataKey = "Brarovo.Front.Api.KDSBalancePlugin.Data";
        private readonly InMemoryPos pos;
        private readonly Routing routing;
        private readonly List<IDisposable> registrations = new List<IDisposable>();

        public class Routing
        {
            public List<TerminalInfo> Terminals { get; set; } = new List<TerminalInfo>();
            /// <summary>Product number → the terminal codes its items go to.</summary>
            public Dictionary<string, List<string>> Products { get; set; } = new Dictionary<string, List<string>>();
        }

        public class TerminalInfo
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public bool BumpAllMultiOrders { get; set; }
        }

        public KdsBalancer(InMemoryPos pos, Routing routing)
        {
            this.pos = pos;
            this.routing = routing;
            registrations.Add(pos.KitchenOrderChanged.Subscribe(OnKitchenOrderChanged));
            registrations.Add(pos.RegisterExternalOperation<string, string>(ServiceName, "GetTerminalStatus", p => GetTerminalStatus(p.operationParameters)));
            registrations.Add(pos.RegisterExternalOperation<string, string>(ServiceName, "Bump", p => Bump(p.operationParameters)));
        }

        private void OnKitchenOrderChanged(EntityChangedEventArgs<IKitchenOrder> e)
        {
            var order = e.Entity;
            if (e.EventType == EntityEventType.Removed || pos.TryGetKitchenOrderExternalDataByKey(order, DataKey) != null) return;
            var items = order.Items.OfType<IKitchenOrderProductItem>()
                .Select(item => new JObject
                {
                    ["id"] = item.Id,
                    ["deleted"] = item.Deleted,
                    ["actions"] = Actions(routing.Products.TryGetValue(item.Product?.Number ?? string.Empty, out var codes) ? codes : new List<string>())
                }).ToList();
            var codesOfOrder = items.SelectMany(i => i["actions"].Select(a => (string)a["terminalCode"])).Distinct().ToList();
            Publish(order, new JObject
            {
                ["kitchenOrderId"] = order.Id,
                ["revision"] = order.Revision,
                ["actions"] = Actions(codesOfOrder),
                ["items"] = new JArray(items)
            });
        }

        private static JArray Actions(IEnumerable<string> codes)
            => new JArray(codes.Select(code => new JObject { ["terminalCode"] = code, ["accessLevel"] = new JObject { ["action"] = 1 } }));

        private void Publish(IKitchenOrder order, JObject data)
        {
            var json = data.ToString(Formatting.None);
            pos.AddOrUpdateKitchenOrderExternalData(order, DataKey, new Api.ExternalDataItem(json, true));
            pos.PublishExternalNotification(DataKey, json);
        }

        private string GetTerminalStatus(string request)
        {
            var code = (string)JObject.Parse(request)["code"];
            var terminal = routing.Terminals.FirstOrDefault(t => string.Equals(t.Code, code, StringComparison.OrdinalIgnoreCase));
            if (terminal == null)
                return new JObject { ["error"] = true, ["message"] = $"Terminal {code} not found" }.ToString(Formatting.None);
            return new JObject
            {
                ["error"] = false, ["id"] = Guid.NewGuid().ToString(), ["code"] = terminal.Code, ["name"] = terminal.Name,
                ["isActive"] = true, ["terminalMode"] = "Fries", ["bumpAllMultiOrders"] = terminal.BumpAllMultiOrders
            }.ToString(Formatting.None);
        }

        private string Bump(string request)
        {
            var bump = JObject.Parse(request);
            var code = (string)bump["terminal"];
            var order = pos.TryGetKitchenOrderById((Guid)bump["orderId"]);
            var json = order == null ? null : pos.TryGetKitchenOrderExternalDataByKey(order, DataKey);
            if (json == null)
                return new JObject { ["error"] = true, ["message"] = $"Order {bump["orderId"]} is not routed" }.ToString(Formatting.None);
            var data = JObject.Parse(json);
            bool IsOther(JToken action) => !string.Equals((string)action["terminalCode"], code, StringComparison.OrdinalIgnoreCase);
            data["actions"] = new JArray(data["actions"].Where(IsOther));
            foreach (var item in data["items"])
                item["actions"] = new JArray(item["actions"].Where(IsOther));
            Publish(order, data);
            pos.AddOrUpdateKitchenOrder((KitchenOrder)order);
            return new JObject { ["error"] = false, ["message"] = string.Empty }.ToString(Formatting.None);
        }

        public void Dispose() => registrations.ForEach(r => r.Dispose());
    }
}
