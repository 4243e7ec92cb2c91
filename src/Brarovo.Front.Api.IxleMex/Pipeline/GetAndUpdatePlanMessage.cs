/*
 * Pipeline message carrying a counter, current period and emergency-mode flag.
 */
namespace Brarovo.Front.Api.IxleMex.Pipeline
{
    public class GetAndUpdatePlanMessage: IMessage
    {
        public int Counter { get; set; }

        public int CurrentPeriod { get; set; }

        public bool IsEmergencyMode { get; set; }
    }
}
