/*
 * Business log type for Fries that adds no members to the base Log.
 */
using Fries.Domain.Logging.Interfaces;
using Brarovo.Common.Logging;

namespace Fries.Domain.Logging
{
    public class BussinesFriesLog : Log, IBussinesFriesLog
    {
        public BussinesFriesLog()
        {
        }
    }
}
