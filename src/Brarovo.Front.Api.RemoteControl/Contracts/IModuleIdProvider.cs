/*
 * Maps a plugin type to the integer module id.
 */
using Brarovo.Front.Api.RemoteControl.Models;

namespace Brarovo.Front.Api.RemoteControl.Contracts
{
    public interface IModuleIdProvider
    {
        int GetModuleId(PluginType pluginType);
    }
}
