/*
 * Tests order routing and the fries orders screen against an in-memory POS. Each test instance
 * creates a fresh InMemoryPos, and the constructor registers it in the static PluginContext; the
 * shared collection attribute keeps this class from running in parallel with PluginTests, which
 * uses the same context. Orders and the routing table come from JSON files under Data, and the
 * screen side is a ScreenClient on the TCP port passed to PluginHelpers.Config, a different port
 * in each test. A balancer from Balancer() is held in a using block wherever orders or the route
 * check are involved.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Brarovo.Front;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Kitchen;
using Brarovo.Front.Api.IxleMex.Common.Helpers;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.IxleMex.Domain.Services;
using Brarovo.Front.Api.IxleMex.LoadingStatus;
using Brarovo.Front.Api.IxleMex.Pipeline;
using Brarovo.Front.Api.Pos;
using LoadingStatus.Checker;
using LoadingStatus.Helpers.Enums;
using Newtonsoft.Json;
using Xunit;

namespace IxleMex.Tests
{
    /// <summary>
    /// Same collection name as PluginTests, so xUnit runs the two classes one after the other.
    /// </summary>
    [Collection("PluginContext")]
    public class OrdersTests
    {
        private readonly InMemoryPos pos = new InMemoryPos("POS-1");
        private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "Data");

        public OrdersTests() => PluginContext.Initialize(pos, pos, new PosLog(TextWriter.Null));

        /// <summary>
        /// The balancer is built from routing.json and is disposable; callers dispose it to stop it
        /// at the end of the test.
        /// </summary>
        private KdsBalancer Balancer() => new KdsBalancer(pos, JsonConvert.DeserializeObject<KdsBalancer.Routing>(File.ReadAllText(Path.Combine(Data, "routing.json"))));

        /// <summary>
        /// Reads Data/orders/&lt;number&gt;.json, for example 101.json.
        /// </summary>
        private static KitchenOrder Order(string number) => JsonConvert.DeserializeObject<KitchenOrder>(File.ReadAllText(Path.Combine(Data, "orders", number + ".json")));

        /// <summary>
        /// Starts a checker holding only the Route component and polls it every 50 ms until `until`
        /// accepts the status or 10 seconds pass, then returns the last status seen either way;
        /// GetValueOrDefault gives the enum's default while no status is set yet.
        /// </summary>
        private static Status RouteStatus(Brarovo.Front.Api.IxleMex.Domain.Models.FriesPluginConfig config, Func<Status, bool> until)
        {
            var actions = new ComponentDefinitionActions(config, new FriesLogger("test"), null, new ErrorParser(config.ExceptionSettings));
            var checker = new ComponentChecker<IComponentDefinitionState>();
            checker.AddComponentDefinition(new ComponentDefinition<IComponentDefinitionState>(new ComponentDefinitionState { Id = ComponentDefinitionStateId.Route }, actions.RouteAction));
            checker.StartProcessing();
            var deadline = DateTime.Now.AddSeconds(10);
            Status status;
            while (!until(status = checker.ComponentStates.Single().Status.GetValueOrDefault()) && DateTime.Now < deadline)
                Thread.Sleep(50);
            return status;
        }

        [Fact]
        public void RouteCheck_GreenWithBalancer_RedWithoutCodeOrAfterTimeout()
        {
            var config = PluginHelpers.Config(15351);
            // A timeout of 1 keeps the first, balancer-less check from waiting long before it
            // turns red.
            config.PluginSettings.PluginRoutingHealthChecksTimeout = 1;
            // No balancer is running yet, so the route check is expected to end in Error.
            Assert.Equal(Status.Error, RouteStatus(config, s => s == Status.Error));
            using (Balancer())
            {
                Assert.Equal(Status.Success, RouteStatus(config, s => s == Status.Success));
                // Config is shared by reference with the actions built in the next call, so an
                // empty terminal code turns the check red even with the balancer running.
                config.PluginSettings.TerminalCode = "";
                Assert.Equal(Status.Error, RouteStatus(config, s => s == Status.Error));
            }
        }

        [Fact]
        public void OrdersView_ShowsStationOrders_ServeAndRemoveTakeThemOff()
        {
            using var balancer = Balancer();
            foreach (var number in new[] { "101", "102", "103" })
            {
                pos.AddOrUpdateKitchenOrder(Order(number));
                Thread.Sleep(20);
            }
            var config = PluginHelpers.Config(15361);
            using var processor = new MessageProcessor(new ErrorParser(config.ExceptionSettings), config, null, 21054109);
            using var screen = new ScreenClient(15361);

            // Only two of the three orders reach this screen. Order 102 shows as Д8765; its copy
            // below, with ExternalNumber cleared, shows its Number 104.
            var view = screen.Next<FriesOrdersView>(v => v.CurrentOrders.Count == 2);
            Assert.Equal(new[] { "101", "Д8765" }, view.CurrentOrders.Select(o => o.Number));
            Assert.Equal(new[] { ("Картофель фри", 2m, "Без соли") }, view.CurrentOrders[0].ProductInfos.Select(p => (p.Name, p.Amount, p.ModifierName)));
            Assert.Equal(new[] { "Картофель фри", "Картофель фри большой" }, view.CurrentOrders[1].ProductInfos.Select(p => p.Name));
            // Totals add amounts across orders: the 2 from order 101 plus 1 from the other order
            // make 3.
            Assert.Equal(3m, view.TotalProductInfos.Where(p => p.Name == "Картофель фри").Sum(p => p.Amount));

            var grouped = Order("102");
            // A new Id makes the copy a new order rather than an update of 102.
            grouped.Id = Guid.NewGuid();
            grouped.Number = 104;
            grouped.ExternalNumber = null;
            // Grouping the copy under order 101, and a fast code with a letter, lead to the
            // ownership flags and product order checked below.
            grouped.GroupKitchenOrderId = view.CurrentOrders[0].Id;
            grouped.Items[0].Product.FastCode = "11A";
            pos.AddOrUpdateKitchenOrder(grouped);
            view = screen.Next<FriesOrdersView>(v => v.CurrentOrders.Count == 3);
            Assert.Equal(new[] { "101", "104", "Д8765" }, view.CurrentOrders.Select(o => o.Number));
            // Only the owner of the group, order 101, is flagged.
            Assert.Equal(new[] { true, false, false }, view.CurrentOrders.Select(o => o.IsOwnerGroup));
            // a fast code not of digits comes after the numeric ones
            Assert.Equal(new[] { "Картофель фри большой", "Картофель фри" }, view.CurrentOrders[1].ProductInfos.Select(p => p.Name));

            // A command with an id that is not a GUID is expected to be ignored, since the next
            // command still takes effect.
            screen.Send("ServeCurrent not-a-guid");
            screen.Send("ServeCurrent " + view.CurrentOrders[0].Id);
            view = screen.Next<FriesOrdersView>(v => v.CurrentOrders.Count == 2);
            Assert.Equal(new[] { "Д8765", "104" }, view.CurrentOrders.Select(o => o.Number));

            // Removing the order from the POS is expected to remove it from the screen as well.
            pos.RemoveKitchenOrder(grouped.Id);
            view = screen.Next<FriesOrdersView>(v => v.CurrentOrders.Count == 1);
            Assert.Equal("Д8765", view.CurrentOrders.Single().Number);
        }

        [Fact]
        public void OldOrdersError_IsShownUntilTheScreenClosesIt()
        {
            using var balancer = Balancer();
            pos.AddOrUpdateKitchenOrder(Order("101"));
            var config = PluginHelpers.Config(15371);
            // The debug switch makes the old-orders error appear without real missing orders.
            config.PluginSettings.DebugOldOrdersError = true;
            using var processor = new MessageProcessor(new ErrorParser(config.ExceptionSettings), config, null, 21054109);
            using var screen = new ScreenClient(15371);

            // ?. is needed because ErrorThatCanBeClose is null in views without an error.
            var view = screen.Next<FriesOrdersView>(v => v.ErrorThatCanBeClose?.IsErrorExists == true);
            Assert.True(view.ErrorThatCanBeClose.IsOldOrdersError);
            Assert.Equal("Часть заказов не загружена", view.ErrorThatCanBeClose.ErrorMessage);

            screen.Send("HideOldOrdersError");
            // Next waits for a view in which the error is gone after the close command.
            Assert.Null(screen.Next<FriesOrdersView>(v => v.ErrorThatCanBeClose == null).ErrorThatCanBeClose);
        }
    }
}
