/*
 * Pairs a terminal code with an access level and formats both into one text line.
 */
using System.Text;

namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    public class KVSAction
    {
        public string terminalCode { get; set; }

        public PredicateResolution accessLevel { get; set; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("terminalCode = " + terminalCode + "; ");
            // accessLevel must be non-null here, since its members are read directly; the viewMode
            // part prints the PredicateResolution object itself, which has no ToString override
            // and so shows its type name.
            builder.Append($"action = {accessLevel.action}; bumpToStatusCode = {accessLevel.bumpToStatusCode}; viewMode = {accessLevel};");

            return builder.ToString();
        }
    }
}
