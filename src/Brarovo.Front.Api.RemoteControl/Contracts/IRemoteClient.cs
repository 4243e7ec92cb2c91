/*
 * Disposable client that takes a set of remote operations and registers them.
 */
using System;

namespace Brarovo.Front.Api.RemoteControl.Contracts
{
	public interface IRemoteClient : IDisposable
	{
		void RegisterOperations<TOperations>(TOperations remoteOperations)
			where TOperations : IRemoteOperations;
	}
}
