/*
 * Checks the settings file of one screen and returns a SettingsCheckerStatus that holds user
 * messages, event-log lines and validity flags. The file path is the configured parameter root,
 * then the screen folder, then the default settings file name. A missing file, an unreadable file
 * and each parameter error add text to both lists. The outer catch turns any other failure into a
 * message in each list. Except for the warnings-only early return, IsValide is computed at the end
 * as "no error messages", so every branch feeds that single rule.
 */
using System;
using System.IO;
using System.Linq;
using Fries.Domain.BussinesLogic.Entities;
using Fries.Domain.Interfaces;
using Brarovo.Common.Config;
using Brarovo.Front.Api.Lightning.Domain.Helpers;
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.IxleMex.Common.Models.Settings.BaseSettings;

namespace Fries.Domain.LoadingStatus.Services
{
    public static class SettingsServices
    {
        public static SettingsCheckerStatus Check(string screen)
        {
            // Both lists are created up front so that every branch can add to them without null
            // checks.
            var status = new SettingsCheckerStatus()
            {
                ErrorMessages = new System.Collections.Generic.List<string>(),
                ErrorEventLog = new System.Collections.Generic.List<string>()
            };
            try
            {
                var pathToSettings = Path.Combine(
                    Config.PathToPar,
                    screen,
                    FrontConfig.DefaultSettingsFile
                );

                if (File.Exists(pathToSettings))
                {
                    try
                    {
                        IFrontConfig config = new FrontConfig();
                        var document = SettingsReader.Read(pathToSettings, config);
                        // Parameters are checked against the properties of the FrontConfig type,
                        // using only the first "Settings" element in the document.
                        var settingsErrorInfo = SettingsReader.CheckAllParametersInXmlBySettings(config.GetType(), document.GetElementsByTagName("Settings").Item(0), FrontConfig.DefaultSettingsFile);
                        foreach (var error in settingsErrorInfo.Errors)
                        {
                            // Every error is written to the event log with the full path,
                            // whichever summary is chosen below for the user messages.
                            status.ErrorEventLog.Add($"{error.Message}  Полный путь к файлу {pathToSettings}");
                        }

                        // With more than one error, the user messages are grouped by type. For
                        // example, two ValueIsNotCorrect errors and one ParamIsNotFound error give
                        // the generic "several values" message plus the single not-found message
                        // text.
                        if (settingsErrorInfo.Errors.Count > 1)
                        {
                            var invalidValues = settingsErrorInfo.Errors.Where(e => e.Type == SettingsErrorInfo.TypeError.ValueIsNotCorrect);
                            if (invalidValues.Any())
                            {
                                if (invalidValues.Count() > 1)
                                {
                                    status.ErrorMessages.Add($"Некорректное значение нескольких параметров в файле конфигурации {FrontConfig.DefaultSettingsFile}");
                                }
                                else
                                {
                                    status.ErrorMessages.Add(invalidValues.First().Message);
                                }
                            }
                            var notFoundParameters = settingsErrorInfo.Errors.Where(e => e.Type == SettingsErrorInfo.TypeError.ParamIsNotFound);
                            if (notFoundParameters.Any())
                            {
                                if (notFoundParameters.Count() > 1)
                                {
                                    status.ErrorMessages.Add($"Не найдено несколько параметров в файле конфигурации {FrontConfig.DefaultSettingsFile}");
                                }
                                else
                                {
                                    status.ErrorMessages.Add(notFoundParameters.First().Message);
                                }
                            }
                        }
                        else if (settingsErrorInfo.Errors.Count > 0)
                        {
                            status.ErrorMessages.AddRange(settingsErrorInfo.Errors.Select(e => e.Message));
                        }

                        var warningMessages = settingsErrorInfo.Warnings.Select(warn => warn.Message);
                        var isErrors = false;
                        // If there are errors, warnings are also treated as errors and go into
                        // both lists.
                        if (warningMessages.Any() && settingsErrorInfo.Errors.Any())
                        {
                            isErrors = true;
                            status.ErrorMessages.AddRange(warningMessages);
                            settingsErrorInfo.Warnings.ForEach(warning => status.ErrorEventLog.Add($"{warning} Полный путь к файлу {pathToSettings}"));
                        }
                        // If there are only warnings, the method returns early with IsValide and
                        // IsWarning set, so the final IsValide line is skipped.
                        if (!isErrors && warningMessages.Any())
                        {
                            status.IsValide = true;
                            status.IsWarning = true;
                            status.WarningMessages.AddRange(warningMessages);

                            return status;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A file that cannot be read or checked gets a generic user message, while
                        // the exception text and the full path go only to the event log.
                        status.ErrorMessages.Add($"Невалидный файл конфигурации {FrontConfig.DefaultSettingsFile} для {screen}.");
                        status.ErrorEventLog.Add(ex.Message);
                        status.ErrorEventLog.Add($"Невалидный файл конфигурации {FrontConfig.DefaultSettingsFile} для {screen}. Полный путь к файлу {pathToSettings}");
                    }
                }
                else
                {
                    status.ErrorMessages.Add($"Отсутствует файл конфигурации {FrontConfig.DefaultSettingsFile} для {screen}.");
                    status.ErrorEventLog.Add($"Отсутствует файл конфигурации {FrontConfig.DefaultSettingsFile} для {screen}. Полный путь к файлу {pathToSettings}");
                }

            }
            catch (Exception ex)
            {
                status.ErrorMessages.Add(ex.Message);
                status.ErrorEventLog.Add(ex.Message);
            }

            
            // In every path that reaches this line, validity depends only on whether any user
            // error message was added.
            status.IsValide = !status.ErrorMessages.Any();
            return status;
        }

    }

}
