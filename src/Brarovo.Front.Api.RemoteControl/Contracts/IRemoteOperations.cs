/*
 * Defines what a terminal plugin exposes remotely: a base contract for terminal info and loading
 * status, extended by three command sets. Each extension adds void commands that return no
 * outcome. ServeCellN and ServeAll appear in both the Kvs and ZalbeTro sets.
 */
using System.Threading.Tasks;
using Brarovo.Front.Api.RemoteControl.Models;

namespace Brarovo.Front.Api.RemoteControl.Contracts
{
	public interface IRemoteOperations
	{
		PartialPluginInfo GetTerminalInfo();

	    /// <summary>
	    /// Takes a timeout whose unit the contract leaves to implementers.
	    /// </summary>
	    Task<string> GetTerminalLoadingStatusAsync(int timeout);
	}

    public interface IRemoteOperationsKvs : IRemoteOperations
    {
        void ServeCellN(int cellNumber);

        void MoveToLeftCell();

        void MoveToRightCell();

        void Zoom();

        void ParkOrder();

        void GetLastOrderFromHistory();

        void ServeCurrentCell();

        void ReturnFirstCell();

        void TerminalOn();

        void TerminalOff();

        void TouchscreenOn();

        void TouchscreenOff();

        void ScrollParked();

        void ServeParked();

        void ServeAll();
    }

    public interface IRemoteOperationsUhc : IRemoteOperations
    {
        void SwitchMenu();

        void IncreaseGuestNumber();

        void DecreaseGuestNumber();
    }
    
    public interface IRemoteOperationsZalbeTro : IRemoteOperations
    {
        void ServeCellN(int cellNumber);

        void SwitchUhcExchange(bool on);

        void ServeAll();
    }
}
