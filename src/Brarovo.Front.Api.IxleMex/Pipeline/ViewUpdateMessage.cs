/*
 * Pipeline message carrying only a counter value.
 */
namespace Brarovo.Front.Api.IxleMex.Pipeline
{
    public class ViewUpdateMessage: IMessage
    {
        public int Counter { get; set; }
    }
}
