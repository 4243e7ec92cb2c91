namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
	/// Ошибка выполнения великого сервиса
	/// </summary>
	public class Error
    {
        /// <summary>
		/// Ошибка возникла?
		/// </summary>
		public bool HasError { get; set; }

        /// <summary>
		/// Сообщение ошибки
		/// </summary>
		public string ErrorMessage { get; set; }

        /// <summary>
		/// Количество попыток, выполненных сервисом
		/// </summary>
		public int TryCount { get; set; }

        /// <summary>
		/// Максимальное количество попыток
		/// </summary>
		public int MaxAttempts { get; set; }
    }
}
