namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Объект-ответ 
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Есть ли ошибки
        /// </summary>
        public bool error { get; set; }

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string message { get; set; }
    }
}
