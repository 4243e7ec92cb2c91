/*
 * Runs the two health checks that a loading-status checker calls for its component definitions.
 * Each check reports through ComponentDefinitionHelper, first Waiting and then Success, Warning or
 * Error. SettingsAction makes one pass over SettingsServices.Check, maps the result to a state,
 * and sends error details to the event viewer and the logger. RouteAction polls the balancer
 * plugin for terminal status in a blocking loop until a poll succeeds: it keeps the component
 * Waiting until the configured timeout, then in Error with growing sleeps between polls. Both use
 * the logger, event viewer helper and settings passed to the constructor, and the logger and event
 * viewer helper may be null.
 */
using System;
using LoadingStatus.Checker;
using Brarovo.Front.Api.IxleMex.Domain.Contracts;
using Brarovo.Front.Api.IxleMex.Domain.Models;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Helpers;
using System.Linq;
using Brarovo.Front.Api.IxleMex.Common.Interfaces;
using Brarovo.Front.Api.IxleMex.Domain.Services.KDSBalancerPluginServices;
using Brarovo.Front.Api.IxleMex.LoadingStatus.Services;

namespace Brarovo.Front.Api.IxleMex.LoadingStatus
{
    public class ComponentDefinitionActions
    {
        private readonly IFriesLogger logger;
        /// <summary>
        /// Created in the constructor from the balancer module id and code in settings, and polled
        /// once per RouteAction iteration.
        /// </summary>
        private readonly IBalancerPluginService balancerService;
        /// <summary>
        /// Supplies the routing timeout and the TerminalCode that RouteAction requires; both are
        /// read with null-conditionals, so missing sections fall back to defaults.
        /// </summary>
        private readonly FriesPluginConfig settings;
        private readonly IEventViewerHelper eventViewerHelper;
        private readonly IErrorParser errorParser;
        
        public void SettingsAction(IComponentDefinition<IComponentDefinitionState> cd)
        {
            // Both arrays start empty so the catch and finally blocks still have arrays to use
            // when Check throws before assigning them.
            string[] errors = new string[] { };
            string[] errorsEventLog = new string[] { };

            ComponentDefinitionHelper.Waiting(cd, new string[] { });

            try
            {
                var settingsCheckStatus = SettingsServices.Check();
                errors = settingsCheckStatus.ErrorMessages.ToArray();
                errorsEventLog = settingsCheckStatus.ErrorEventLog.ToArray();

                if (settingsCheckStatus.IsValide)
                {
                    if (settingsCheckStatus.IsWarning)
                    {
                        ComponentDefinitionHelper.Warning(cd, settingsCheckStatus.WarningMessages.ToArray());
                        // Returning here skips Success, but the finally block still writes any
                        // event-log lines.
                        return;
                    }

                    ComponentDefinitionHelper.Success(cd, new string[] { });
                }
                else
                {
                    ComponentDefinitionHelper.Error(cd, errors);
                }
            }
            catch (Exception error)
            {
                logger?.Error(error.ToString());
                eventViewerHelper?.WriteError(error.Message);
                // errors holds whatever Check produced before the failure, or stays empty if Check
                // itself threw.
                ComponentDefinitionHelper.Error(cd, errors);
            }
            finally
            {
                if (errorsEventLog != null)
                {
                    // The event viewer gets one entry with all lines joined by CRLF, while the
                    // logger below gets each non-empty line separately.
                    if (errorsEventLog.Length > 0)
                        eventViewerHelper?.WriteError(string.Join("\r\n", errorsEventLog));

                    foreach (var error in errorsEventLog)
                    {
                        if (!string.IsNullOrEmpty(error))
                        {
                            logger?.Error(error);
                        }
                    }
                }
            }
        }

		public void RouteAction(IComponentDefinition<IComponentDefinitionState> cd)
        {
            var errorHide = "Плагин роутинга недоступен.";
            var delay = 1000;
            // Timeout in seconds, 60 when the setting or its section is absent.
            var timeout = settings?.PluginSettings?.PluginRoutingHealthChecksTimeout ?? 60;
            var start = DateTime.Now;

            ComponentDefinitionHelper.Waiting(cd, new string[] { });

            var logLast = false;
            var logLastError = false;
            var isAvailable = true;

            // Without a terminal code the loop is never entered, so the component stays in Error
            // and the method returns at once.
            if (string.IsNullOrEmpty(settings?.PluginSettings?.TerminalCode))
            {
                isAvailable = false;

                var error = "TerminalCode is empty.";
                ComponentDefinitionHelper.Error(cd, new string[] { error });
                eventViewerHelper?.WriteError(error);
                logger?.Error(error);
            }

            while (isAvailable)
            {


                //! получение статуса терминала
                ResponseForTerminal status = null;
                Exception error = null;


                try
                {
                    status = balancerService.GetTerminalStatus();
                }
                catch (Exception e)
                {
                    error = e;
                }


                // Success needs a returned status, its error flag unset and no exception, and it
                // is the only way out of the loop.
                if (status != null && !status.error && error == null)
                {
                    ComponentDefinitionHelper.Success(cd, new string[] { });
                    return;
                }
                else if ((DateTime.Now - start).TotalSeconds > timeout)
                {
                    var errorText = error?.Message ?? string.Empty;
                    var errorStatus = status?.message ?? string.Empty;

                    // Text from the error parser, when not blank, replaces the raw exception
                    // message; the two listed not-found texts are then swapped for errorHide.
                    var errorExternalText = errorParser.GetExternalErrorText(errorText);
                    if (!string.IsNullOrWhiteSpace(errorExternalText))
                        errorText = errorExternalText;

                    if (errorText == "IIKO terminal not found" || errorText == "Status terminal not found")
                        errorText = errorHide;

                    if (!string.IsNullOrEmpty(errorText) && !string.IsNullOrEmpty(errorStatus))
                    {
                        // logLastError and logLast each let only the first occurrence of their
                        // message shape reach the event viewer, while the logger records every
                        // failed poll.
                        if (!logLastError)
                        {
                            logLastError = true;
                            eventViewerHelper?.WriteError(string.Join("\r\n", errorStatus, errorText));
                        }

                        logger?.Error(string.Join("\r\n", errorStatus, errorText));

                    }
                    else
                    {
                        // With no exception text the status message takes its place, so the Error
                        // state carries a single line.
                        if (string.IsNullOrEmpty(errorText))
                        {
                            errorText = errorStatus;
                            errorStatus = string.Empty;
                        }

                        if (!logLast)
                        {
                            logLast = true;
                            eventViewerHelper?.WriteError(errorText);
                        }

                        logger?.Error(errorText);
                    }

                    var errorExtra = string.IsNullOrEmpty(errorStatus) ? errorText : string.Join("\r\n", errorStatus, errorText);
                    ComponentDefinitionHelper.Error(cd, new string[] { errorExtra });

                    // Doubles the sleep after each failed poll past the timeout, capped at one
                    // minute: 1000, 2000, 4000 … 32000, then 64000 is replaced by 60000.
                    delay = delay * 2 >= 60000 ? 60000 : delay * 2;

                }
                else
                {
                    ComponentDefinitionHelper.Waiting(cd, new string[] { });
                }

                System.Threading.Thread.Sleep(delay);
            }
        }
        
        /// <summary>
        /// settings and its BalancerSettings must be non-null here. errorParser must also be set,
        /// because RouteAction calls it without a null check once the timeout has passed.
        /// </summary>
        public ComponentDefinitionActions(FriesPluginConfig settings, IFriesLogger logger, IEventViewerHelper eventViewerHelper, IErrorParser errorParser)
        {
            balancerService = new BalancerPluginService(
                settings.BalancerSettings.BalancerModuleId,
                        settings.BalancerSettings.BalancerCode);

            this.logger = logger;
            this.settings = settings;
            this.eventViewerHelper = eventViewerHelper;
            this.errorParser = errorParser;
        }
    }
}
