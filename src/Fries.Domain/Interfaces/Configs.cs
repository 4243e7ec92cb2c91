using System;
using System.Collections.Generic;
using System.IO;
using Brarovo.Common.Config;
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.IxleMex.Common.Models.Settings.BaseSettings;
using Brarovo.Front.Api.Lightning.Domain.Helpers;

namespace Fries.Domain.Interfaces
{
    /// <summary>
    /// Конфигурация экрана
    /// </summary>
    public interface IConfigs
    {
        IFrontConfig FrontConfig { get; }
        InputDevicesSettings InputDevicesSettings { get; }
    }

    /// <summary>
    /// Настройки экрана (файл Par/&lt;экран&gt;/SettingsFries.xml)
    /// </summary>
    public interface IFrontConfig
    {
        Server Server { get; }
        FrontSettings FrontSettings { get; }
        EventLogging EventLogging { get; }
    }

    /// <summary>
    /// Конфигурация экрана из Par/&lt;экран&gt;/SettingsFries.xml; без файла - значения по умолчанию
    /// (ошибку файла показывает проверка настроек SettingsServices)
    /// </summary>
    public class Configs : IConfigs
    {
        public Configs(string screen)
        {
            // Path: Par/<screen>/ plus the default settings file name.
            var pathToSettings = Path.Combine(Config.PathToPar, screen, Brarovo.Front.Api.IxleMex.Common.Models.Settings.BaseSettings.FrontConfig.DefaultSettingsFile);
            // With no file, the defaults set in the initializers stay.
            if (!File.Exists(pathToSettings))
                return;
            try
            {
                // FrontConfig has no setter, so the file is read into the existing instance. The
                // second read fills this object's own settings, such as InputDevicesSettings.
                SettingsReader.Read(pathToSettings, FrontConfig);
                SettingsReader.Read(pathToSettings, this);
            }
            catch (Exception)
            {
                // невалидный файл: остаются значения по умолчанию, ошибку показывает проверка настроек
            }
        }

        public IFrontConfig FrontConfig { get; } = new FrontConfig();

        public InputDevicesSettings InputDevicesSettings { get; set; } = new InputDevicesSettings();
    }

    /// <summary>
    /// Клавиши устройств ввода: Name - клавиша, Value - команда плагину (IdOperations)
    /// </summary>
    public class InputDevicesSettings
    {
        /// <summary>
        /// Empty by default, so with no settings every key maps to no command.
        /// </summary>
        public List<BaseInfo> Keys { get; set; } = new List<BaseInfo>();
    }
}
