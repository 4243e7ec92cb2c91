using Brarovo.Front.Api.RemoteControl.Contracts;

namespace Brarovo.Front.Api.RemoteControl.Models
{
    /// <summary>
    ///     Результат выполненной операции.
    /// </summary>
    public class SuccessOperationResult : OperationResult
    {
        /// <summary>
        ///     Создает экземпляр <see cref="SuccessOperationResult"/>.
        /// </summary>
        public SuccessOperationResult() : base(OperationResultStatus.Success, null, null)
        {
        }        
    }

    /// <summary>
    ///     Результат выполненной операции.
    /// </summary>
    public class SuccessOperationResult<TResult> : OperationResult<TResult>
        where TResult : class
    {
        /// <summary>
        ///     Создает экземпляр <see cref="SuccessOperationResult"/>.
        /// </summary>
        /// <param name="result">Результат выполнения операции.</param>
        public SuccessOperationResult(TResult result) : base(OperationResultStatus.Success, result, null)
        {
        }
    }
}
