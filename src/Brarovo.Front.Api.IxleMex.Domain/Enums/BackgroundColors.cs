/*
 * Hex #RRGGBB colour strings for black, white, green, yellow, red and blue, kept as constants so
 * they compile into callers.
 */
namespace Brarovo.Front.Api.IxleMex.Domain.Enums
{
    public static class BackgroundColors
    {
        public const string BlackColor = "#000000";
        public const string WhiteColor = "#FFFFFF";
        public const string GreenColor = "#00FF00";
        public const string YellowColor = "#FFFF00";
        public const string RedColor = "#FF0000";
        public const string BlueColor = "#0000FF";
    }
}
