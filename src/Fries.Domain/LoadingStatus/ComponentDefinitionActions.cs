/*
 * Runs the settings check for one screen and turns its outcome into the state of a component
 * definition, then reports the collected event-log lines. SettingsAction first calls Waiting on
 * the definition, then SettingsServices.Check, and finally chooses exactly one of Warning, Success
 * or Error. The screen, logger and event viewer helper are fixed at construction and shared by
 * every call. Both the logger and the event viewer helper may be null, so each use goes through a
 * null-conditional call.
 */
using System;
using LoadingStatus.Checker;
using NLog;
using Brarovo.Front.Api.IxleMex.Common.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Helpers;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using Fries.Domain.LoadingStatus.Services;

namespace Fries.Domain.LoadingStatus
{
    public class ComponentDefinitionActions
    {
        private readonly ILogger logger;
        private readonly string screen;
        private readonly IEventViewerHelper eventViewerHelper;

        /// <summary>
        /// The screen name is passed to SettingsServices.Check as the folder that holds the
        /// settings file.
        /// </summary>
        public ComponentDefinitionActions(string screen, IEventViewerHelper eventViewerHelper, ILogger logger)
        {
            this.screen = screen;
            this.logger = logger;
            this.eventViewerHelper = eventViewerHelper;
        }

        /// <summary>
        /// The method is meant to be used as the action of a ComponentDefinition, as
        /// LoadingStatusConfiguration does.
        /// </summary>
        public void SettingsAction(IComponentDefinition<IComponentDefinitionState> cd)
        {
            // Both arrays start empty so that the catch and finally blocks still work if Check
            // throws before they are filled.
            var errorMessages = new string[] { };
            var errorEventLog = new string[] { };
            ComponentDefinitionHelper.Waiting(cd);
            try
            {
                var settingsCheckerStatus = SettingsServices.Check(screen);
                errorMessages = settingsCheckerStatus.ErrorMessages.ToArray();
                errorEventLog = settingsCheckerStatus.ErrorEventLog.ToArray();
                // A valid result that carries warnings goes to Warning, not Success.
                if (settingsCheckerStatus.IsValide)
                {
                    if (settingsCheckerStatus.IsWarning)
                    {
                        ComponentDefinitionHelper.Warning(cd, settingsCheckerStatus.WarningMessages.ToArray());
                    }
                    else
                    {
                        ComponentDefinitionHelper.Success(cd);
                    }
                }
                else
                {
                    ComponentDefinitionHelper.Error(cd, errorMessages);
                }
            }
            catch (Exception ex)
            {
                logger?.Error(ex.ToString());
                eventViewerHelper?.WriteError(ex.ToString());
                // The error messages gathered before the exception are reused here, which may be
                // an empty array.
                ComponentDefinitionHelper.Error(cd, errorMessages);
            }
            finally
            {
                if (errorEventLog != null)
                {
                    if (errorEventLog.Length > 0)
                    {
                        // All entries go to the event viewer as one record joined with CRLF, while
                        // the logger gets one call per non-empty entry below.
                        eventViewerHelper?.WriteError(string.Join("\r\n", errorEventLog));
                    }

                    foreach (var error in errorEventLog)
                    {
                        if (!string.IsNullOrEmpty(error))
                        {
                            logger?.Error(error);
                        }
                    }
                }
            }
        }
    }
}
