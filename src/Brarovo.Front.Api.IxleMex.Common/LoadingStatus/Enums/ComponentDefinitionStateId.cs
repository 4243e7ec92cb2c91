using System.ComponentModel;

namespace Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums
{
    /// <summary>
    /// Members take implicit values 0 to 5 in order, so inserting or reordering shifts their
    /// numbers; Description holds the display text, which for ConnectionUI differs from its
    /// summary.
    /// </summary>
    public enum ComponentDefinitionStateId
    {
        /// <summary>
        /// Проверка файлов конфигурации UI.
        /// </summary>
        [Description("Проверка файлов конфигурации UI")]
        SettingsUI,
        /// <summary>
        /// Установка связи с плагином
        /// </summary>
        [Description("Проверка связи с плагином")]
        ConnectionUI,
        /// <summary>
        /// Проверка настроек плагина.
        /// </summary>
        [Description("Проверка файлов конфигурации Plugin")]
        SettingsPlugin,
        /// <summary>
        /// Проверка доступности плагина роутинга
        /// </summary>
        [Description("Проверка доступности плагина роутинга")]
        Route,
        /// <summary>
        /// Получение списка продуктов и плана на кухню
        /// </summary>
        [Description("Получение списка продуктов и плана на кухню")]
        iikoWeb,
        /// <summary>
        /// Получение заказов
        /// </summary>
        [Description("Получение заказов")]
        Orders
    }
}
