/*
 * Names each remote operation, covering every method of IRemoteOperations and its three
 * extensions.
 */
namespace Brarovo.Front.Api.RemoteControl.Models
{
    public enum OperationType
    {
        /// <summary>
        /// Values are implicit: GetTerminalInfo is 0 and each later member is one higher, so
        /// reordering them changes the numbers.
        /// </summary>
        GetTerminalInfo,
        ServeCellN,
        MoveToLeftCell,
        MoveToRightCell,
        Zoom,
        ParkOrder,
        SwitchMenu,
        SwitchUhcExchange, 
        IncreaseGuestNumber,
        DecreaseGuestNumber,
        GetLastOrderFromHistory,
        ServeCurrentCell,
        ReturnFirstCell,
        TerminalOn,
        TerminalOff,
        TouchscreenOn,
        TouchscreenOff,
        ScrollParked,
        ServeParked,
        ServeAll,
        GetTerminalLoadingStatus
        
    }
}
