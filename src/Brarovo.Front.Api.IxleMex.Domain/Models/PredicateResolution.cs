/*
 * Pairs an access level, view or bump, with an optional status code to bump to.
 */
namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    public class PredicateResolution
    {
        public AccessLevel action { get; set; }

        public int? bumpToStatusCode { get; set; }
    }

    public enum AccessLevel
    {
        View,
        Bump
    }
}
