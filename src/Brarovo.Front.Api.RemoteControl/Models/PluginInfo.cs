/*
 * PartialPluginInfo is the description a plugin returns as JSON in reply to a terminal-info
 * request. PluginInfo adds the host terminal the reply came from. RemoteController then uses its
 * Host, ModuleId and RegisteredExternalOperation to address later commands to that plugin on that
 * terminal.
 */
using System;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.RemoteControl.Contracts;

namespace Brarovo.Front.Api.RemoteControl.Models
{
    /// <summary>
    ///     Предоставляет информацию о запущенном плагине.
    /// </summary>
    public class PartialPluginInfo
    {
        /// <inheritdoc />
        [JsonProperty]
        public int ModuleId { get; set; }

        /// <inheritdoc />
        [JsonProperty]
        public string TerminalName { get; set; }

        /// <inheritdoc />
        [JsonProperty]
        public string TerminalCode { get; set; }

        /// <inheritdoc />
        [JsonProperty]
        public bool IsActive { get; set; }

        /// <inheritdoc />
        [JsonProperty]
        public string TerminalMode { get; set; }

        /// <inheritdoc />
        [JsonProperty]
        public string RegisteredExternalOperation { get; set; }

        /// <inheritdoc />
        [JsonProperty]
        public bool IsDTRunner { get; set; }

        /// <inheritdoc />
        [JsonProperty]
        public bool CanChangeRole { get; set; }
    }

    /// <summary>
    ///     Предоставляет информацию о запущенном плагине.
    /// </summary>
    [Serializable]
    public class PluginInfo : PartialPluginInfo, IPluginInfo
    {
        /// <summary>
        ///     Создает экземпляр <see cref="PluginInfo"/>.
        /// </summary>
        /// <param name="host">Терминал-хост.</param>
        /// <param name="partialPluginInfo">Частичное представление информации о плагине.</param>
        public PluginInfo(ITerminal host, PartialPluginInfo partialPluginInfo)
        {
            // A null partialPluginInfo throws NullReferenceException on the next line, after Host
            // is already set. In RemoteController that exception is caught and the plugin is left
            // out of the discovery result.
            Host = host;
            // Every property of PartialPluginInfo is copied by hand. A property added there must
            // be added here too, or it stays at its default on the PluginInfo.
            TerminalMode = partialPluginInfo.TerminalMode;
            ModuleId = partialPluginInfo.ModuleId;
            IsActive = partialPluginInfo.IsActive;
            TerminalCode = partialPluginInfo.TerminalCode;
            TerminalName = partialPluginInfo.TerminalName;
            RegisteredExternalOperation = partialPluginInfo.RegisteredExternalOperation;
            IsDTRunner = partialPluginInfo.IsDTRunner;
            CanChangeRole = partialPluginInfo.CanChangeRole;
        }

        /// <inheritdoc />
        public ITerminal Host { get; }
    }
}
