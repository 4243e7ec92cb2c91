/*
 * Four levels in rising order; None is zero, the enum's default value.
 */
namespace Brarovo.Front.Api.IxleMex.Common.Enums
{
    public enum CookingLevelsEnum
    {
        None,
        Low,
        Middle,
        High
    }
}
