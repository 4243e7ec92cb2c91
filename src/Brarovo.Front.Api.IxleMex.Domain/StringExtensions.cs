/*
 * Formats with the invariant culture, so numbers look the same on every machine.
 */
using System.Globalization;

namespace Brarovo.Front.Api.IxleMex.Domain
{
    public static class StringExtensions
    {
        public static string FormatEx(this string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
    }
}
