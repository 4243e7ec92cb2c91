namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Объект запроса статуса на получение состояния статуса терминала
    /// </summary>
    public class RequestForTerminal
    {
        /// <summary>
        /// Внешний код ресторана
        /// </summary>
        public string code { get; set; }
    }
}
