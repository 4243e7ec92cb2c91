/*
 * Kinds of terminal plugin; Undefined is the default value, 0.
 */
namespace Brarovo.Front.Api.RemoteControl.Models
{
    public enum PluginType
    {
        Undefined,
        Kvs,
        Uhc,
        Fri,
        BB,
        Bal,
        Orb
    }
}
