/*
 * Drives the Fries screen agent against a real TCP server on loopback to check where the screen
 * connects, what it draws and what it sends back. Screen copies the shipped settings file into a
 * named folder, with the test port and shortened timeouts and attempts. Shell builds a
 * LightningBussinesLogic agent from that folder and keeps the last Window its Event raises. Plugin
 * starts a TcpServer that pushes prepared XML views as soon as a screen connects and queues each
 * message the screen sends; Statuses, Monitor, Orders and Order build those views. Each test uses
 * its own port and folder name, so servers and settings do not collide.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Brarovo.Common.Config;
using Brarovo.Common.Helpers;
using Brarovo.Front.Api.IxleMex.Common.Enums;
using Brarovo.Front.Api.IxleMex.Common.Helpers;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.IxleMex.Common.Models.Settings.BaseSettings;
using Brarovo.MessageChannel.Tcp.Server.Server;
using Fries.Domain.BussinesLogic;
using Fries.Domain.BussinesLogic.Inputs;
using Fries.Domain.Interfaces;
using Fries.Domain.LoadingStatus;
using Fries.Domain.LoadingStatus.Services;
using Fries.Domain.Logging;
using LoadingStatus.Checker;
using Xunit;
using Status = LoadingStatus.Helpers.Enums.Status;
using Window = Fries.Domain.BussinesLogic.Entities.Window;

namespace IxleMex.Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// Names of the three loading-status components that StatusOf looks up in a window.
        /// </summary>
        private const string SettingsUI = "Проверка файлов конфигурации UI", ConnectionUI = "Проверка связи с плагином", Route = "Проверка доступности плагина роутинга";

        /// <summary>A loading status of the window as the screen shows it: its text and messages.</summary>
        private static string StatusOf(Window window, string name)
        {
            // Null when the window has no plugin status or no component of that name; otherwise
            // the Text and the Messages joined with spaces, so tests can match the status word
            // with StartsWith and a message with Contains.
            var status = window.PluginStatus?.ComponentStatuses.FirstOrDefault(s => s.Name == name);
            return status == null ? null : status.Text + " " + string.Join(" ", status.Messages ?? new string[0]);
        }

        /// <summary>The shipped settings of the screen Fries, for a test screen: its port, 1 s timeouts, 2 attempts.</summary>
        private static string Screen(string name, int port, Func<string, string> change = null)
        {
            // Each Replace matches an exact attribute string; if the shipped file differs, the
            // replace does nothing and the screen keeps the shipped value. Every value="15001"
            // becomes the test port, and the change callbacks later find the port by that same
            // string.
            var text = File.ReadAllText(Path.Combine(Config.PathToPar, "Fries", FrontConfig.DefaultSettingsFile))
                .Replace(@"value=""15001""", $@"value=""{port}""")
                .Replace(@"""ConnectionTimeout"" type=""Int32"" value=""5""", @"""ConnectionTimeout"" type=""Int32"" value=""1""")
                .Replace(@"""ConnectionAttempts"" type=""Int32"" value=""10""", @"""ConnectionAttempts"" type=""Int32"" value=""2""")
                .Replace(@"""MaximalPluginNotAvaialableTime"" type=""Int32"" value=""60""", @"""MaximalPluginNotAvaialableTime"" type=""Int32"" value=""2""");
            Directory.CreateDirectory(Path.Combine(Config.PathToPar, name));
            // The change callback gets the text after the port and timeout edits, so it can break
            // one value to test the settings checker.
            File.WriteAllText(Path.Combine(Config.PathToPar, name, FrontConfig.DefaultSettingsFile), change == null ? text : change(text));
            // Returning the name lets callers pass Screen(...) straight to Shell or to
            // SettingsServices.Check.
            return name;
        }

        /// <summary>The screen shell: builds the agent as the shell does and keeps the last window it is handed.</summary>
        private sealed class Shell : IDisposable
        {
            public readonly LightningBussinesLogic Agent;
            /// <summary>
            /// Written from the agent's event handler and read by WaitFor's polling loop.
            /// </summary>
            private Window last;

            public Shell(string screen)
            {
                var log = new BussinesFriesLog();
                var configs = new Configs(screen);
                var checker = new ComponentChecker<IComponentDefinitionState>();
                // The checker's definitions are built from the screen folder and its configs
                // before the checker is handed to the agent.
                checker.BuildDefinitions(screen, configs, log.CurrentLogger);
                Agent = new LightningBussinesLogic(checker, log, configs, new ErrorParser(null));
                // A payload that is not a Window sets last back to null through the as cast.
                Agent.Event += (window, modal) => last = window as Window;
                Agent.Start();
            }

            public Window WaitFor(Func<Window, bool> condition)
            {
                var watch = Stopwatch.StartNew();
                // Polls every 50 ms for up to 15 s and tests only the most recent window, so a
                // window replaced between two polls is never seen.
                while (watch.Elapsed < TimeSpan.FromSeconds(15))
                {
                    var window = last;
                    if (window != null && condition(window)) return window;
                    Thread.Sleep(50);
                }
                throw new TimeoutException("No such window.");
            }

            /// <summary>
            /// Disposal sends GraphicClosing to the agent rather than disposing it directly.
            /// </summary>
            public void Dispose() => Agent.Send(new GraphicClosing());
        }

        /// <summary>The plugin's end: a TCP server that sends its views to a screen once it connects.</summary>
        private sealed class Plugin : IDisposable
        {
            public readonly TcpServer Server;
            public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
            public string ClientId;

            public Plugin(string address, int port, params string[] views)
            {
                Server = new TcpServer(IPAddress.Parse(address), port);
                // On each connect the views are sent in the order given, and ClientId keeps the
                // latest client, which Send targets.
                Server.ClientConnectedEvent += (s, e) =>
                {
                    ClientId = e.ClientId;
                    foreach (var view in views) Server.SendMessage(e.ClientId, view);
                };
                Server.MessageReceivedEvent += (s, e) => Received.Add(e.Message);
                Server.Start();
            }

            public string Next(string prefix)
            {
                // Waits up to 10 s for each message and discards those not starting with prefix,
                // so a skipped message is lost to later Next calls.
                while (Received.TryTake(out var message, 10000))
                    if (message.StartsWith(prefix)) return message;
                throw new TimeoutException("No " + prefix + " from the screen.");
            }

            public void Send(string message) => Server.SendMessage(ClientId, message);

            public void Dispose() => Server.Stop();
        }

        /// <summary>
        /// A status view with SettingsPlugin succeeded and Route set to the given status.
        /// </summary>
        private static string Statuses(Status status) => XmlSerializerHelper.Serialize(new StatusMonitorView
        {
            PluginStatus = new PluginStatus { ComponentStatuses = new[] { new ComponentStatus { Id = ComponentDefinitionStateId.SettingsPlugin, Status = Status.Success }, new ComponentStatus { Id = ComponentDefinitionStateId.Route, Status = status } } }
        });

        /// <summary>
        /// A monitor view with one fries level, basket info and one interval each for the previous,
        /// current and next periods; a non-null error sets Error and ErrorMessage.
        /// </summary>
        private static string Monitor(string error = null) => XmlSerializerHelper.Serialize(new FriesMonitorView
        {
            Error = error != null, ErrorMessage = error, TryCount = 1, MaxAttempts = 3,
            FriesLevels = { new FriesLevel { Id = "fri-s", Name = "Фри малая", MinVal = 13, MaxVal = 38 } },
            BasketsLevels = new BasketsLevelInfo { BasketsQuantity = 2, DegreePrepared = CookingLevelsEnum.Middle },
            PrevHourIntervals = { new TimeIntervalCell { Interval = "11:45 - 12:00", PlannedNumber = 20, ActualNumber = 22 } },
            CurrentInterval = new TimeIntervalCell { Interval = "12:00 - 12:15", PlannedNumber = 27, ActualNumber = 5 },
            NextHourIntervals = { new TimeIntervalCell { Interval = "12:15 - 12:30", PlannedNumber = 28 } }
        });

        /// <summary>
        /// oldOrdersError turns on the closable old-orders error together with its message.
        /// </summary>
        private static string Orders(string error = null, bool oldOrdersError = false, params OrderCell[] orders) => XmlSerializerHelper.Serialize(new FriesOrdersView
        {
            Error = error != null, ErrorMessage = error,
            CurrentOrders = orders.ToList(),
            ErrorThatCanBeClose = new ErrorThatCanBeClose { IsErrorExists = oldOrdersError, IsOldOrdersError = oldOrdersError, ErrorMessage = oldOrdersError ? "Часть заказов не загружена" : "" }
        });

        /// <summary>
        /// Each order gets a fresh Id and one product line; groupId and owner link orders into a
        /// group.
        /// </summary>
        private static OrderCell Order(string number, Guid? groupId = null, bool owner = false) => new OrderCell
        {
            Id = Guid.NewGuid(), Number = number, GroupId = groupId, IsOwnerGroup = owner, HeaderInfoTime = DateTime.Now,
            ProductInfos = new System.Collections.Generic.List<ProductInfoCell> { new ProductInfoCell { Name = "Картофель фри", Amount = 2, ModifierName = "Без соли" } }
        };

        [Fact]
        public void Agent_ConnectsToSecondServerWhenFirstIsDown_AndDrawsWhatThePluginSends()
        {
            var order = Order("101");
            using var plugin = new Plugin("127.0.0.2", 15501, Statuses(Status.Success), Monitor(), Orders(null, false, order));
            using var shell = new Shell(Screen("J10", 15501));

            // Once connected, the screen asks for a view update.
            Assert.Equal("UpdateView", plugin.Next("UpdateView"));
            var window = shell.WaitFor(w => w.Orders?.Length == 1 && w.FriesLevels?.Length == 1);
            // A green plugin status leaves PluginStatus null on the window.
            Assert.Null(window.PluginStatus);
            Assert.Equal(("Фри малая", 13, 38), (window.FriesLevels[0].Name, window.FriesLevels[0].MinVal, window.FriesLevels[0].MaxVal));
            Assert.Equal((2, (int)CookingLevelsEnum.Middle), (window.CookingLevel.BasketsQuantity, window.CookingLevel.DegreePrepared));
            Assert.Equal("11:45 - 12:00|12:00 - 12:15|12:15 - 12:30", $"{window.PrevHourIntervals.Single().Interval}|{window.CurrentInterval.Interval}|{window.NextHourIntervals.Single().Interval}");
            // ProductInfos become Positions, and ModifierName shows up as Modifier.
            Assert.Equal((order.Id, "101", "Картофель фри", "Без соли"), (window.Orders[0].Id, window.Orders[0].Number, window.Orders[0].Positions[0].Name, window.Orders[0].Positions[0].Modifier));
        }

        [Fact]
        public void Agent_SendsTheCooksActions_AndAnswersTheStatusRequest()
        {
            var order = Order("101");
            using var plugin = new Plugin("127.0.0.1", 15502, Statuses(Status.Success), Monitor(), Orders(null, true, order));
            using var shell = new Shell(Screen("Actions", 15502));
            plugin.Next("UpdateView");
            shell.WaitFor(w => w.ShowingOldOrdersError && w.Orders?.Length == 1);

            // F2 is sent to the plugin as IncrementVisitors, and selecting an order sends
            // ServeCurrent followed by that order's Id.
            shell.Agent.Send(new KeyPressed("F2"));
            Assert.Equal("IncrementVisitors", plugin.Next("IncrementVisitors"));
            shell.Agent.Send(new OrderSelected(order.Id));
            Assert.Equal("ServeCurrent " + order.Id, plugin.Next("ServeCurrent"));

            // Closing the old-orders error tells the plugin to hide it, and the window then shows
            // neither error.
            shell.Agent.Send(new OldOrdersErrorClosed());
            Assert.Equal("HideOldOrdersError", plugin.Next("HideOldOrdersError"));
            shell.WaitFor(w => !w.ShowingOldOrdersError && !w.ShowingErrorWithTimer);

            // The answer starts with the request word and a space, followed by the screen's
            // PluginStatus as XML. It lists the screen's own SettingsUI and ConnectionUI before
            // the plugin's SettingsPlugin and Route.
            plugin.Send("TerminalLoadingStatus");
            var answer = XmlSerializerHelper.Deserialize<PluginStatus>(plugin.Next("TerminalLoadingStatus ").Substring("TerminalLoadingStatus ".Length));
            Assert.Equal("SettingsUI ConnectionUI SettingsPlugin Route", string.Join(" ", answer.ComponentStatuses.Select(s => s.Id)));
            Assert.All(answer.ComponentStatuses, s => Assert.Equal(Status.Success, s.Status));
        }

        [Fact]
        public void Agent_WithoutSettingsFile_ShowsTheSettingsErrorInsteadOfConnecting()
        {
            // No settings folder exists for NoSuchScreen, so the settings check fails and the
            // connection check points to the config files instead of connecting.
            using var shell = new Shell("NoSuchScreen");

            var window = shell.WaitFor(w => StatusOf(w, ConnectionUI)?.StartsWith("Ошибка") == true);
            Assert.Equal("Ошибка Отсутствует файл конфигурации SettingsFries.xml для NoSuchScreen.", StatusOf(window, SettingsUI));
            Assert.Contains("Необходимо проверить конфигурационные файлы", StatusOf(window, ConnectionUI));
        }

        [Fact]
        public void Agent_WithNoServer_FailsTheConnectionCheckAfterMaximalPluginNotAvailableTime()
        {
            var watch = Stopwatch.StartNew();
            using var shell = new Shell(Screen("NoServer", 15503));

            // With good settings and no server, the connection status first starts with Ожидание.
            Assert.StartsWith("Ожидание", StatusOf(shell.WaitFor(w => StatusOf(w, SettingsUI)?.StartsWith("Успешно") == true), ConnectionUI));
            var window = shell.WaitFor(w => StatusOf(w, ConnectionUI)?.StartsWith("Ошибка") == true);
            // Screen cut MaximalPluginNotAvaialableTime to 2, so the connection error must not
            // appear before 2 s.
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(2), watch.Elapsed.ToString());
            Assert.Equal("Ошибка Не удается установить соединение с сервером приложения.", StatusOf(window, ConnectionUI));
        }

        [Fact]
        public void Agent_WhenThePluginGoesAway_ShowsTheConnectionErrorWithAttempts_ThenMinusOne()
        {
            // Not in a using block, because the test disposes it partway through to drop the
            // connection.
            var plugin = new Plugin("127.0.0.1", 15504, Statuses(Status.Success), Monitor(), Orders(null, false, Order("101")));
            using var shell = new Shell(Screen("GoesAway", 15504));
            shell.WaitFor(w => w.Orders?.Length == 1 && w.PluginStatus == null);

            plugin.Dispose();
            var first = shell.WaitFor(w => w.Error.HasError);
            // ConnectionAttempts was cut to 2, so the first failure shows try 1 of 2, and the
            // orders are cleared.
            Assert.Equal(("ConnectionRefused", 1, 2), (first.Error.ErrorMessage, first.Error.TryCount, first.Error.MaxAttempts));
            Assert.Null(first.Orders);
            // After the attempts run out, TryCount becomes -1.
            shell.WaitFor(w => w.Error.TryCount == -1);
        }

        [Fact]
        public void View_KeepsTheFirstErrorUntilCleared_AndShowsLoadingStatusesUntilBothSidesAreGreen()
        {
            // A red Route plus a monitor error makes the window show both the loading statuses and
            // the error.
            using var plugin = new Plugin("127.0.0.1", 15505, Statuses(Status.Error), Monitor("Нет плана"));
            using var shell = new Shell(Screen("Rules", 15505));
            var loading = shell.WaitFor(w => w.Error.HasError && StatusOf(w, ConnectionUI)?.StartsWith("Успешно") == true);
            Assert.StartsWith("Ошибка", StatusOf(loading, Route));

            // An orders error arriving after the monitor error does not replace it, while a green
            // status removes the loading statuses.
            plugin.Send(Orders("Нет заказов"));
            plugin.Send(Statuses(Status.Success));
            shell.WaitFor(w => w.PluginStatus == null);
            Assert.Equal("Нет плана", shell.WaitFor(w => w.Error.HasError).Error.ErrorMessage);
            // Turning the status red again while clearing the monitor error lets the orders error
            // show.
            plugin.Send(Statuses(Status.Error));
            plugin.Send(Monitor());
            Assert.Equal("Нет заказов", shell.WaitFor(w => w.Error.ErrorMessage != "Нет плана").Error.ErrorMessage);
            // Clearing the last error with an error-free orders view also leaves PluginStatus
            // null, even though the last status sent was red.
            plugin.Send(Orders());
            var cleared = shell.WaitFor(w => !w.Error.HasError);
            Assert.Null(cleared.PluginStatus);
        }

        [Fact]
        public void View_MarksTheOrdersOfAGroupLeftAndRight()
        {
            var owner = Order("101", owner: true);
            var second = Order("102", owner.Id);
            var third = Order("103", owner.Id);
            // Order 101 owns a group with 102 and 103, and 104 stands alone.
            using var plugin = new Plugin("127.0.0.1", 15506, Statuses(Status.Success), Orders(null, false, owner, second, third, Order("104")));
            using var shell = new Shell(Screen("Groups", 15506));

            var window = shell.WaitFor(w => w.Orders?.Length == 4);
            // L and R mark MultiOrderToLeft and MultiOrderToRight: the owner links right, the
            // middle member both ways, the last member left, and the ungrouped order neither.
            Assert.Equal("101:-R 102:LR 103:L- 104:--", string.Join(" ", window.Orders.Select(o => $"{o.Number}:{(o.MultiOrderToLeft ? "L" : "-")}{(o.MultiOrderToRight ? "R" : "-")}")));
        }

        [Fact]
        public void ScreenSettingsCheck_ShippedFileIsGreen_AndFaultsGiveTheirMessages()
        {
            // The shipped Fries folder passes, and each broken copy below yields exactly one
            // message.
            Assert.True(SettingsServices.Check("Fries").IsValide);
            Assert.Equal("Некорректное значение параметра TcpPortNumber в файле конфигурации SettingsFries.xml.",
                SettingsServices.Check(Screen("BadPort", 15507, s => s.Replace(@"value=""15507""", @"value=""port"""))).ErrorMessages.Single());
            Assert.Equal("Не найдено несколько параметров в файле конфигурации SettingsFries.xml",
                SettingsServices.Check(Screen("NoOctets", 15508, s => s.Replace(@"<Param name=""MainServerLastIpOctet"" type=""String"" value=""1"" />", "").Replace(@"<Param name=""SecondServerLastIpOctet"" type=""String"" value=""2"" />", ""))).ErrorMessages.Single());
            // Cutting the text to its first 100 characters leaves the file as invalid XML.
            Assert.StartsWith("Невалидный файл конфигурации", SettingsServices.Check(Screen("NotXml", 15509, s => s.Substring(0, 100))).ErrorMessages.Single());
        }
    }
}
