/*
 * End-to-end tests of the fries plugin, run against the in-memory POS, the local web server from
 * PluginHelpers and the shipped settings file: settings validation, startup, views sent by
 * MessageProcessor, the loading-status query through the remote controller, and the plan rules of
 * FriesCalculatedService. WithSettingsFile edits the shipped file in place for one check and then
 * restores it, which is one reason the class shares a collection with OrdersTests, whose configs
 * read that same file. Several tests wait for, or branch on, the wall clock, because plan
 * intervals, the cached plan and the fader reset depend on the time of day.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Brarovo.Front.Api;
using Brarovo.Front.Api.IxleMex;
using Brarovo.Front.Api.IxleMex.Common.Enums;
using Brarovo.Front.Api.IxleMex.Common.Helpers;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.IxleMex.Domain.ConnectionStatus;
using Brarovo.Front.Api.IxleMex.Domain.IikoWebModels;
using Brarovo.Front.Api.IxleMex.Domain.Models;
using Brarovo.Front.Api.IxleMex.Domain.Services;
using Brarovo.Front.Api.IxleMex.LoadingStatus;
using Brarovo.Front.Api.IxleMex.LoadingStatus.Services;
using Brarovo.Front.Api.IxleMex.Pipeline;
using Brarovo.Front.Api.Pos;
using Brarovo.Front.Api.RemoteControl.Contracts;
using Brarovo.Front.Api.RemoteControl.Server;
using Brarovo.Synchronizer;
using Brarovo.Synchronizer.Enums;
using Brarovo.Synchronizer.Models;
using LoadingStatus.Checker;
using Xunit;

namespace IxleMex.Tests
{
    [Collection("PluginContext")]
    public class PluginTests
    {
        private readonly InMemoryPos pos = new InMemoryPos("POS-1");

        public PluginTests() => PluginContext.Initialize(pos, pos, new PosLog(TextWriter.Null));

        /// <summary>
        /// change gets the shipped text and returns the new text, or null to delete the file; the
        /// finally block writes the original back even when check fails.
        /// </summary>
        private static void WithSettingsFile(Func<string, string> change, Action check)
        {
            var path = FriesPluginConfig.PluginConfigFilePath;
            var shipped = File.ReadAllText(path);
            try
            {
                var changed = change(shipped);
                if (changed == null) File.Delete(path); else File.WriteAllText(path, changed);
                check();
            }
            finally
            {
                File.WriteAllText(path, shipped);
            }
        }

        [Fact]
        public void SettingsCheck_ShippedFileIsGreen_AndFaultsGiveTheirMessages()
        {
            var shipped = SettingsServices.Check();
            // The shipped file must pass with no errors and no warnings; on failure the joined
            // error messages explain why.
            Assert.True(shipped.IsValide && !shipped.IsWarning, string.Join("; ", shipped.ErrorMessages));

            // Each faulty variant below is expected to produce exactly one error message.
            WithSettingsFile(s => null, () => Assert.Contains("Отсутствует файл конфигурации SettingsFRI.xml", SettingsServices.Check().ErrorMessages.Single()));
            WithSettingsFile(s => s.Replace(@"<Param name=""TcpPortNumber"" type=""Int32"" value=""15001"" />", ""),
                () => Assert.Contains("Параметр TcpPortNumber не найден", SettingsServices.Check().ErrorMessages.Single()));
            WithSettingsFile(s => s.Replace(@"value=""15001""", @"value=""port"""),
                () => Assert.Contains("Некорректное значение параметра TcpPortNumber", SettingsServices.Check().ErrorMessages.Single()));
            // A value of 7 for InternalNumberCount only warns: the settings stay valid.
            WithSettingsFile(s => s.Replace(@"name=""InternalNumberCount"" type=""Int32"" value=""3""", @"name=""InternalNumberCount"" type=""Int32"" value=""7"""), () =>
            {
                var status = SettingsServices.Check();
                Assert.True(status.IsValide && status.IsWarning);
                Assert.Contains("InternalNumberCount", status.WarningMessages.Single());
            });
        }

        [Fact]
        public void Plugin_ShutsDownWhenDisabled_AndWaitsForALiveCloudConnection()
        {
            // With PluginEnabled set to False, constructing the plugin records the shutdown
            // reason; using disposes it before the file is restored.
            WithSettingsFile(s => s.Replace(@"name=""PluginEnabled"" type=""Boolean"" value=""True""", @"name=""PluginEnabled"" type=""Boolean"" value=""False"""), () =>
            {
                using var plugin = new IxleMexPlugin();
                Assert.Equal("Autostart disabled", PluginContext.ShutdownReason);
            });

            // Connected acts as a wait handle that Alive sets and Inactive resets; WaitOne(0)
            // samples it without blocking.
            pos.PublishExternalNotification("CloudApiConnectionStatus", "Alive");
            Assert.True(CloudApiConnectionStatus.Connected.WaitOne(0));
            pos.PublishExternalNotification("CloudApiConnectionStatus", "Inactive");
            Assert.False(CloudApiConnectionStatus.Connected.WaitOne(0));
            pos.PublishExternalNotification("CloudApiConnectionStatus", "Alive");
            Assert.True(CloudApiConnectionStatus.Connected.WaitOne(0));
        }

        /// <summary>
        /// Builds the service with the plugin checker, a data service and a storage at
        /// FriesDbAbsolutePath, all from one config object, so later changes to that object, such
        /// as IikoWebAddress, take effect in the service.
        /// </summary>
        private static FriesCalculatedService CalculatedService(FriesPluginConfig config, out IComponentChecker<IComponentDefinitionState> checker)
        {
            var logger = new FriesLogger("test");
            checker = LoadingStatusConfiguration.BuildPluginChecker(config, logger, null, new ErrorParser(config.ExceptionSettings));
            return new FriesCalculatedService(checker, logger, config, new IikoWebDataService(config, logger),
                new StorageService(config.FriesDbAbsolutePath, config.PluginSettings.TerminalCode), new ErrorParser(config.ExceptionSettings), null);
        }

        [Fact]
        public void MessageProcessor_SendsPlanViews_AndScreenCommandsAndOtherTerminalsChangeThem()
        {
            // The plugin resets the fader at the plan's opening, 00:00, and in the minute after it: begin after that.
            while (DateTime.Now.TimeOfDay < TimeSpan.FromMinutes(2) || DateTime.Now.TimeOfDay >= new TimeSpan(23, 59, 0))
                System.Threading.Thread.Sleep(1000);
            var config = PluginHelpers.Config(15311);
            using var processor = new MessageProcessor(new ErrorParser(config.ExceptionSettings), config, null, 21054109);
            using var screen = new ScreenClient(15311);

            // each view is compared with the plan of its own slot: a quarter-hour may begin between two views
            var plan = IikoSalesPlanResponse.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "FRI001.json"))).IikoSalesPlan;
            // Rounds halves away from zero: 2.5 gives 3, and 4.8 gives 5.
            static int Round(decimal value) => (int)Math.Round(value, MidpointRounding.AwayFromZero);
            // Takes the slot start from the interval text and prefixes N before 06:00 and D
            // otherwise; an interval starting at 14:45 gives D14:45.
            string Key(FriesMonitorView v)
            {
                var slot = DateTime.ParseExact(v.CurrentInterval.Interval.Substring(0, 5), "HH:mm", null);
                return (slot.Hour < 6 ? "N" : "D") + slot.ToString("HH:mm");
            }
            // Finds the plan interval containing the view's slot, then the fri-s preparation value
            // for that slot key, and scales its adjusted quantity by 7/15; an adjusted quantity of
            // 30 gives 14.
            decimal SmallPerStorage(FriesMonitorView v)
            {
                var slot = TimeSpan.Parse(Key(v).Substring(1));
                var interval = plan.Intervals.Single(i => TimeSpan.Parse(i.StartTime) <= slot && slot < TimeSpan.Parse(i.EndTime));
                return plan.IikoServicePlans.Single(p => p.IntervalIndex == interval.Index).PreparationPlans.Single(p => p.ProductId == "fri-s").Values.Single(q => q.Time == Key(v)).AdjustedQuantity * 7m / 15m;
            }

            var view = screen.Next<FriesMonitorView>(v => v.FriesLevels.Any());
            var key = Key(view);
            var small = view.FriesLevels.Single(l => l.Id == "fri-s");
            // Min is half and max is one and a half times that value, rounded: with 14 they are 7
            // and 21.
            Assert.Equal(Round(SmallPerStorage(view) * 0.5m), small.MinVal);
            Assert.Equal(Round(SmallPerStorage(view) * 1.5m), small.MaxVal);
            // A third of the slot's fries level, in grams, is turned into 350 g baskets rounded
            // half up: 800 g gives floor(2.29 + 0.5) = 2, so Low with 2. For 1200 g, 3 small
            // baskets exceed 2, so floor(2.67 + 0.5) = 3 baskets at Middle.
            var grams = plan.FriesLevels.Values.Single(v => v.Time == key).AdjustedQuantity * 0.3333m;
            var smallBaskets = (int)Math.Floor(grams / 350 + 0.5m);
            // up to MaxMode1 (2) small baskets at Low; above it the shipped plan never needs more than MaxMode2 (3) medium ones
            Assert.Equal(smallBaskets <= 2 ? (CookingLevelsEnum.Low, smallBaskets) : (CookingLevelsEnum.Middle, (int)Math.Floor(grams / 450 + 0.5m)),
                (view.BasketsLevels.DegreePrepared, view.BasketsLevels.BasketsQuantity));
            Assert.Equal(view.CurrentInterval.PlannedNumber, plan.Transactions[key]);
            // Four slots are shown on each side of the current one.
            Assert.Equal(4, view.PrevHourIntervals.Count);
            Assert.Equal(4, view.NextHourIntervals.Count);

            // 4 planned guests × 1.1 still round to 4: two steps raise the guests of every slot
            screen.Send("IncrementVisitors");
            screen.Send("IncrementVisitors");
            // After two steps the actual guests equal planned × 1.2, rounded: 4 planned gives
            // round(4.8) = 5.
            var raised = screen.Next<FriesMonitorView>(v => v.CurrentInterval.ActualNumber == Round(v.CurrentInterval.PlannedNumber * 1.2m));
            // Greater or equal, because the raised view may belong to a later slot with a
            // different plan.
            Assert.True(raised.FriesLevels.Single(l => l.Id == "fri-s").MaxVal >= Round(SmallPerStorage(raised) * 1.5m));

            // 15312 is the processor's UDP port (15311 + 1), so this manager acts as another
            // terminal on the same sync port.
            using var otherTerminal = new DataSyncManager(15312, null, IPAddress.Parse("127.255.255.255"));
            otherTerminal.StartListening();
            otherTerminal.SendPackage(new Package { DataType = DataType.FaderValue, Data = "2.0" });
            // A fader of 2.0 is expected to double the planned guests; Next throws if no such view
            // arrives.
            screen.Next<FriesMonitorView>(v => v.CurrentInterval.ActualNumber == v.CurrentInterval.PlannedNumber * 2);
        }

        [Fact]
        public void LoadingStatus_ThroughRemoteController_HasPluginAndScreenStatuses()
        {
            var config = PluginHelpers.Config(15321);
            using var processor = new MessageProcessor(new ErrorParser(config.ExceptionSettings), config, null, 21054109);
            using var screen = new ScreenClient(15321);
            // Waiting for the first status view ensures the screen is connected before the
            // controller looks for terminals.
            screen.Next<StatusMonitorView>();
            var controller = new RemoteController(new ModuleIdProvider());
            var plugin = controller.FindAvailableTerminals().Result.Single();
            Assert.Equal("FRI001", plugin.TerminalCode);

            // With 1 as the second argument no screen answers in time, so only the plugin's own
            // steps are listed.
            var alone = controller.GetTerminalLoadingStatus(plugin, 1).Result;
            Assert.Contains("Проверка файлов конфигурации Plugin", alone);
            Assert.DoesNotContain("Проверка связи с плагином", alone);

            // Removes at most one queued message without waiting.
            screen.Received.TryTake(out _);
            // Answers every TerminalLoadingStatus request with a status listing two successful
            // components, and stops after 5 seconds without messages.
            var answering = new System.Threading.Thread(() =>
            {
                while (screen.Received.TryTake(out var m, 5000))
                    if (m == "TerminalLoadingStatus")
                        screen.Send("TerminalLoadingStatus " + Brarovo.Common.Helpers.XmlSerializerHelper.Serialize(new PluginStatus
                        {
                            ComponentStatuses = new[] { new ComponentStatus { Id = Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums.ComponentDefinitionStateId.ConnectionUI, Status = global::LoadingStatus.Helpers.Enums.Status.Success },
                                new ComponentStatus { Id = Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums.ComponentDefinitionStateId.SettingsPlugin, Status = global::LoadingStatus.Helpers.Enums.Status.Success } }
                        }));
            });
            answering.Start();
            var both = controller.GetTerminalLoadingStatus(plugin, 5).Result;
            Assert.Contains("Проверка связи с плагином", both);
            // The plugin-settings step appears once, although the screen's answer also reports
            // SettingsPlugin.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(both, "Проверка файлов конфигурации Plugin"));
        }

        [Fact]
        public void IikoWebDown_UsesCachedPlanWithWarning_AndUnknownTerminalGivesItsText()
        {
            var config = PluginHelpers.Config(15331);
            var service = CalculatedService(config, out _);
            // the plan closes at 23:59: from 23:44 on, the update deletes the cached plan instead of storing it
            static bool LastServingInterval() => DateTime.Now.TimeOfDay >= new TimeSpan(23, 44, 0);
            bool lastServing;
            // Repeats the update if 23:44 passed during the call, so lastServing describes the
            // time at which the plan was stored or deleted.
            do { lastServing = LastServingInterval(); service.UpdateIikoSalesPlan(); } while (lastServing != LastServingInterval());
            var noon = DateTime.Today.AddHours(12);
            // A freshly fetched plan gives a noon view without a warning.
            Assert.False(service.GetFriesMonitorView(noon).ShowWarning);

            // Port 1 makes every request fail; the service sees the change through the shared
            // config.
            config.PluginSettings.IikoWebAddress = "http://127.0.0.1:1";
            Assert.Throws<IikoWebApiException>(() => service.UpdateIikoSalesPlan());
            var cached = service.GetFriesMonitorView(noon);
            Assert.True(cached.ShowWarning);
            Assert.Equal("iikoWeb недоступен, показан сохранённый план", cached.WarningMessage);
            // The cached plan still yields levels, except when it was deleted in the last serving
            // interval.
            Assert.Equal(!lastServing, cached.FriesLevels.Any());

            // a plan that closes after midnight (02:00) keeps its cache until 01:45, and drops it until the opening (06:00)
            var dataFolder = Path.Combine(AppContext.BaseDirectory, "Data");
            // A copy of the FRI001 plan that opens at 06:00 and closes at 02:00, served under the
            // terminal code FRILATE.
            File.WriteAllText(Path.Combine(dataFolder, "FRILATE.json"), File.ReadAllText(Path.Combine(dataFolder, "FRI001.json"))
                .Replace(@"""startTime"":""00:00""", @"""startTime"":""06:00""").Replace(@"""endTime"":""23:59""", @"""endTime"":""02:00"""));
            var late = PluginHelpers.Config(15333);
            late.PluginSettings.TerminalCode = "FRILATE";
            var lateService = CalculatedService(late, out _);
            static bool LateLastServing() => DateTime.Now.TimeOfDay >= new TimeSpan(1, 45, 0) && DateTime.Now.TimeOfDay < new TimeSpan(6, 0, 0);
            // the cache holds today's plan only: do not store it in the last seconds of a day
            while (DateTime.Now.TimeOfDay > new TimeSpan(23, 59, 50)) System.Threading.Thread.Sleep(500);
            do { lastServing = LateLastServing(); lateService.UpdateIikoSalesPlan(); } while (lastServing != LateLastServing());
            late.PluginSettings.IikoWebAddress = "http://127.0.0.1:1";
            Assert.Throws<IikoWebApiException>(() => lateService.UpdateIikoSalesPlan());
            // As above: levels come from the cache unless the update ran between 01:45 and 06:00.
            Assert.Equal(!lastServing, lateService.GetFriesMonitorView(noon).FriesLevels.Any());

            // a database named without a folder lies in the working folder
            var plainName = $"fries-{Guid.NewGuid():N}.db";
            new StorageService(plainName, "FRI001").Dispose();
            File.Delete(plainName);

            var unknown = PluginHelpers.Config(15332);
            unknown.PluginSettings.TerminalCode = "NOPE";
            var unknownService = CalculatedService(unknown, out _);
            // An unknown terminal does not make the update throw; it surfaces as the view's
            // warning text.
            unknownService.UpdateIikoSalesPlan();
            Assert.Equal("Терминал NOPE не найден в iikoWeb", unknownService.GetFriesMonitorView(noon).WarningMessage);
        }

        [Fact]
        public void FriesCalculatedService_Rules()
        {
            var config = PluginHelpers.Config(15341);
            // This test sets its own menu switch time instead of the 0 set by
            // PluginHelpers.Config.
            config.SwitchMenu.AutomaticTime = 600;
            var service = CalculatedService(config, out _);
            service.UpdateIikoSalesPlan();
            var today = DateTime.Today;

            // The shipped plan opens at 00:00, which becomes the fader reset time.
            Assert.Equal(TimeSpan.Zero, service.FaderResetTime);
            var dataFolder = Path.Combine(AppContext.BaseDirectory, "Data");
            // A copy of the FRI001 plan that closes at 22:00, served under the terminal code
            // FRICLOSED.
            File.WriteAllText(Path.Combine(dataFolder, "FRICLOSED.json"), File.ReadAllText(Path.Combine(dataFolder, "FRI001.json")).Replace(@"""endTime"":""23:59""", @"""endTime"":""22:00"""));
            var closedConfig = PluginHelpers.Config(15342);
            closedConfig.PluginSettings.TerminalCode = "FRICLOSED";
            var closing = CalculatedService(closedConfig, out _);
            closing.UpdateIikoSalesPlan();
            // Before closing, at 21:50, some levels are positive; after it, at 22:10, every
            // maximum is 0.
            Assert.Contains(closing.GetFriesMonitorView(today.AddHours(21).AddMinutes(50)).FriesLevels, l => l.MaxVal > 0);
            Assert.All(closing.GetFriesMonitorView(today.AddHours(22).AddMinutes(10)).FriesLevels, l => Assert.Equal(0, l.MaxVal));
            // At 03:00 every earlier slot is expected to be coloured #FFFF00.
            Assert.All(service.GetFriesMonitorView(today.AddHours(3)).PrevHourIntervals, c => Assert.Equal("#FFFF00", c.BgColor));
            // past orders that iikoWeb could not give are asked again
            config.PluginSettings.IikoWebAddress = "http://127.0.0.1:1";
            // This call fails to get past orders; the next call, with the address restored, asks
            // for them again.
            service.GetFriesMonitorView(today.AddHours(4));
            config.PluginSettings.IikoWebAddress = $"http://127.0.0.1:{PluginHelpers.IikoWebPort}";
            var early = service.GetFriesMonitorView(today.AddHours(4)).PrevHourIntervals;
            // A deviation of -25% is red and -20% is green, so the colour threshold lies between
            // them.
            Assert.Equal(("-25%", "#FF0000"), (early[0].Percentage, early[0].BgColor));
            Assert.Equal(("-20%", "#00FF00"), (early[1].Percentage, early[1].BgColor));
            Assert.All(service.GetFriesMonitorView(today.AddHours(12)).PrevHourIntervals, c => Assert.Equal("#00FF00", c.BgColor));

            // Stays null until a view has been computed.
            Assert.Null(service.CurrentServiceInterval);
            service.GetFriesMonitorView(today.AddHours(14).AddMinutes(51));
            Assert.Equal(1, service.CurrentServiceInterval.Index);
            // At 14:51 switching to the next service plan succeeds and moves the current interval
            // from index 1 to index 0.
            Assert.True(service.SetNextServicePlan(today.AddHours(14).AddMinutes(51)));
            Assert.Equal(0, service.CurrentServiceInterval.Index);

            // Raises the fader until the call returns false, which leaves it at MaxFader.
            while (service.IcreaseVisitors()) { }
            Assert.Equal(config.MaxFader, service.CurrentFader);
            // A view at 00:01, inside the minute after the 00:00 opening, resets the fader to
            // DefaultFader.
            service.GetFriesMonitorView(today.AddMinutes(1));
            Assert.Equal(config.DefaultFader, service.CurrentFader);
        }
    }
}
