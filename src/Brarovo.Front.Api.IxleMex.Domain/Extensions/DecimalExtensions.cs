/*
 * Decimal helpers for rounding at a custom threshold, half-up rounding to int, and splitting an
 * amount into culture-formatted integer and fractional strings.
 */
namespace Brarovo.Front.Api.IxleMex.Domain.Extensions
{
    using System;
    using System.Globalization;

    public static class DecimalExtensions
    {
        public static int RoundBy(this decimal value, decimal rounding)
        {
            // A zero rounding returns 0 for any value.
            if (rounding == 0)
            {
                return 0;
            }

            // Shifting by 0.5 - rounding makes rounding the fraction at which the result goes up:
            // with rounding 0.3, 2.3 becomes 2.5 and rounds to 3, while 2.2 becomes 2.4 and rounds
            // to 2.
            return (int)Math.Round(value + (0.5m - rounding), MidpointRounding.AwayFromZero);
        }

        public static int RoundToNearestIntHalfUp(this decimal value)
        {
            // Floor of value + 0.5 rounds halves upward even for negatives: -2.5 gives -2.
            return (int)Math.Floor(value + 0.5m);
        }

        public static string GetFormattedIntegerAmountPart(this decimal value)
        {
            // The cast truncates toward zero, so 3.9 prints as 3.
            return ((int)value).ToString(NumberFormatInfo.CurrentInfo);
        }

        public static string GetFormattedFractionalAmountPart(this decimal value)
        {
            value = Math.Round(value, 3, MidpointRounding.AwayFromZero);
            var integerPart = Math.Floor(value);
            var fractionalPart = value - integerPart;

            if (fractionalPart <= 0)
            {
                return string.Empty;
            }

            var digits = 0;
            // Scales the fraction by 10 until it is whole, counting digits; 1.25 gives 25 with 2
            // digits.
            while (fractionalPart != Math.Floor(fractionalPart))
            {
                fractionalPart *= 10m;
                digits++;
            }

            // The inner Format builds a pattern such as "{0}{1:D2}", so leading zeros survive:
            // 1.05 gives the separator then "05".
            return string.Format(string.Format("{{0}}{{1:D{0}}}", digits), NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, (int)fractionalPart);
        }
    }
}
