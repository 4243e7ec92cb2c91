/*
 * Loads logging configuration and plugin settings when the host constructs the plugin, then either
 * shuts the plugin down when it is disabled or builds the message processor and waits for the
 * cloud connection. The order matters: NLog is configured first, then settings are read, then the
 * event-log helper, error parser and processor are built from those settings. Any unexpected error
 * is logged and swallowed, so the plugin stays loaded without a processor. Dispose releases the
 * processor only if one was built.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Lightning.Domain.Helpers;
using Brarovo.Front.Api.IxleMex.Common.Helpers;
using Brarovo.Front.Api.IxleMex.Common.Interfaces;
using Brarovo.Front.Api.IxleMex.Domain.ConnectionStatus;
using Brarovo.Front.Api.IxleMex.Domain.Models;
using Brarovo.Front.Api.IxleMex.Pipeline;

namespace Brarovo.Front.Api.IxleMex
{
    [PluginLicenseModuleId(ModuleId)]
    public sealed class IxleMexPlugin : IFrontPlugin
    {
        #region Private

        private const int ModuleId = 21054109;
        private readonly MessageProcessor messageProcessor;
        private readonly IEventViewerHelper eventViewerHelper;
        private readonly FriesPluginConfig config = new FriesPluginConfig();

        #endregion Private

        public IxleMexPlugin()
        {
            PluginContext.Log.Info("IxleMexPlugin constructor.");
            // Assigned before the try block so the catch below can always write to the event log,
            // even if loading the NLog configuration fails.
            eventViewerHelper = new EventViewerHelper(null, "Application", "Application", false);

            try
            {
                // init NLog config
                var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? throw new System.InvalidOperationException();
                var configFullPath = Path.Combine(path, "NLog.config");
                var nlogConfig = new NLog.Config.XmlLoggingConfiguration(configFullPath);
                NLog.LogManager.Configuration = nlogConfig;

                try
                {
                    // If reading fails, config keeps the defaults from its field initializer and
                    // startup continues.
                    SettingsReader.Read(FriesPluginConfig.PluginConfigFilePath, config);
                }
                catch (System.Exception ex)
                {
                    PluginContext.Log.Error($"Error reading plugin settings file {FriesPluginConfig.PluginConfigFilePath}", ex);
                    // Пусть лучше плагин работает на дефолтных настройках.
                }

                // auto start disable render plugin non-work
                if (!config.PluginSettings.PluginEnabled)
                {
                    PluginContext.Log.Info("IxleMexPlugin constructor. Autostart disabled. Shutdown.");
                    PluginContext.Shutdown("Autostart disabled");
                    // Returning here leaves messageProcessor null, which is why Dispose uses a
                    // null-conditional call.
                    return;
                }

                if (config.EventLogging != null)
                {
                    // Replaces the fallback helper only when the settings file supplies an
                    // event-logging section.
                    eventViewerHelper = new EventViewerHelper(NLog.LogManager.GetLogger("IxleMexPlugin"),
                        config.EventLogging.SourceName,
                        config.EventLogging.JournalName,
                        config.EventLogging.DebugEventLogging);
                }

                var errorParser = new ErrorParser(config.ExceptionSettings);
                messageProcessor = new MessageProcessor(errorParser, config, eventViewerHelper,ModuleId);
                WaitForIikoDependencyReady();
            }
            catch (System.Exception ex)
            {
                PluginContext.Log.Error("IxleMexPlugin:constructor. Unexpected error occured. Plugin is not working.", ex);
                eventViewerHelper.WriteError(ex.Message);
            }
        }
        /// <summary>
        /// Ждём, пока внешние системы iiko станут досутпными
        /// </summary>
        private void WaitForIikoDependencyReady()
        {
            PluginContext.Log.Info("Waiting iiko dependency to be ready...");

            // The setting is in seconds, so a value of 30 gives a wait of 30000 ms.
            var timeout = config.PluginSettings.IikoInfraWaitTime * 1000;
            var stopwatch = Stopwatch.StartNew();
            // Blocks the constructor until the connection event is signalled or the timeout
            // passes. Either way startup continues, and a timeout is only logged as a warning.
            var isTriggered = CloudApiConnectionStatus.Connected.WaitOne(timeout);
            stopwatch.Stop();

            if (isTriggered)
            {
                PluginContext.Log.Info($"iiko dependency ready. Elapsed: {stopwatch.ElapsedMilliseconds} ms.");
            }
            else
            {
                PluginContext.Log.Warn($"iiko dependency is not ready within the timeout period of {timeout} milliseconds.");
            }

        }
        public void Dispose()
        {
            PluginContext.Log.Info("IxleMexPlugin:Dispose");
            messageProcessor?.Dispose();
        }
    }
}
