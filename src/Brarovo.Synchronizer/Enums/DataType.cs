/*
 * Kinds of payload a Package carries; Unknown is the default value.
 */
namespace Brarovo.Synchronizer.Enums
{
    public enum DataType
    {
        Unknown,
        FaderValue,
        CurentInterval
    }
}
