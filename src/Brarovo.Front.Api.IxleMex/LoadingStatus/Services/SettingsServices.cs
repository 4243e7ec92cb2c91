/*
 * Validates the plugin's XML configuration file and condenses the result into a
 * SettingsCheckerStatus with two message lists. ErrorMessages holds short texts for the component
 * state, and ErrorEventLog holds entries that add the file's full path. A missing file, an
 * unreadable file, and each parameter error or warning reported by SettingsReader all end up in
 * these lists. IsValide is true only when no ErrorMessages were collected; the warnings-only path
 * instead returns early with IsValide and IsWarning both set. Check throws nothing, because every
 * exception becomes a message.
 */
using Brarovo.Front.Api.Lightning.Domain.Helpers;
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.IxleMex.Domain.Models;
using System;
using System.Linq;
using System.Reflection;

namespace Brarovo.Front.Api.IxleMex.LoadingStatus.Services
{
    public static class SettingsServices
    {
        public static SettingsCheckerStatus Check()
        {
            // Both lists start empty so a caller can read them even when nothing went wrong.
            var status = new SettingsCheckerStatus
            {
                ErrorMessages = new System.Collections.Generic.List<string>(),
                ErrorEventLog = new System.Collections.Generic.List<string>()
            };

            try
            {
                if (System.IO.File.Exists(FriesPluginConfig.PluginConfigFilePath))
                {
                    try
                    {
                        var instance = new FriesPluginConfig();

                        // Read fills instance and returns the XML document, whose first Settings
                        // element is then checked against the FriesPluginConfig type.
                        var xmlSettings = SettingsReader.Read(FriesPluginConfig.PluginConfigFilePath, instance);

                        var errorInfo = SettingsReader.CheckAllParametersInXmlBySettings(instance.GetType(),
                            xmlSettings.GetElementsByTagName("Settings").Item(0), FriesPluginConfig.PluginConfigFileName);

                        // Every error goes to the event log with the full file path appended,
                        // before any condensing for ErrorMessages.
                        foreach (var error in errorInfo.Errors)
                        {
                            status.ErrorEventLog.Add(
                                $"{error.Message}  Полный путь к файлу {FriesPluginConfig.PluginConfigFilePath}");
                        }

                        // With two or more errors, messages are grouped by type: a type with one
                        // error adds its own message, and a type with several adds one summary
                        // line. For example, two invalid values and one missing parameter give the
                        // invalid-values summary plus the missing parameter's own message. Errors
                        // of any other type reach only ErrorEventLog in this branch.
                        if (errorInfo.Errors.Count > 1)
                        {
                            var invalidValues = errorInfo.Errors.Where(e => e.Type == SettingsErrorInfo.TypeError.ValueIsNotCorrect);
                            if (invalidValues.Any())
                            {
                                if (invalidValues.Count() > 1)
                                    status.ErrorMessages.Add($@"Некорректное значение нескольких параметров в файле конфигурации {FriesPluginConfig.PluginConfigFileName}");
                                else
                                    status.ErrorMessages.Add(invalidValues.First().Message);
                            }

                            var notFoundParameters = errorInfo.Errors.Where(e => e.Type == SettingsErrorInfo.TypeError.ParamIsNotFound);
                            if (notFoundParameters.Any())
                            {
                                if (notFoundParameters.Count() > 1)
                                    status.ErrorMessages.Add($@"Не найдено несколько параметров в файле конфигурации {FriesPluginConfig.PluginConfigFileName}");
                                else
                                    status.ErrorMessages.Add(notFoundParameters.First().Message);
                            }

                        }
                        else if (errorInfo.Errors.Count > 0)
                        {
                            status.ErrorMessages.AddRange(errorInfo.Errors.Select(e => e.Message));
                        }

                        // warnings
                        var warningMessages = errorInfo.Warnings.Select(warn => warn.Message);
                        var isWarningsHandled = false;
                        // When errors exist too, warnings are reported as errors, and the whole
                        // warning object, not its Message, is written into each event-log line.
                        if (warningMessages.Any() && errorInfo.Errors.Any())
                        {
                            isWarningsHandled = true;
                            status.ErrorMessages.AddRange(warningMessages);

                            errorInfo.Warnings.ForEach(warning =>
                            {
                                status.ErrorEventLog.Add($"{warning} Полный путь к файлу {FriesPluginConfig.PluginConfigFilePath}");
                            });
                        }

                        // Reached only with warnings and no errors, so ErrorMessages is empty.
                        // Returning here skips the final IsValide line.
                        if (!isWarningsHandled && warningMessages.Any())
                        {
                            status.IsValide = true;
                            status.IsWarning = true;
                            status.WarningMessages.AddRange(warningMessages);

                            return status;
                        }
                    }
                    catch (Exception exception)
                    {
                        // A read or parse failure yields one short message and two event-log
                        // lines: the exception text, and the same message with the full path.
                        status.ErrorMessages.Add($"Невалидный файл конфигурации {FriesPluginConfig.PluginConfigFileName} для плагина {Assembly.GetExecutingAssembly().GetName().Name}.");
                        status.ErrorEventLog.Add(exception.Message);
                        status.ErrorEventLog.Add($"Невалидный файл конфигурации {FriesPluginConfig.PluginConfigFileName} для плагина {Assembly.GetExecutingAssembly().GetName().Name}. Полный путь к файлу {FriesPluginConfig.PluginConfigFilePath}");
                    }
                }
                else
                {
                    status.ErrorMessages.Add($"Отсутствует файл конфигурации {FriesPluginConfig.PluginConfigFileName} для плагина {Assembly.GetExecutingAssembly().GetName().Name}.");
                    status.ErrorEventLog.Add($"Отсутствует файл конфигурации {FriesPluginConfig.PluginConfigFileName} для плагина {Assembly.GetExecutingAssembly().GetName().Name}. Полный путь к файлу {FriesPluginConfig.PluginConfigFilePath}");
                }
            }
            catch (Exception error)
            {
                // Failures outside the inner try, including any raised while the inner catch
                // builds its messages, are recorded with their raw text in both lists.
                status.ErrorMessages.Add(error.Message);
                status.ErrorEventLog.Add(error.Message);
            }

            status.IsValide = !status.ErrorMessages.Any();

            return status;
        }
    }
}
