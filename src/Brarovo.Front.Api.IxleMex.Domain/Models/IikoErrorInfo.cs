namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Ошибка
    /// </summary>
    public class IikoErrorInfo
    {
        /// <summary>
        /// Ошибка?
        /// </summary>
        public bool error { get; set; }

        /// <summary>
        /// Предупреждение?
        /// </summary>
        public bool warning { get; set; }

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string errorMessage { get; set; }

        /// <summary>
        /// Ошибка валидации?
        /// </summary>
        public bool formValidationError { get; set; }
    }
}
