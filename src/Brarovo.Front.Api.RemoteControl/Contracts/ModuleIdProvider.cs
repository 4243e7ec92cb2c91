/*
 * Maps each plugin type to the module identifier that remote calls for that plugin are sent to.
 * RemoteController uses it while probing terminals, before a plugin has reported its own ModuleId.
 * Kvs and Orb share one identifier, Undefined maps to 0, and a type without a case throws.
 */
using System;
using Brarovo.Front.Api.RemoteControl.Models;

namespace Brarovo.Front.Api.RemoteControl.Contracts
{
    /// <inheritdoc />
    public class ModuleIdProvider : IModuleIdProvider
    {
        #region Const

        /// <summary>
        /// Идентификатор KDS-драйверов KVS.
        /// </summary>
        public const int KvsModuleId = 21051601;

        /// <summary>
        /// Идентификатор модуля Fries.
        /// </summary>
        public const int FriesModuleId = 21054109;

        /// <summary>
        /// Идентификатор модуля ZalbeTro.
        /// </summary>
        public const int ZalbeTroModuleId = 21054209;

        /// <summary>
        /// Идентификатор модуля UHC.
        /// </summary>
        public const int UhcModuleId = 21054109;

        /// <summary>
        /// Идентификатор балансера кухонных экранов.
        /// </summary>
        public const int KdsBalanserModuleId = 21016318;

        #endregion

        /// <inheritdoc />
        public int GetModuleId(PluginType pluginType)
        {
            // A plugin type added to the enumeration needs a case here; otherwise GetModuleId
            // throws ArgumentOutOfRangeException, which RemoteController catches and logs as a
            // failed plugin search.
            switch (pluginType)
            {
                case PluginType.Undefined:
                    return 0;
                case PluginType.Kvs:
                case PluginType.Orb:
                    return KvsModuleId;
                case PluginType.Uhc:
                    return UhcModuleId;
                case PluginType.Fri:
                    return FriesModuleId;
                case PluginType.BB:
                    return ZalbeTroModuleId;
                case PluginType.Bal:
                    return KdsBalanserModuleId;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pluginType), pluginType, null);
            }
        }
    }
}
