/*
 * Outcome of a remote call: a status, error text, an exception and, optionally, a typed result.
 */
using System;
using Brarovo.Front.Api.RemoteControl.Models;

namespace Brarovo.Front.Api.RemoteControl.Contracts
{
	public interface IOperationResult
	{
		OperationResultStatus Status { get; }

		string ErrorMessage { get; }

		Exception Exception { get; }
	}

	/// <summary>
	/// Covariant in TResult, which must be a reference type.
	/// </summary>
	public interface IOperationResult<out TResult> : IOperationResult
		where TResult : class
	{
		TResult Result { get; }
	}
}
