using System;

namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Объект запроса 
    /// </summary>
    public class Request
    {
        /// <summary>
        /// идентификатор заказа
        /// </summary>
        public Guid orderId { get; set; }

        /// <summary>
        /// ид позиуии заказа
        /// </summary>
        public Guid itemId { get; set; }

        /// <summary>
        /// статус заказа
        /// </summary>
        public int state { get; set; }

        /// <summary>
        /// Код какого-то терминала из какого-то ресторана
        /// </summary>
        public string terminal { get; set; }
    }
}
