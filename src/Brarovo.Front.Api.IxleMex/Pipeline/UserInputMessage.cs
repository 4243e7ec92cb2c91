/*
 * Pipeline message carrying a single user input string.
 */
namespace Brarovo.Front.Api.IxleMex.Pipeline
{
    public class UserInputMessage: IMessage
    {
        public string Input { get; set; }
    }
}
