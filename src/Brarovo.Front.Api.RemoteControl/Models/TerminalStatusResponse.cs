using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.RemoteControl.Models
{
    /// <summary>
    ///     Представляет ответ на запрос GetTerminalInfo.
    /// </summary>
    [Serializable]
    public class TerminalStatusResponse
    {
        /// <summary>
        ///     Идентификатор терминала.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        ///     Код терминала.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        ///     Название терминала.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Признак активности плагина на терминале.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        ///     Признак отображения источника заказа.
        /// </summary>
        public bool ShowOrderSource { get; set; }

        /// <summary>
        ///     Список источников заказов, отображение которых необходимо.
        /// </summary>
        public List<string> OrderSourceToShow { get; set; }

        /// <summary>
        ///     Признак отображения типа заказа.
        /// </summary>
        public bool ShowOrderType { get; set; }

        /// <summary>
        ///     Признак отображения секции заказа.
        /// </summary>
        public bool ShowOrderSection { get; set; }

        /// <summary>
        ///     Признак отображения типа упаковки блюда.
        /// </summary>
        public bool ShowOrderItemPackingType { get; set; }

        /// <summary>
        ///     Признак отображения кода очереди.
        /// </summary>
        public bool ShowQueueCode { get; set; }

        /// <summary>
        ///     Признак отображения невыручных платежей.
        /// </summary>
        public bool ShowNonRevenuePayments { get; set; }

        /// <summary>
        ///     Показывать отмены.
        /// </summary>
        public bool ShowCancelledOrders { get; set; }

        /// <summary>
        ///     Режим КВС для терминала.
        /// </summary>
        public string TerminalMode { get; set; }

        /// <summary>
        ///     Отправлять "ошибки в заказе" для всех подзаказов.
        /// </summary>
        public bool BumpAllMultiOrders { get; set; }

        /// <summary>
        ///     Признак наличия ошибки при выполнении операции.
        /// </summary>
        public bool Error { get; set; }

        /// <summary>
        ///     Результат выполнения операции.
        /// </summary>
        public string Message { get; set; }
    }
}
