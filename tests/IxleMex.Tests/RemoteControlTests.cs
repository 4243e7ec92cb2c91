/*
 * Exercises the remote-control path inside one process: a RemoteClient registers a provider's
 * operations, a RemoteController finds registered terminals with FindAvailableTerminals and calls
 * operations on them, and the tests check what reaches the provider and which status comes back.
 * The constructor points the static PluginContext at a fresh InMemoryPos and at a PosLog writing
 * into a StringWriter. Each test therefore starts from its own POS and can read the provider's log
 * text from that writer. Because that context is static, the class joins the PluginContext
 * collection, which turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Pos;
using Brarovo.Front.Api.RemoteControl.Client;
using Brarovo.Front.Api.RemoteControl.Common;
using Brarovo.Front.Api.RemoteControl.Contracts;
using Brarovo.Front.Api.RemoteControl.Models;
using Brarovo.Front.Api.RemoteControl.Server;
using Xunit;

namespace IxleMex.Tests
{
    /// <summary>Tests that set the static PluginContext run one at a time.</summary>
    [CollectionDefinition("PluginContext", DisableParallelization = true)]
    public class PluginContextCollection { }

    [Collection("PluginContext")]
    public class RemoteControlTests
    {
        private readonly StringWriter log = new StringWriter();
        private readonly InMemoryPos pos = new InMemoryPos("POS-1");

        public RemoteControlTests() => PluginContext.Initialize(pos, pos, new PosLog(log));

        /// <summary>A KVS or ZalbeTro plugin's operations that write down what they are asked.</summary>
        private class RecordingProvider : IRemoteOperationsKvs, IRemoteOperationsZalbeTro
        {
            /// <summary>
            /// Each forwarded call appends one entry, so a test can compare the whole list to prove
            /// that only the expected operations arrived, and in which order.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public string Operation;
            /// <summary>
            /// Tests set Operation to the name Utils builds for the host terminal and plugin type,
            /// and it is reported back as RegisteredExternalOperation.
            /// </summary>
            public PartialPluginInfo GetTerminalInfo() => new PartialPluginInfo { TerminalCode = "K1", RegisteredExternalOperation = Operation };
            public Task<string> GetTerminalLoadingStatusAsync(int timeout) => Task.FromResult("[]");
            public void ServeCellN(int cellNumber) => Calls.Add("ServeCellN " + cellNumber);
            public void SwitchUhcExchange(bool on) => Calls.Add("SwitchUhcExchange " + on);
            /// <summary>
            /// Throws so a test can check that a provider exception comes back to the controller as
            /// an Error result carrying this message.
            /// </summary>
            public void ServeAll() => throw new InvalidOperationException("printer jammed");
            public void MoveToLeftCell() { }
            public void MoveToRightCell() { }
            public void Zoom() { }
            public void ParkOrder() { }
            public void GetLastOrderFromHistory() { }
            public void ServeCurrentCell() { }
            public void ReturnFirstCell() { }
            public void TerminalOn() { }
            public void TerminalOff() { }
            public void TouchscreenOn() { }
            public void TouchscreenOff() { }
            public void ScrollParked() { }
            public void ServeParked() { }
        }

        /// <summary>
        /// Registers a UHC provider named UHC1 and returns the terminal a fresh controller then
        /// finds; Single fails the test if none or more than one is found.
        /// </summary>
        private IPluginInfo RegisterUhc()
        {
            new RemoteClient(PluginType.Uhc).RegisterOperations(new SimpleRemoteControlProvider(pos, PluginContext.Log, "UHC1", 0, ModuleIdProvider.UhcModuleId));
            return new RemoteController(new ModuleIdProvider()).FindAvailableTerminals().Result.Single();
        }

        [Fact]
        public void FindAvailableTerminals_FindsRegisteredPluginOnly()
        {
            var controller = new RemoteController(new ModuleIdProvider());
            // Nothing is registered yet, so the search must come back empty.
            Assert.Empty(controller.FindAvailableTerminals().Result);

            var client = new RemoteClient(PluginType.Uhc);
            client.RegisterOperations(new SimpleRemoteControlProvider(pos, PluginContext.Log, "UHC1", 0, ModuleIdProvider.UhcModuleId));
            var plugin = controller.FindAvailableTerminals().Result.Single();

            // The expected TerminalCode is TEST001, which differs from the UHC1 passed to the
            // provider.
            Assert.Equal("TEST001", plugin.TerminalCode);
            Assert.Equal(pos.HostTerminal.Id, plugin.Host.Id);
            // Disposing the client withdraws its registration, which the final empty search
            // checks.
            client.Dispose();
            Assert.Empty(controller.FindAvailableTerminals().Result);
        }

        [Fact]
        public void UhcOperation_ReachesProvider_AndKvsOperationIsNotImplemented()
        {
            var plugin = RegisterUhc();
            var controller = new RemoteController(new ModuleIdProvider());

            Assert.Equal(OperationResultStatus.Success, controller.SwitchMenu(plugin).Status);
            // The UHC provider reports the call through PluginContext.Log, which the constructor
            // routed into the log writer.
            Assert.Contains("SwitchMenu on terminal UHC1", log.ToString());
            // Zoom belongs to the KVS operations, which a UHC plugin does not register, so the
            // controller answers with a NotImplementedOperationResult.
            var zoom = controller.Zoom(plugin);
            Assert.IsType<NotImplementedOperationResult>(zoom);
            Assert.Equal(OperationResultStatus.NotImplemented, zoom.Status);
        }

        [Fact]
        public void KvsOperations_CarryParameters_ThrowingProviderGivesError_AndSearchUsesGivenCodes()
        {
            // The operation name includes K1, the same code the client below is created with.
            var provider = new RecordingProvider { Operation = Utils.GetUniqueOperationNameWithTerminalCode(pos.HostTerminal.Id, PluginType.Kvs, "K1") };
            new RemoteClient(PluginType.Kvs, "K1").RegisterOperations<IRemoteOperationsKvs>(provider);
            // A controller searching only for K2 finds nothing, while one given both K2 and K1
            // finds the K1 terminal.
            Assert.Empty(new RemoteController(new ModuleIdProvider(), new List<string> { "K2" }).FindAvailableTerminals().Result);
            var controller = new RemoteController(new ModuleIdProvider(), new List<string> { "K2", "K1" });
            var plugin = controller.FindAvailableTerminals().Result.Single();

            // The 3 reaches the provider as "ServeCellN 3"; ServeAll throws inside the provider,
            // so only the ServeCellN call is recorded.
            Assert.Equal(OperationResultStatus.Success, controller.ServeCellN(plugin, 3).Status);
            var serveAll = controller.ServeAll(plugin);
            Assert.Equal(OperationResultStatus.Error, serveAll.Status);
            Assert.Contains("printer jammed", serveAll.ErrorMessage);
            Assert.Equal(new[] { "ServeCellN 3" }, provider.Calls);
        }

        [Fact]
        public void ZalbeTroExchange_CarriesItsFlag()
        {
            // The BB plugin type registers the ZalbeTro operations, and its operation name is
            // built without a terminal code.
            var provider = new RecordingProvider { Operation = Utils.GetUniqueOperationName(pos.HostTerminal.Id, PluginType.BB) };
            new RemoteClient(PluginType.BB).RegisterOperations<IRemoteOperationsZalbeTro>(provider);
            var plugin = new RemoteController(new ModuleIdProvider()).FindAvailableTerminals().Result.Single();

            // A second controller instance reaches the same registration, and the true flag
            // arrives as "SwitchUhcExchange True".
            Assert.Equal(OperationResultStatus.Success, new RemoteController(new ModuleIdProvider()).SwitchUhcExchange(plugin, true).Status);
            Assert.Equal(new[] { "SwitchUhcExchange True" }, provider.Calls);
        }

        [Fact]
        public void KvsClientWithoutTerminalCode_IsRefused()
        {
            // A KVS client needs a terminal code: leaving it out throws ArgumentException, and
            // passing null throws ArgumentNullException.
            Assert.Throws<ArgumentException>(() => new RemoteClient(PluginType.Kvs));
            Assert.Throws<ArgumentNullException>(() => new RemoteClient(PluginType.Kvs, null));
        }
    }
}
