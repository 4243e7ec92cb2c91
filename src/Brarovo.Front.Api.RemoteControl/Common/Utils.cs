using System;
using Brarovo.Front.Api.RemoteControl.Models;

namespace Brarovo.Front.Api.RemoteControl.Common
{
    
    /// <summary>
    /// Вспомогательные методы.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        ///     Получает уникальное для терминала имя удаленной операции.
        /// </summary>
        /// <param name="terminalId">Идентификатор терминала.</param>
        /// <param name="pluginType">Тип плагина.</param>
        /// <returns>Уникальное имя удаленной операции.</returns>
        public static string GetUniqueOperationName(Guid terminalId, PluginType pluginType)
        {
            // Format G gives the enum member name and N gives 32 hex digits without dashes, so
            // plugin Kvs gives "Kvs.Rmt." followed by 32 digits.
            var result = $"{pluginType:G}.Rmt.{terminalId:N}";
            // Names longer than Constants.MaxOperationNameLength are cut at the end, and the end
            // holds the terminal id.
            return result.Length > Constants.MaxOperationNameLength ? result.Substring(0, Constants.MaxOperationNameLength) : result;
        }

        /// <summary>
        ///     Получает уникальное для терминала имя удаленной операции.
        /// </summary>
        /// <param name="terminalId">Идентификатор терминала.</param>
        /// <param name="pluginType">Тип плагина.</param>
        /// <param name="terminalCode">Код терминала.</param>
        /// <returns>Уникальное имя удаленной операции.</returns>
        public static string GetUniqueOperationNameWithTerminalCode(Guid terminalId, PluginType pluginType, string terminalCode)
        {
            // Whitespace-only codes are rejected too, and are reported as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(terminalCode))
                throw new ArgumentNullException(nameof(terminalCode));
            // The code sits before the terminal id, so a longer code leaves more of the id past
            // the length cut.
            var result = $"{pluginType:G}.{terminalCode}.Rmt.{terminalId:N}";
            return result.Length > Constants.MaxOperationNameLength ? result.Substring(0, Constants.MaxOperationNameLength) : result;
        }
    }
}
